/*
 * Drives the Mimicry, Haunting and Ossification changes through the Game helper and its
 * controllable Time, and checks timings, teams, buffs and health numbers on spawned bodies. Each
 * test first calls Game.NewStage and spawns a holder carrying the item. It then advances time or
 * deals damage and reads the results from bodies and components it finds in the scene.
 */
using System.Linq;
using BetterHexes.Changes;
using EntityStates.Mimic.Devour;
using RoR2;
using RoR2.Items;
using UnityEngine;
using Xunit;

namespace BetterHexes.Tests
{
    public class MimicryHauntingOssificationTests
    {
        [Fact]
        public void MimicrySpawnsBuffedMimicsThatStealAndGrow()
        {
            Game.NewStage();
            CharacterBody holder = Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.Mimicry);
            holder.master.inventory.GiveItemPermanent(RoR2Content.Items.WhiteItem, 20);
            // No mimic exists at 29.9 s, just short of the 30 s cooldown that LoadTests reads from
            // the hooked behaviour; after more time exactly one exists.
            Time.Advance(29.9f);
            Assert.Empty(Object.FindObjectsOfType<ItemStealController>());
            Time.Advance(30.2f);
            CharacterBody mimic = Object.FindObjectsOfType<ItemStealController>().Single().GetComponent<CharacterBody>();
            Assert.Equal(TeamIndex.Monster, mimic.teamComponent.teamIndex);
            Assert.True(mimic.HasBuff(BuffDefs.MimicHealthBuff));
            Assert.Equal(0, mimic.inventory.GetItemCountEffective(RoR2Content.Items.BoostHp));
            // The mimic is strengthened through MimicHealthBuff rather than BoostHp items and
            // starts at 300 max health.
            Assert.Equal(300f, mimic.maxHealth);

            ItemStealController steal = mimic.GetComponent<ItemStealController>();
            // Each devour steals 2 items up to a cap of 6. totalStolenItems therefore reads 2, 4
            // and 6, then stays at 6 on the fourth devour, and the holder ends with 20 − 6 = 14
            // white items.
            for (int devours = 1; devours <= 4; devours++)
            {
                mimic.GetComponent<EntityStateMachine>().SetState(new DevouredBody { victim = holder });
                Assert.Equal((2, 6, System.Math.Min(2 * devours, 6)), (steal.amountToSteal, steal.maxAmountToSteal, steal.totalStolenItems));
            }
            Assert.Equal(14, holder.inventory.GetItemCountEffective(RoR2Content.Items.WhiteItem));
            // With 6 items stolen the mimic's max health is 300 × 2.2, which matches 1 + 0.2 per
            // stolen item.
            Assert.Equal(300f * 2.2f, mimic.maxHealth, 0.01f);

            // After the mimic is killed and another cooldown passes, exactly one controller exists
            // again, so a new mimic replaces the dead one.
            mimic.healthComponent.TakeDamage(new DamageInfo { damage = 1000f });
            Time.Advance(30f);
            Assert.Single(Object.FindObjectsOfType<ItemStealController>());
        }

        [Fact]
        public void MimicHealthBuffNeedsAnItemStealController()
        {
            Game.NewStage();
            CharacterBody body = Game.Spawn(TeamIndex.Monster);
            body.AddBuff(BuffDefs.MimicHealthBuff);
            Assert.False(body.HasBuff(BuffDefs.MimicHealthBuff));
        }

        [Fact]
        public void HauntingCloaksNearbyMonstersAtEachHaunt()
        {
            Game.NewStage();
            CharacterBody prefabBody = Main.hauntPrefab.GetComponent<CharacterBody>();
            Assert.Equal((100f, 30f, 12.5f, 2.5f), (prefabBody.baseMaxHealth, prefabBody.levelMaxHealth, prefabBody.baseDamage, prefabBody.levelDamage));
            CharacterBody holder = Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.HexHaunting, 2);
            var chest = new GameObject("Chest");
            chest.AddComponent<Interactable>();
            chest.transform.position = new Vector3(20f, 0f, 0f);
            // The chest sits at x 20, so near is 25 units from it and far is 35, which puts the
            // cloak radius between those distances. The player-team ally at the chest must not be
            // cloaked.
            CharacterBody near = Game.Spawn(TeamIndex.Monster, 45f);
            CharacterBody far = Game.Spawn(TeamIndex.Monster, 55f);
            CharacterBody ally = Game.Spawn(TeamIndex.Player, 20f);

            // The first haunt lands between 33.7 s and 33.8 s. It plays the green effect at the
            // chest and spawns a Poltergeist with its base 100 health and 12.5 damage.
            Time.Advance(33.7f);
            Assert.False(near.HasBuff(RoR2Content.Buffs.Cloak));
            Time.Advance(0.1f);
            Assert.Equal((true, false, false), (near.HasBuff(RoR2Content.Buffs.Cloak), far.HasBuff(RoR2Content.Buffs.Cloak), ally.HasBuff(RoR2Content.Buffs.Cloak)));
            EffectComponent effect = Object.FindObjectsOfType<EffectComponent>().Single();
            Assert.Equal(("BraleriaHauntEffect(Clone)", 20f), (effect.name, effect.transform.position.x));
            CharacterBody poltergeist = Object.FindObjectsOfType<CharacterBody>().Single(body => body.name == "PoltergeistBody(Clone)");
            Assert.Equal((100f, 12.5f), (poltergeist.maxHealth, poltergeist.damage));
            // The haunt memory is set to clear about 20 s after the haunt, and the cloak is gone
            // 7.6 s later.
            Assert.Equal(20f, holder.GetComponent<HexHauntingBehaviour>().hauntMemoryClearTimeStamp.t - Run.instance.fixedTime, 0.1f);
            Time.Advance(7.6f);
            Assert.False(near.HasBuff(RoR2Content.Buffs.Cloak));
        }

        [Fact]
        public void OssificationGivesTheVictimsTeamBarrierFromItsFullHealth()
        {
            Game.NewStage();
            CharacterBody killer = Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.BarrierEnemies, 2);
            CharacterBody victim = CharacterMaster.Spawn(CharacterBody.CreatePrefab("VictimBody", 400f, 10f), TeamIndex.Monster, new Vector3(100f, 0f, 0f)).GetBody();
            CharacterBody near = Game.Spawn(TeamIndex.Monster, 140f);
            CharacterBody far = Game.Spawn(TeamIndex.Monster, 150f);
            CharacterBody player = Game.Spawn(TeamIndex.Player, 110f);
            victim.healthComponent.TakeDamage(new DamageInfo { damage = 1000f, attacker = killer.gameObject });
            // The victim has 400 base health, and the monster 40 units from it gets 600 barrier,
            // 1.5 times that amount. The monster 50 units away and the killer's team get none.
            Assert.Equal((600f, 0f, 0f), (near.healthComponent.barrier, far.healthComponent.barrier, player.healthComponent.barrier));
        }
    }
}
