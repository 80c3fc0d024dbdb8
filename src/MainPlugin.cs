/*
 * Serves as the BepInEx entry point. Awake sets up logging, then registers the content pack
 * provider, which also builds the effects. Next it binds the config toggles and finally
 * initializes the hex changes, so the toggles already exist when Initialize runs.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BetterHexes.Changes;
using BetterHexes.Modules;
using EntityStates;
using HarmonyLib;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using RoR2;
using RoR2.ContentManagement;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace BetterHexes
{
    /// <summary>
    /// A hard dependency makes BepInEx load R2API first and skip this plugin when R2API is absent.
    /// </summary>
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin("com.Renvirix.BetterHexes", "BetterHexes", "1.1.2")]
    public class MainPlugin : BaseUnityPlugin
    {
        public void Awake()
        {
            Log.Init(Logger);

            // Builds the effects right away and subscribes to provider collection, so it has to
            // happen during Awake, before the game gathers content.
            new ContentPacks().Initialize();

            var mainClass = new Changes.Main();
            BetterHexes.Changes.Configs.SetupConfig(Config);

            mainClass.Initialize();
        }
    }
}
