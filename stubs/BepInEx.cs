// Stand-in for the BepInEx loader's plug-in API: the plug-in attributes, BaseUnityPlugin with its Logger and
// Config, console logging, and a settings file read and written with ini-parser.
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using IniParser.Model;
using IniParser.Parser;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        /// <summary>
        /// The version argument is dropped here; BepInEx's attribute parses it into a Version
        /// property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// Only HardDependency exists in this stub; BepInEx also defines SoftDependency.
        /// </summary>
        public enum DependencyFlags
        {
            HardDependency = 1
        }

        /// <summary>The stand-in loader has every dependency, so none is checked.</summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            // The path starts at the working directory; BepInEx uses Paths.ConfigPath in the game
            // folder.
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        private void Log(string level, object data)
        {
            // Writes straight to the console; BepInEx raises LogEvent for its registered
            // listeners.
            Console.WriteLine("[" + level + ": " + SourceName + "] " + data);
        }

        public void LogDebug(object data) => Log("Debug", data);
        public void LogError(object data) => Log("Error", data);
        public void LogFatal(object data) => Log("Fatal", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogMessage(object data) => Log("Message", data);
        public void LogWarning(object data) => Log("Warning", data);
    }
}

namespace BepInEx.Configuration
{
    /// <summary>A settings file of sections and keys, each written with its description and default.</summary>
    public class ConfigFile
    {
        private static readonly ManualLogSource logger = new ManualLogSource("BepInEx");
        private readonly IniData data;

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            var parser = new IniDataParser();
            parser.Configuration.CommentString = "#";
            data = File.Exists(configPath) ? parser.Parse(File.ReadAllText(configPath)) : new IniData();
            data.Configuration.CommentString = "#";
            if (saveOnInit)
            {
                Save();
            }
        }

        /// <summary>The value already in the file, else the default; a value that does not parse falls back
        /// to the default with a warning.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Each call makes a new entry; BepInEx returns the one already bound to that section
            // and key.
            var entry = new ConfigEntry<T>(this, defaultValue);
            data.Sections.AddSection(section);
            string text = data[section][key];
            if (text != null)
            {
                try
                {
                    entry.value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
                }
                catch (Exception)
                {
                    logger.LogWarning("Value \"" + text + "\" of [" + section + "] " + key + " is not a " + typeof(T).Name + ", using " + defaultValue);
                }
            }
            data[section].AddKey(key);
            KeyData keyData = data[section].GetKeyData(key);
            keyData.Comments.Clear();
            keyData.Comments.Add("# " + description);
            keyData.Comments.Add(" Setting type: " + typeof(T).Name);
            keyData.Comments.Add(" Default value: " + Format(defaultValue));
            entry.write = value => data[section][key] = Format(value);
            entry.Value = entry.value;
            return entry;
        }

        private static string Format(object value)
        {
            return value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, data.ToString());
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        internal T value;
        internal Action<T> write;

        internal ConfigEntry(ConfigFile file, T value)
        {
            this.file = file;
            this.value = value;
        }

        /// <summary>Setting the value saves the file.</summary>
        public T Value
        {
            get => value;
            set
            {
                // Always saves, with no event; BepInEx saves only while SaveOnConfigSet is on and
                // raises SettingChanged.
                this.value = value;
                write(value);
                file.Save();
            }
        }
    }
}
