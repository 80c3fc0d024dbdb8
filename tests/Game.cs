using System.IO;
using BetterHexes;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BetterHexes.Tests
{
    /// <summary>The host, as in the example: boots the stand-in game once, loads the plug-in as the loader does and
    /// lets the game load the content packs; then gives each test a clear scene with a new run and stage.</summary>
    public static class Game
    {
        public static readonly StringWriter log = new StringWriter();
        public static readonly MainPlugin plugin;
        public static readonly GameObject bodyPrefab;

        static Game()
        {
            if (Directory.Exists("BepInEx"))
            {
                Directory.Delete("BepInEx", true);
            }
            System.Console.SetOut(log);
            RoR2Application.Boot();
            plugin = new GameObject("BepInEx_Manager").AddComponent<MainPlugin>();
            ContentManager.LoadContentPacks();
            bodyPrefab = CharacterBody.CreatePrefab("TestBody", 1000f, 10f);
        }

        public static void NewStage(SceneType sceneType = SceneType.Stage, int seed = 1)
        {
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (!(behaviour is RoR2Application || behaviour is GlobalEventManager || behaviour is MainPlugin))
                {
                    Object.Destroy(behaviour.gameObject);
                }
            }
            // Advance(0) ends the frame so the Destroy calls above take effect before the new Run
            // is created.
            Time.Advance(0f);
            UnityEngine.Random.InitState(seed);
            new GameObject("Run").AddComponent<Run>();
            Stage.BeginStage(Scene(sceneType));
        }

        public static SceneDef Scene(SceneType sceneType, bool preventStageAdvanceCounter = false)
        {
            SceneDef sceneDef = ScriptableObject.CreateInstance<SceneDef>();
            sceneDef.sceneType = sceneType;
            sceneDef.preventStageAdvanceCounter = preventStageAdvanceCounter;
            return sceneDef;
        }

        public static TeleporterInteraction Teleporter()
        {
            return new GameObject("Teleporter").AddComponent<TeleporterInteraction>();
        }

        public static CharacterBody Spawn(TeamIndex teamIndex, float x = 0f, ItemDef item = null, int count = 1)
        {
            CharacterMaster master = CharacterMaster.Spawn(bodyPrefab, teamIndex, new Vector3(x, 0f, 0f), teamIndex == TeamIndex.Player);
            if (item)
            {
                master.inventory.GiveItemPermanent(item, count);
            }
            return master.GetBody();
        }
    }
}
