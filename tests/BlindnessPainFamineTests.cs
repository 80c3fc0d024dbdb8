using System.Linq;
using BetterHexes.Changes;
using RoR2;
using UnityEngine;
using Xunit;

namespace BetterHexes.Tests
{
    public class BlindnessPainFamineTests
    {
        /// <summary>
        /// Deals the given number of separate hits, each with the same damage and type and credited
        /// to attacker, which may be null or an object that is no body.
        /// </summary>
        private static void Hit(CharacterBody target, GameObject attacker, int times, float damage = 2f, DamageType damageType = DamageType.Generic)
        {
            for (int i = 0; i < times; i++)
            {
                target.healthComponent.TakeDamage(new DamageInfo { damage = damage, attacker = attacker, damageType = damageType });
            }
        }

        [Fact]
        public void BlindnessShrinksVisionAfterItsTimerUntilTheTeleporterStarts()
        {
            Game.NewStage();
            CharacterBody body = Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.Blindness);
            CharacterBody otherHolder = Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.Blindness);
            // Stack counts only this body's own item, even with a second holder present.
            Assert.Equal(1, body.GetComponent<Main.BlindnessHexBehaviour>().stack);
            Stage.BeginStage(Game.Scene(SceneType.Stage));
            // Vision is unlimited at 290 s but about 145 at 310 s, for both holders, and reaches
            // its floor of 25 by 610 s.
            Time.Advance(290f);
            Assert.Equal(float.PositiveInfinity, body.visionDistance);
            Time.Advance(20f);
            Assert.Equal(145f, body.visionDistance, 0.1f);
            Assert.Equal(145f, otherHolder.visionDistance, 0.1f);
            Time.Advance(300f);
            Assert.Equal(25f, body.visionDistance);

            // Starting the teleporter's charge lifts the limit within a second.
            Game.Teleporter().BeginCharging();
            Time.Advance(1f);
            Assert.Equal(float.PositiveInfinity, body.visionDistance);

            // A new stage restarts the clock; with two stacks vision is still unlimited at 200 s
            // but about 143.5 at 220 s, earlier than the 290 s a single stack stays unlimited.
            Stage.BeginStage(Game.Scene(SceneType.Stage));
            body.master.inventory.GiveItemPermanent(DLC4Content.Items.Blindness, 1);
            Time.Advance(200f);
            Assert.Equal(float.PositiveInfinity, body.visionDistance);
            Time.Advance(20f);
            Assert.Equal(143.5f, body.visionDistance, 0.2f);
            body.master.inventory.GiveItemPermanent(DLC4Content.Items.Blindness, -2);
            // Advance(0) runs no fixed steps but ends the frame, which carries out a deferred
            // Destroy of the behaviour once no stacks are left.
            Time.Advance(0f);
            Assert.Null(body.GetComponent<Main.BlindnessHexBehaviour>());
        }

        [Fact]
        public void BlindnessLeavesIntermissionsAndNonCountingStagesUnlimited()
        {
            // An intermission and a stage that does not count toward stage advance both keep
            // vision unlimited even at 400 s, past the time a counting stage limits it.
            foreach (SceneDef scene in new[] { Game.Scene(SceneType.Intermission), Game.Scene(SceneType.Stage, true) })
            {
                Game.NewStage();
                CharacterBody body = Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.Blindness);
                Stage.BeginStage(scene);
                Time.Advance(400f);
                Assert.Equal(float.PositiveInfinity, body.visionDistance);
            }
        }

        [Fact]
        public void PainBleedsTheHolderOnAboutOneHitInTen()
        {
            // Each bleed deals 120% (+60% per extra stack) of its hit's damage over 3 s.
            foreach ((int stacks, float bleedDamage) in new[] { (1, 2.4f), (2, 3.6f) })
            {
                Game.NewStage();
                CharacterBody holder = Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.HexCurse, stacks);
                CharacterBody foe = Game.Spawn(TeamIndex.Monster);
                // 200 hits of 2 take 400 from the 1000 maximum, which is the 600 the bleeds are
                // then subtracted from.
                Assert.Equal(1000f, holder.maxHealth);
                Hit(holder, foe.gameObject, 200);
                var bleeds = holder.GetComponent<DotController>().dotStackList;
                int bleedCount = bleeds.Count;
                Assert.InRange(bleedCount, 8, 35);
                Assert.All(bleeds, bleed => Assert.Equal((DotController.DotIndex.Bleed, 3f, foe.gameObject), (bleed.dotIndex, bleed.duration, bleed.attackerObject)));
                Time.Advance(3.5f);
                // By 3.5 s every 3 s bleed has dealt all its damage and left the list; for example
                // 20 bleeds at two stacks leave 600 - 20 × 3.6 = 528.
                Assert.Equal(600f - bleedCount * bleedDamage, holder.healthComponent.health, 0.1f);
                Assert.Empty(bleeds);
            }
        }

        [Fact]
        public void PainNeverBleedsOnExcludedHits()
        {
            Game.NewStage();
            CharacterBody holder = Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.HexCurse);
            CharacterBody bystander = Game.Spawn(TeamIndex.Player);
            GameObject foe = Game.Spawn(TeamIndex.Monster).gameObject;
            // None of these may bleed: DoT ticks, hits with the raw damage-type flag below, hits
            // with no attacker, zero-damage hits, hits from an object with no body, and hits on a
            // body without the item; 100 of each makes a chance miss unlikely.
            Hit(holder, foe, 100, 2f, DamageType.DoT);
            Hit(holder, foe, 100, 2f, (DamageType)67108864);
            Hit(holder, null, 100);
            Hit(holder, foe, 100, 0f);
            Hit(holder, new GameObject("Trap"), 100);
            Hit(bystander, foe, 100);
            Assert.Null(holder.GetComponent<DotController>());
            Assert.Null(bystander.GetComponent<DotController>());
        }

        [Fact]
        public void FamineBlocksHealingForAWhileAfterDamage()
        {
            Game.NewStage();
            CharacterBody holder = Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.LowerHealing, 2);
            // One 100-point hit at two stacks makes Heal return 0 at 2.9 s, but healing works
            // again by 3.1 s.
            Hit(holder, Game.Spawn(TeamIndex.Monster).gameObject, 1, 100f);
            Assert.Equal(0f, holder.healthComponent.Heal(50f));
            Time.Advance(2.9f);
            Assert.Equal(0f, holder.healthComponent.Heal(50f));
            Time.Advance(0.2f);
            Assert.Equal(50f, holder.healthComponent.Heal(50f));
        }

        [Fact]
        public void FamineCountsHitsWithoutAttackerButNotSelfDamage()
        {
            Game.NewStage();
            CharacterBody holder = Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.LowerHealing);
            // Damage credited to the holder itself does not start the block, while a hit with no
            // attacker does.
            Hit(holder, holder.gameObject, 1, 100f);
            Assert.Equal(50f, holder.healthComponent.Heal(50f));
            Hit(holder, null, 1, 100f);
            Assert.Equal(0f, holder.healthComponent.Heal(50f));
        }

        [Fact]
        public void BlindnessPainAndFamineReadTheirSettingWhileTheGameRuns()
        {
            Game.NewStage();
            CharacterBody holder = Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.HexCurse);
            holder.master.inventory.GiveItemPermanent(DLC4Content.Items.LowerHealing, 1);
            holder.master.inventory.GiveItemPermanent(DLC4Content.Items.Blindness, 1);
            // The settings are switched off after the items are given, so each effect must read
            // its setting while the game runs; the finally block turns them back on, as the static
            // settings are shared by every later test.
            Configs.painEnable.Value = false;
            Configs.famineEnable.Value = false;
            Configs.blindEnable.Value = false;
            try
            {
                Hit(holder, Game.Spawn(TeamIndex.Monster).gameObject, 100, 5f);
                Assert.Null(holder.GetComponent<DotController>());
                Assert.Equal(50f, holder.healthComponent.Heal(50f));
                Time.Advance(400f);
                Assert.Equal(float.PositiveInfinity, holder.visionDistance);
            }
            finally
            {
                Configs.painEnable.Value = true;
                Configs.famineEnable.Value = true;
                Configs.blindEnable.Value = true;
            }
        }
    }
}
