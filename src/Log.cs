/*
 * Wraps one BepInEx log source in static helpers so any class can log without holding the plugin's
 * logger. Init must run first, because every helper dereferences _logSource.
 */
using BepInEx.Logging;

namespace BetterHexes
{
    internal static class Log
    {
        private static ManualLogSource _logSource;

        /// <summary>
        /// Called at the start of MainPlugin.Awake, before any other setup that might log.
        /// </summary>
        internal static void Init(ManualLogSource logSource)
        {
            _logSource = logSource;
        }

        internal static void Debug(object data) => _logSource.LogDebug(data);

        internal static void Error(object data) => _logSource.LogError(data);

        internal static void Fatal(object data) => _logSource.LogFatal(data);

        internal static void Info(object data) => _logSource.LogInfo(data);

        internal static void Message(object data) => _logSource.LogMessage(data);

        internal static void Warning(object data) => _logSource.LogWarning(data);
    }
}
