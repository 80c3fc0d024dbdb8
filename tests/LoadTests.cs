/*
 * Checks what the plugin does once it is loaded in the test host: its log lines and hook counts,
 * the settings file it writes, the buff and effect entries it adds to the game's catalogs, its
 * language texts and the results of the game methods it hooks. Most tests read state that the Game
 * helper already holds, such as its captured log and loaded plugin. One test instead runs the
 * example host as a separate dotnet process in a temporary folder, which keeps its prepared
 * settings file apart from the shared one.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using BetterHexes.Changes;
using RoR2;
using UnityEngine;
using Xunit;

namespace BetterHexes.Tests
{
    public class LoadTests
    {
        private static readonly string[] hexes = { "Blindness", "Pain", "Famine", "Rain", "Misfortune", "Patience", "Loss", "Mimicry", "Haunting", "Ossification" };

        [Fact]
        public void LoadingLogsThroughThePluginsSourceAndRegistersEveryHook()
        {
            string log = Game.log.ToString();
            Assert.Contains("[Message: BetterHexes] DeathProjectileTickEffect (UnityEngine.Transform)", log);
            Assert.DoesNotContain("failed!", log);
            // The counts are exact, so adding or removing a hook in the plugin means updating both
            // numbers.
            Assert.Equal(12, Main.hooks.Count);
            Assert.Equal(3, Main.ILhooks.Count);
        }

        [Fact]
        public void SettingsFileHoldsEveryHexEnabled()
        {
            string text = File.ReadAllText(Game.plugin.Config.ConfigFilePath);
            Assert.EndsWith(Path.Combine("BepInEx", "config", "com.Renvirix.BetterHexes.cfg"), Game.plugin.Config.ConfigFilePath);
            foreach (string hex in hexes)
            {
                // Carriage returns are stripped so that the expected block, written with bare
                // newlines, matches either line ending. Each section must hold the header, a blank
                // line, the description, type, default and a true value, in exactly this order.
                Assert.Contains("[Hex of " + hex + "]\n\n## Enables the changes to this Hex.\n# Setting type: Boolean\n# Default value: true\nEnable Changes = true\n", text.Replace("\r", ""));
            }
        }

        /// <summary>The example host, started on a settings file where Famine is off and Pain does not parse.</summary>
        [Fact]
        public void ValuesAlreadyInTheFileAreKeptAndUnparsableOnesFallBack()
        {
            // The settings file goes under BepInEx/config inside a new temporary folder, and that
            // folder becomes the host's working directory, so the plugin starts from these values
            // instead of creating defaults.
            string folder = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(folder, "BepInEx", "config", "com.Renvirix.BetterHexes.cfg"),
                "[Hex of Famine]\nEnable Changes = false\n[Hex of Pain]\nEnable Changes = maybe\n");
            // Only standard output is captured. Reading it to the end before WaitForExit drains
            // the pipe, so a full buffer cannot stall the child process.
            var start = new ProcessStartInfo("dotnet", Path.Combine(System.AppContext.BaseDirectory, "example.dll")) { WorkingDirectory = folder, RedirectStandardOutput = true };
            using Process process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            Assert.Equal(0, process.ExitCode);
            // Famine is off, so its description keeps this text. Pain's "maybe" is not a Boolean,
            // so it draws the warning checked below and falls back to its default of true, and its
            // description shows the plugin's wording.
            Assert.Contains("ITEM_LOWERHEALING_DESC: Healing is halved.", output);
            Assert.Contains("[Warning: BepInEx] Value \"maybe\" of [Hex of Pain] Enable Changes is not a Boolean", output);
            Assert.Contains("ITEM_HEXCURSE_DESC: Any damage you take from foes", output);
            string settings = File.ReadAllText(Path.Combine(folder, "BepInEx", "config", "com.Renvirix.BetterHexes.cfg"));
            // The file still holds false for Famine but now also carries the description, type and
            // default lines. The plugin therefore rewrites the section while keeping a value that
            // parsed.
            Assert.Contains("[Hex of Famine]\n\n## Enables the changes to this Hex.\n# Setting type: Boolean\n# Default value: true\nEnable Changes = false", settings.Replace("\r", ""));
        }

        [Fact]
        public void ContentPackRegistersBuffsAndTheGreenHauntEffect()
        {
            Assert.Equal("com.Renvirix.BetterHexes", RoR2.ContentManagement.ContentManager.allLoadedContentPacks[1].identifier);
            Assert.Equal(BuffDefs.PatienceCurse, BuffCatalog.buffDefs[(int)BuffDefs.PatienceCurse.buffIndex]);
            Assert.Equal("BraleriaMimicHealthBuff", BuffCatalog.buffDefs[(int)BuffDefs.MimicHealthBuff.buffIndex].name);
            EffectDef effectDef = EffectCatalog.effectDefs.Single(def => def.prefab == Main.hauntEffect);
            Assert.Equal("BraleriaHauntEffect", Main.hauntEffect.name);
            // The component's effectIndex must match the index that the EffectCatalog gave to the
            // one entry for this prefab. Single also fails if the prefab was registered twice.
            Assert.Equal(effectDef.index, Main.hauntEffect.GetComponent<EffectComponent>().effectIndex);

            Assert.Equal(VFXAttributes.VFXPriority.Always, Main.hauntEffect.GetComponent<VFXAttributes>().vfxPriority);
            Assert.True(Main.hauntEffect.GetComponent<VFXAttributes>().DoNotPool);
            Assert.Equal(6f, Main.hauntEffect.GetComponent<DestroyOnTimer>().duration);
            Assert.NotNull(Main.hauntEffect.GetComponent<UnityEngine.Networking.NetworkIdentity>());
            ParticleSystem particles = Main.hauntEffect.GetComponent<ParticleSystem>();
            Assert.Equal(2.25f, particles.main.startSize.constant);
            Assert.Equal(Color.green, particles.main.startColor.color);
            Assert.Equal(Color.green, particles.trails.colorOverLifetime.gradient.colorKeys[1].color);
            Assert.Equal(Color.green, Main.hauntEffect.GetComponentsInChildren<Light>().Single().color);
            Material material = Main.hauntEffect.GetComponent<ParticleSystemRenderer>().material;
            Assert.Equal(Color.green, material.GetColor("_TintColor"));
            Assert.Equal(Color.green, material.GetColor("_MainColor"));

            // The game's own DeathProjectileTickEffect asset must still have its 0.5 start size,
            // white tint and no EffectComponent. This shows the green haunt effect was built on a
            // copy rather than by editing the shared asset.
            GameObject source = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_DeathProjectile.DeathProjectileTickEffect_prefab).WaitForCompletion();
            Assert.Equal(0.5f, source.GetComponent<ParticleSystem>().main.startSize.constant);
            Assert.Equal(Color.white, source.GetComponent<ParticleSystemRenderer>().sharedMaterial.GetColor("_TintColor"));
            Assert.Null(source.GetComponent<EffectComponent>());
            Assert.Contains("[Message: BetterHexes] Glow (UnityEngine.Light)", Game.log.ToString());
        }

        [Fact]
        public void LanguageLookupGivesThePluginsItemTexts()
        {
            string[] tokens = { "BLINDNESS", "HEXCURSE", "LOWERHEALING", "INCREASEDDIFFICULTY", "RANDOMDEBUFFONSUCCESSFULROLL", "OUTOFTPRADIUS", "ROAMINGITEMDISABLE", "MIMICRY", "HEXHAUNTING", "BARRIERENEMIES" };
            foreach (string token in tokens)
            {
                Assert.Contains("<style=", Language.GetString("ITEM_" + token + "_DESC"));
            }
            Assert.StartsWith("Spending too long in a stage", Language.GetString("ITEM_BLINDNESS_PICKUP"));
        }

        [Fact]
        public void HookedGameMethodsGiveThePluginsResults()
        {
            Game.NewStage();
            Assert.Equal(1f, RoR2.Items.LowerHealingUtils.GetLowerHealingCoefficient(3));
            // Both item defs are null. This matches the Misfortune and Loss tests, which find no
            // game behaviour component on holders of those items.
            Assert.Null(RoR2.Items.RandomDebuffOnInteractBehaviour.GetItemDef());
            Assert.Null(RoR2.Items.RoamingItemDisableBehavior.GetItemDef());
            CharacterMaster holder = Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.Mimicry, 2).master;
            CharacterMaster other = Game.Spawn(TeamIndex.Monster).master;
            Assert.Equal(30f, holder.GetBody().GetComponent<RoR2.Items.MimicryBehaviour>().GetCooldownValue());
            // Two Mimicry stacks give the holder a mimic limit of 2, while the other master gets
            // 0. The haunt-candidate slot is 10 even for a master without the item, and the Turret
            // slot keeps 1.
            Assert.Equal(2, holder.GetDeployableSameSlotLimit(DeployableSlot.MimicryMimic));
            Assert.Equal(0, other.GetDeployableSameSlotLimit(DeployableSlot.MimicryMimic));
            Assert.Equal(10, other.GetDeployableSameSlotLimit(DeployableSlot.HauntingBehaviourHauntCandidate));
            Assert.Equal(1, holder.GetDeployableSameSlotLimit(DeployableSlot.Turret));
        }
    }
}
