// Stand-in for R2API: the stat hook that the game's RecalculateStats raises and applies, language tokens written
// into the game's language lookup, and prefab copies.
using RoR2;
using UnityEngine;

namespace R2API
{
    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public class StatHookEventArgs
        {
            public float healthTotalMult = 1f;
            public float damageTotalMult = 1f;
            public float baseCurseAdd;
        }

        public static event StatHookEventHandler GetStatCoefficients;

        /// <summary>Collects every handler's changes for this body.</summary>
        internal static StatHookEventArgs GetStatMods(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value)
        {
            Language.strings[key] = value;
        }
    }

    public static class PrefabAPI
    {
        /// <summary>A new prefab copied from this object, under the new name.</summary>
        public static GameObject InstantiateClone(this GameObject original, string nameToSet, bool registerNetwork = true)
        {
            return GameObject.Copy(original, true, nameToSet);
        }
    }
}

namespace R2API.Utils
{
    /// <summary>Only imported by the plug-in; nothing in it is used.</summary>
    internal static class UtilsNamespace
    {
    }
}
