/*
 * Tests Rain, which turns some monsters elite and changes the difficulty curve, and Misfortune,
 * which makes some skill uses fail. StartMonsters spawns a batch of bodies and advances time by
 * 0.02 s before the caller reads their elite status. Skill and Failed build a bare skill and use
 * it once, so that a failure can be told from a success by whether a state was set.
 */
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Xunit;

namespace BetterHexes.Tests
{
    public class RainMisfortuneTests
    {
        private static CharacterBody[] StartMonsters(int count, TeamIndex teamIndex = TeamIndex.Monster, bool isBoss = false)
        {
            CharacterBody[] bodies = Enumerable.Range(0, count).Select(i => Game.Spawn(teamIndex)).ToArray();
            foreach (CharacterBody body in bodies)
            {
                body.isBoss = isBoss;
            }
            // This short advance lets the spawned bodies update before the caller reads isElite.
            Time.Advance(0.02f);
            return bodies;
        }

        [Fact]
        public void RainMakesAboutOneMonsterInTwentyEliteAndStrengthensElites()
        {
            Game.NewStage();
            Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.IncreasedDifficulty, 3);
            CharacterBody[] monsters = StartMonsters(400);
            CharacterBody[] elites = monsters.Where(body => body.isElite).ToArray();
            // At one in twenty, about 20 of the 400 monsters would be elite, and the range of 8 to
            // 35 allows for chance. Each elite must carry one of the four regular affixes.
            Assert.InRange(elites.Length, 8, 35);
            EquipmentDef[] regular = { RoR2Content.Equipment.AffixRed, RoR2Content.Equipment.AffixBlue, RoR2Content.Equipment.AffixWhite, DLC1Content.Equipment.EliteEarthEquipment };
            Assert.All(elites, elite => Assert.Contains(EquipmentCatalog.GetEquipmentDef(elite.inventory.currentEquipmentIndex), regular));
            Assert.Equal(10, elites[0].inventory.GetItemCountEffective(RoR2Content.Items.BoostHp));
            // The 10 BoostHp items double the base 1000 health, and a further × 1.75 gives 3500;
            // damage reads 17.5.
            Assert.Equal(1000f * 2f * 1.75f, elites[0].maxHealth, 0.01f);
            Assert.Equal(17.5f, elites[0].damage, 0.01f);
            Assert.Equal(1000f, monsters.First(body => !body.isElite).maxHealth);

            Run.instance.fixedTime = 600f;
            Run.instance.RecalculateDifficultyCoefficentInternal();
            // At 600 s of run time the hooked difficulty coefficient is 1.5.
            Assert.Equal(1.5f, Run.instance.difficultyCoefficient, 0.001f);
        }

        [Fact]
        public void RainSparesBossesOnSpecialStagesOtherTeamsAndRunsWithoutTheItem()
        {
            Game.NewStage();
            // Bosses stay plain without the item, and also with it on a stage not valid for random
            // selection. Neutral-team monsters are not made elite.
            Assert.DoesNotContain(StartMonsters(100, TeamIndex.Monster, true), body => body.isElite);
            Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.IncreasedDifficulty);
            Stage.instance.sceneDef.validForRandomSelection = false;
            Assert.DoesNotContain(StartMonsters(200, TeamIndex.Monster, true), body => body.isElite);
            Assert.DoesNotContain(StartMonsters(200, TeamIndex.Neutral), body => body.isElite);
        }

        [Fact]
        public void RainPicksTheStrongTierOnceTheRunIsLong()
        {
            Game.NewStage();
            Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.IncreasedDifficulty);
            Run.instance.fixedTime = 20000f;
            CharacterBody[] elites = StartMonsters(300).Where(body => body.isElite).ToArray();
            Assert.NotEmpty(elites);
            // At 20000 s every elite comes from eliteTiers[5], so a long run switches to the
            // stronger tier. NotEmpty above keeps this All check from passing on an empty list.
            Assert.All(elites, elite => Assert.Contains(EquipmentCatalog.GetEquipmentDef(elite.inventory.currentEquipmentIndex).eliteDef, CombatDirector.eliteTiers[5].eliteTypes));
        }

        private static GenericSkill Skill(CharacterBody body, float rechargeInterval, bool resetCooldownTimerOnUse)
        {
            body.gameObject.AddComponent<EntityStateMachine>();
            GenericSkill skill = body.gameObject.AddComponent<GenericSkill>();
            skill.skillDef = ScriptableObject.CreateInstance<SkillDef>();
            skill.skillDef.baseRechargeInterval = rechargeInterval;
            skill.skillDef.resetCooldownTimerOnUse = resetCooldownTimerOnUse;
            skill.skillDef.activationState = typeof(EntityState);
            return skill;
        }

        /// <summary>Uses the skill from one stock with 1 s on its stopwatch; true when it failed.</summary>
        private static bool Failed(GenericSkill skill)
        {
            skill.stock = 1;
            skill.rechargeStopwatch = 1f;
            skill.stateMachine.state = null;
            Assert.True(skill.ExecuteIfReady());
            Assert.Equal(0, skill.stock);
            // A successful use sets activationState on the machine, while a failed one leaves the
            // null set above, even though the stock was spent.
            return skill.stateMachine.state == null;
        }

        [Fact]
        public void MisfortuneFailsSkillsWithCooldowns()
        {
            Game.NewStage();
            CharacterBody body = Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.RandomDebuffOnInteract, 4);
            Assert.Null(body.GetComponent<RoR2.Items.RandomDebuffOnInteractBehaviour>());
            GenericSkill skill = Skill(body, 8f, true);
            int failures = 0;
            for (int i = 0; i < 200; i++)
            {
                bool failed = Failed(skill);
                failures += failed ? 1 : 0;
                // With reset on use, a success zeroes the stopwatch, while a failure leaves 4 s,
                // half of the 8 s recharge. Four stacks fail about 15 to 60 of 200 uses.
                Assert.Equal(failed ? 4f : 0f, skill.rechargeStopwatch);
            }
            Assert.InRange(failures, 15, 60);
        }

        [Fact]
        public void MisfortuneSparesSkillsWithoutCooldownAndUsersWithoutTheItem()
        {
            Game.NewStage();
            GenericSkill noCooldown = Skill(Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.RandomDebuffOnInteract, 20), 0f, false);
            GenericSkill noItem = Skill(Game.Spawn(TeamIndex.Player), 8f, false);
            GenericSkill kept = Skill(Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.RandomDebuffOnInteract, 20), 8f, false);
            // A skill with no recharge interval, or a body without the item, never fails here,
            // even at 20 stacks.
            Assert.DoesNotContain(Enumerable.Range(0, 100), i => Failed(noCooldown) || Failed(noItem));
            while (!Failed(kept))
            {
            }
            // Without reset on use the stopwatch starts at 1 s, so a failure adding half of the 8
            // s recharge leaves 1 + 4 = 5.
            Assert.Equal(5f, kept.rechargeStopwatch);
        }
    }
}
