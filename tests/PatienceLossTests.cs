/*
 * Tests the Patience change, which curses bodies outside the teleporter zone while it charges, and
 * the Loss change, which turns items into suppressed scrap when charging begins.
 * TeleporterInteraction.BeginCharging triggers both. Controllers searches the scene afresh on
 * every call, so the tests can see Patience's FogBuffController being created and destroyed as the
 * items, the server state and the charge change.
 */
using System.Linq;
using BetterHexes.Changes;
using RoR2;
using RoR2.Items;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace BetterHexes.Tests
{
    public class PatienceLossTests
    {
        private static FogBuffController[] Controllers()
        {
            return Object.FindObjectsOfType<FogBuffController>();
        }

        [Fact]
        public void PatienceCursesBodiesOutsideTheZoneWhileTheTeleporterCharges()
        {
            Game.NewStage();
            CharacterBody outside = Game.Spawn(TeamIndex.Player, 100f, DLC4Content.Items.OutOfTPRadius);
            CharacterBody inside = Game.Spawn(TeamIndex.Player, 10f);
            // As before the game's first charge, the prefab holds the game's own damager.
            if (!OutOfTPRadiusManager._fogDamageControllerPrefab.GetComponent<FogDamageController>())
            {
                OutOfTPRadiusManager._fogDamageControllerPrefab.AddComponent<FogDamageController>();
            }
            Game.Teleporter().BeginCharging();
            FogBuffController controller = Controllers().Single();
            Assert.Equal(TeamIndex.Player, controller.GetComponent<TeamFilter>().teamIndex);
            // The plugin's controller replaces the game's damager: neither the spawned controller
            // nor the prefab keeps a FogDamageController.
            Assert.Null(controller.GetComponent<FogDamageController>());
            Assert.Null(OutOfTPRadiusManager._fogDamageControllerPrefab.GetComponent<FogDamageController>());
            Assert.Equal((0.25f, 0f), (controller.tickPeriodSeconds, controller.gracePeriod));

            // There are no stacks at 2.2 s but four by 3.1 s. At four stacks max health is 1000 /
            // 1.04, which matches 1 + 0.01 per stack, while the body inside the zone gets none.
            Time.Advance(2.2f);
            Assert.Equal(0, outside.GetBuffCount(BuffDefs.PatienceCurse));
            Time.Advance(0.9f);
            Assert.Equal(4, outside.GetBuffCount(BuffDefs.PatienceCurse));
            Assert.Equal(0, inside.GetBuffCount(BuffDefs.PatienceCurse));
            Assert.Equal(1000f / 1.04f, outside.maxHealth, 0.01f);

            // Once the body is back inside the zone the stacks decay: one is gone after 1.5 s and
            // all four within 3 s more, which restores full health.
            outside.transform.position = Vector3.zero;
            Time.Advance(1.5f);
            Assert.Equal(3, outside.GetBuffCount(BuffDefs.PatienceCurse));
            Time.Advance(3f);
            Assert.Equal(0, outside.GetBuffCount(BuffDefs.PatienceCurse));
            Assert.Equal(1000f, outside.maxHealth);
        }

        [Fact]
        public void PatienceControllerFollowsTheItemTheChargeAndTheServer()
        {
            Game.NewStage();
            CharacterBody holder = Game.Spawn(TeamIndex.Player, 100f, DLC4Content.Items.OutOfTPRadius, 2);
            Assert.Empty(Controllers());
            // With the server inactive, BeginCharging creates no controller.
            NetworkServer.active = false;
            TeleporterInteraction teleporter = Game.Teleporter();
            teleporter.BeginCharging();
            NetworkServer.active = true;
            Assert.Empty(Controllers());

            teleporter.BeginCharging();
            // Two stacks shorten the tick to 0.2 s, down from 0.25 s with one stack.
            Assert.Equal(0.2f, Controllers().Single().tickPeriodSeconds);
            // Removing both stacks destroys the controller once time advances. Giving one stack
            // back recreates it at once, without any time passing.
            holder.master.inventory.GiveItemPermanent(DLC4Content.Items.OutOfTPRadius, -2);
            Time.Advance(0f);
            Assert.Empty(Controllers());
            holder.master.inventory.GiveItemPermanent(DLC4Content.Items.OutOfTPRadius, 1);
            Assert.Single(Controllers());
            // The game's DestroyFogDamagersForTeams removes the plugin's controller too, and the
            // next charge recreates it.
            OutOfTPRadiusManager.DestroyFogDamagersForTeams();
            Time.Advance(0f);
            Assert.Empty(Controllers());
            teleporter.BeginCharging();
            Assert.Single(Controllers());

            CharacterBody monster = Game.Spawn(TeamIndex.Monster);
            monster.AddBuff(BuffDefs.PatienceCurse);
            // A monster cannot hold the curse, so the stack added here does not stay.
            Assert.Equal(0, monster.GetBuffCount(BuffDefs.PatienceCurse));
        }

        [Fact]
        public void LossTurnsOneItemPerStackIntoSuppressedScrapWeightedByTier()
        {
            Game.NewStage();
            ItemDef[] items = { RoR2Content.Items.WhiteItem, RoR2Content.Items.GreenItem, RoR2Content.Items.RedItem };
            ItemDef[] scraps = { DLC1Content.Items.ScrapWhiteSuppressed, DLC1Content.Items.ScrapGreenSuppressed, DLC1Content.Items.ScrapRedSuppressed };
            // Each of 300 holders gets one white, one green and one red item before the charge, so
            // the counts of lost items show the weighting by tier.
            Inventory[] inventories = Enumerable.Range(0, 300).Select(i => Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.RoamingItemDisable).inventory).ToArray();
            Assert.Null(inventories[0].GetComponent<CharacterMaster>().GetBody().GetComponent<RoamingItemDisableBehavior>());
            foreach (Inventory inventory in inventories)
            {
                foreach (ItemDef item in items)
                {
                    inventory.GiveItemPermanent(item, 1);
                }
            }
            Game.Teleporter().BeginCharging();
            int[] lost = new int[3];
            foreach (Inventory inventory in inventories)
            {
                // Exactly one of the three items must be gone from each inventory, with a
                // suppressed scrap of the same tier in its place. Single fails if none or several
                // went.
                int tier = items.Select((item, i) => inventory.GetItemCountEffective(item) == 0 ? i : -1).Single(i => i >= 0);
                Assert.Equal(1, inventory.GetItemCountEffective(scraps[tier]));
                lost[tier]++;
            }
            // The ranges leave room for chance, but white must be lost most often and red least.
            Assert.InRange(lost[0], 140, 220);
            Assert.InRange(lost[1], 60, 120);
            Assert.InRange(lost[2], 12, 50);

            Inventory twoStacks = Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.RoamingItemDisable, 2).inventory;
            twoStacks.GiveItemPermanent(RoR2Content.Items.RedItem, 3);
            Game.Teleporter().BeginCharging();
            // Two stacks take two items, here two of the three red ones.
            Assert.Equal(2, twoStacks.GetItemCountEffective(DLC1Content.Items.ScrapRedSuppressed));
        }

        [Fact]
        public void LossLeavesScrapAndWorldUniqueItems()
        {
            Game.NewStage();
            Inventory inventory = Game.Spawn(TeamIndex.Player, 0f, DLC4Content.Items.RoamingItemDisable).inventory;
            inventory.GiveItemPermanent(DLC1Content.Items.ScrapGreenSuppressed, 1);
            inventory.GiveItemPermanent(RoR2Content.Items.UniqueWhiteItem, 1);
            Game.Teleporter().BeginCharging();
            // Scrap and world-unique items are not chosen, so an inventory holding only those
            // loses nothing.
            Assert.Equal((1, 1, 0), (inventory.GetItemCountEffective(DLC1Content.Items.ScrapGreenSuppressed), inventory.GetItemCountEffective(RoR2Content.Items.UniqueWhiteItem), inventory.GetItemCountEffective(DLC1Content.Items.ScrapWhiteSuppressed)));
        }
    }
}
