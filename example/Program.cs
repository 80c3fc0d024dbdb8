// The host's part: boots the stand-in game, loads MainPlugin as the loader does (a scene GameObject, AddComponent),
// lets the game load the content packs, and prints what the plug-in registered.
using System;
using System.Linq;
using BetterHexes;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

RoR2Application.Boot();
MainPlugin plugin = new GameObject("BepInEx_Manager").AddComponent<MainPlugin>();
ContentManager.LoadContentPacks();

Console.WriteLine("Settings file: " + plugin.Config.ConfigFilePath);
foreach (BuffDef buffDef in BuffCatalog.buffDefs)
{
    Console.WriteLine("Buff " + (int)buffDef.buffIndex + ": " + buffDef.name);
}
foreach (EffectDef effectDef in EffectCatalog.effectDefs)
{
    Console.WriteLine("Effect " + (int)effectDef.index + ": " + effectDef.prefab.name);
}
foreach (ItemDef itemDef in ItemCatalog.itemDefs.Where(itemDef => itemDef.descriptionToken != null))
{
    Console.WriteLine(itemDef.descriptionToken + ": " + Language.GetString(itemDef.descriptionToken));
}
