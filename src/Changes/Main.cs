/*
 * Reworks the game's hex items. Initialize installs On hooks, IL hooks and MonoMod detours that
 * replace or suppress each item's built-in behaviour, and it rewrites the items' pickup and
 * description text through LanguageAPI. Stat changes go through the RecalculateStats handler and
 * reactions to hits go through the TakeDamage handler. Per-body timers run in item behaviours that
 * are attached when a body's inventory changes. Patience keeps a static per-team dictionary of fog
 * buff controllers; its five replaced OutOfTPRadiusManager methods read and update that dictionary
 * and pass creation and destruction to each other. Shared helpers turn item counts into linear or
 * reduction-style scaling.
 */
using MonoMod.Cil;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2;

using RoR2BepInExPack;
using System.Runtime.CompilerServices;
using static HG.BlendableTypeArray;
using RoR2.Items;
using MonoMod.RuntimeDetour;
using Mono.Cecil.Cil;
using R2API;
using MonoMod.Utils;
using UnityEngine.Networking;
using static BetterHexes.Changes.Main;
using RoR2.Orbs;
using EntityStates;
using RoR2.Stats;
using HarmonyLib;
using EntityStates.Mimic.Devour;
using static On.RoR2.CharacterMaster;
using static On.RoR2.Run;
using R2API.Utils;

namespace BetterHexes.Changes
{
    public class Main
    {
        /// <summary>
        /// Keeps every detour built in Initialize referenced for the life of the program. A MonoMod
        /// Hook applies as soon as it is constructed.
        /// </summary>
        public static List<MonoMod.RuntimeDetour.Hook> hooks = new List<MonoMod.RuntimeDetour.Hook>();
        /// <summary>
        /// Serves the same role as hooks, but for IL detours made directly on methods that have no
        /// generated IL event.
        /// </summary>
        public static List<MonoMod.RuntimeDetour.ILHook> ILhooks = new List<MonoMod.RuntimeDetour.ILHook>();
        /// <summary>
        /// The config switches are read once here, so toggling one later does not add or remove
        /// hooks, though several handlers recheck their switch on every call. Buffs are created
        /// first because the Patience and Mimicry handlers use BuffDefs.PatienceCurse and
        /// BuffDefs.MimicHealthBuff.
        /// </summary>
        public void Initialize()
        {

            BuffDefs.CreateBuffs();

            // These three handlers are registered whatever the config says. Each one checks its
            // own switch or buff inside.
            On.RoR2.CharacterBody.OnInventoryChanged += AddNewHexBehaviour;
            R2API.RecalculateStatsAPI.GetStatCoefficients += OnRecalcStats;
            On.RoR2.HealthComponent.TakeDamage += OnTakeDamage;


            if (Configs.blindEnable.Value)
            {
                // Zeroes the Blindness value read in RecalculateStats so the built-in effect
                // stops. BlindnessHexBehaviour takes its place.
                IL.RoR2.CharacterBody.RecalculateStats += IL_RecalcStatsBlind;

                string blindPickup = "Spending too long in a stage causes your vision to <style=cDeath>rapidly decrease</style>.";
                // Overrides the language token so the pickup and description match the reworked
                // effect. Every enabled item below follows the same pattern.
                R2API.LanguageAPI.Add("ITEM_BLINDNESS_PICKUP", blindPickup);
                string blindDesc = "After holding this item for <style=cIsUtility>5 minutes</style> <style=cStack>(-30% per stack)</style> in a single stage, your sight range is limited to <style=cDeath>150m</style>. This range is reduced by <style=cDeath>0.5m</style> <style=cStack>(+30% per stack)</style> every second, down to a minimum of <style=cDeath>25m</style>. Starting the teleporter event <style=cIsHealing>clears this effect for the rest of the stage</style>.";
                R2API.LanguageAPI.Add("ITEM_BLINDNESS_DESC", blindDesc);
            }

            if (Configs.painEnable.Value)
            {
                // Zeroes the built-in HexCurse value in RecalculateStats. The bleed in
                // OnTakeDamage replaces it.
                IL.RoR2.CharacterBody.RecalculateStats += IL_RecalcStatsPain;

                string painPickup = "10% chance for incoming damage to <style=cDeath>bleed you</style> based on the amount of damage dealt.";
                R2API.LanguageAPI.Add("ITEM_HEXCURSE_PICKUP", painPickup);
                string painDesc = "Any damage you take from foes has a <style=cIsDamage>10% chance</style> to <style=cDeath>bleed you</style>, dealing an additional <style=cIsDamage>120%</style> <style=cStack>(+60% per stack)</style> TOTAL damage over the course of <style=cIsUtility>3s</style>.";
                R2API.LanguageAPI.Add("ITEM_HEXCURSE_DESC", painDesc);
            }

            if (Configs.famineEnable.Value)
            {
                MethodInfo famineHook = AccessTools.Method(typeof(RoR2.Items.LowerHealingUtils), nameof(RoR2.Items.LowerHealingUtils.GetLowerHealingCoefficient));
                // The detour never calls orig and returns 1 for every count. The famine effect
                // becomes the HealingDisabled buff added in OnTakeDamage.
                hooks.Add(new Hook(famineHook, new Func<Func<int, float>, int, float>(RemoveOldFamineBehaviour)));

                string faminePickup = "For a brief time after taking damage, you <style=cDeath>cannot heal</style>.";
                R2API.LanguageAPI.Add("ITEM_LOWERHEALING_PICKUP", faminePickup);
                string famineDesc = "Your <style=cIsHealing>healing</style> is <style=cDeath>disabled for 2.5s</style> <style=cStack>(+0.5s per stack)</style> after taking damage.";
                R2API.LanguageAPI.Add("ITEM_LOWERHEALING_DESC", famineDesc);
            }

            if (Configs.rainEnable.Value)
            {
                // The IL hook removes the item's built-in difficulty contribution. CheckRainElite
                // and OnRecalcStats add elite promotion and extra elite health and damage.
                IL.RoR2.Run.RecalculateDifficultyCoefficentInternal += IL_RecalcDifficulty;
                On.RoR2.CharacterBody.Start += CheckRainElite;

                string rainPickup = "Elite monsters are <style=cDeath>more common</style> and <style=cDeath>more powerful</style>.";
                R2API.LanguageAPI.Add("ITEM_INCREASEDDIFFICULTY_PICKUP", rainPickup);
                string rainDesc = "Enemies have an additional <style=cIsDamage>5% chance</style> to become elite, with a small chance to gain a <style=cDeath>powerful elite status</style> (scaling over time). All elites have an additional <style=cDeath>25% <style=cStack>(+25% per stack)</style> health and damage</style>.";
                R2API.LanguageAPI.Add("ITEM_INCREASEDDIFFICULTY_DESC", rainDesc);
            }

            if (Configs.misfortuneEnable.Value)
            {
                MethodInfo misfortuneHook = AccessTools.Method(typeof(RoR2.Items.RandomDebuffOnInteractBehaviour), nameof(RoR2.Items.RandomDebuffOnInteractBehaviour.GetItemDef));
                // RemoveItemBehaviour returns null without calling orig, and the skill failure in
                // OnSkillExecute takes over. Loss below reuses the same replacement.
                hooks.Add(new Hook(misfortuneHook, new Func<Func<ItemDef>, ItemDef>(RemoveItemBehaviour)));

                On.RoR2.Skills.SkillDef.OnExecute += OnSkillExecute;

                string misfortunePickup = "Your skills have a small chance to <style=cDeath>fail when used</style>.";
                R2API.LanguageAPI.Add("ITEM_RANDOMDEBUFFONSUCCESSFULROLL_PICKUP", misfortunePickup);
                string misfortuneDesc = "<style=cIsDamage>5%</style> <style=cStack>(+5% per stack)</style> chance for your skills to <style=cDeath>fail</style> when activated, using up <style=cIsDamage>half of the skill's cooldown</style> in the process. <style=cIsUtility>Does not trigger on skills without cooldowns</style>.";
                R2API.LanguageAPI.Add("ITEM_RANDOMDEBUFFONSUCCESSFULROLL_DESC", misfortuneDesc);
            }

            if (Configs.patienceEnable.Value)
            {
                // These five hooks swap the vanilla fog damager for a FogBuffController that
                // stacks PatienceCurse. Creation, per-inventory updates, per-team destroy and
                // destroy-all all go through _teamIndexToFogBuffController, so all five must stay
                // registered together.
                MethodInfo patienceHook = AccessTools.Method(typeof(RoR2.Items.OutOfTPRadiusManager), "InstantiateDamagerForTeam");
                // Each detour delegate mirrors the original signature, with the orig delegate
                // first and then the original parameters.
                hooks.Add(new Hook(patienceHook, new Action<Action<IZone, TeamIndex, int>, IZone, TeamIndex, int>(OnPatienceInstantiate)));

                MethodInfo patienceHook2 = AccessTools.Method(typeof(RoR2.Items.OutOfTPRadiusManager), "UpdateOrInstantiateFogDamager");
                hooks.Add(new Hook(patienceHook2, new Action<Action<Inventory>, Inventory>(OnPatienceUpdateOrInstantiate)));

                MethodInfo patienceHook3 = AccessTools.Method(typeof(RoR2.Items.OutOfTPRadiusManager), "DestroyFogDamagerForTeam");
                hooks.Add(new Hook(patienceHook3, new Action<Action<TeamIndex>, TeamIndex>(OnPatienceDestroy)));

                MethodInfo patienceHook4 = AccessTools.Method(typeof(RoR2.Items.OutOfTPRadiusManager), "DestroyFogDamagersForTeams");
                hooks.Add(new Hook(patienceHook4, new Action<Action>(OnPatienceDestroyAll)));

                MethodInfo patienceHook5 = AccessTools.Method(typeof(RoR2.CharacterBody), "AddTimedBuffInternal");
                // Runs after every timed buff is added, so Patience stacks can be restaggered.
                hooks.Add(new Hook(patienceHook5, new Action<Action<CharacterBody, BuffDef, float, float>, CharacterBody, BuffDef, float, float>(OnPatienceCurseDecay)));

                string patiencePickup = "Standing outside of the Teleporter's radius <style=cDeath>reduces your maximum health</style>. <style=cHumanObjective>This effect applies to allies as well</style>.";
                R2API.LanguageAPI.Add("ITEM_OUTOFTPRADIUS_PICKUP", patiencePickup);
                string patienceDesc = "Standing outside of the Teleporter's radius <style=cDeath>reduces your maximum health</style> by <style=cDeath>4%</style> <style=cStack>(+1% per stack)</style> every second. You regain <style=cIsHealing>1% of the lost health</style> every second while inside the Teleporter's radius. <style=cHumanObjective>This effect applies to your allies as well</style>.";
                R2API.LanguageAPI.Add("ITEM_OUTOFTPRADIUS_DESC", patienceDesc);
            }

            if (Configs.lossEnable.Value)
            {
                MethodInfo lossHook = AccessTools.Method(typeof(RoR2.Items.RoamingItemDisableBehavior), nameof(RoR2.Items.RoamingItemDisableBehavior.GetItemDef));
                hooks.Add(new Hook(lossHook, new Func<Func<ItemDef>, ItemDef>(RemoveItemBehaviour)));

                // Scrapping happens once per teleporter, when charging begins.
                RoR2.TeleporterInteraction.onTeleporterBeginChargingGlobal += OnLossCharge;

                string lossPickup = "Upon starting the teleporter event, a random item in your inventory is <style=cDeath>transformed into scrap</style>.";
                R2API.LanguageAPI.Add("ITEM_ROAMINGITEMDISABLE_PICKUP", lossPickup);
                string lossDesc = "Upon starting the teleporter event, <style=cIsUtility>1 <style=cStack>(+1 per stack)</style> random items(s)</style> in your inventory are <style=cDeath>transformed into scrap</style>. Can only target <style=cSub>Common</style>, <style=cIsHealing>Uncommon</style>, and <style=cIsHealth>Legendary</style> items, with a higher chance to target <style=cIsUtility>lower rarity items</style>.";
                R2API.LanguageAPI.Add("ITEM_ROAMINGITEMDISABLE_DESC", lossDesc);
            }

            if (Configs.mimicryEnable.Value)
            {
                MethodInfo mimicHook = AccessTools.Method(typeof(RoR2.Items.MimicryBehaviour), "GetCooldownValue");
                // A fixed 30 s cooldown replaces the built-in value.
                hooks.Add(new Hook(mimicHook, new Func<Func<MimicryBehaviour, float>, MimicryBehaviour, float>(OnGetMimicCooldown)));

                MethodInfo mimicHook2 = AccessTools.Method(typeof(EntityStates.Mimic.Devour.DevouredBody), "OnEnter");
                hooks.Add(new Hook(mimicHook2, new Action<Action<DevouredBody>, DevouredBody>(OnMimicDevourEnter)));

                MethodInfo mimicHook3 = AccessTools.Method(typeof(MimicryBehaviour), "TrySpawnMimic");
                // Rewrites the item grant made when a mimic spawns; see IL_MimicSpawn.
                ILhooks.Add(new ILHook(mimicHook3, IL_MimicSpawn));

                // This handler and OnGetHauntCount both chain on GetDeployableSameSlotLimit. Each
                // answers only for its own slot and passes every other slot to orig, so the two
                // coexist.
                On.RoR2.CharacterMaster.GetDeployableSameSlotLimit += OnGetMimicCount;

                string mimicDesc = "Summons a <style=cDeath>Mimic</style> every <style=cIsUtility>30s</style> with the ability to <style=cDeath>temporarily steal</style> up to <style=cIsUtility>2 <style=cStack>(+1 per stack)</style> items</style> from the user <style=cIsUtility>every second</style> while trapping them. The Mimic gains an additional <style=cIsHealth>20% health</style> for each item it has stolen. Up to <style=cDeath>1 <style=cStack>(+1 per stack)</style> Mimic</style> can be active at a time.";
                R2API.LanguageAPI.Add("ITEM_MIMICRY_DESC", mimicDesc);
            }
            if (Configs.hauntingEnable.Value)
            {
                // Changing the loaded prefab affects every Poltergeist spawned afterwards, not
                // only those from this item.
                CharacterBody hauntBody = hauntPrefab.GetComponent<CharacterBody>();
                if (hauntBody != null)
                {
                    hauntBody.baseMaxHealth = 100;
                    hauntBody.levelMaxHealth = 30;
                    hauntBody.baseDamage = 12.5f;
                    hauntBody.levelDamage = 2.5f;
                }

                MethodInfo hauntHook = AccessTools.Method(typeof(RoR2.Items.HexHauntingBehaviour), "GetCooldownValue");
                hooks.Add(new Hook(hauntHook, new Func<Func<RoR2.Items.HexHauntingBehaviour, float>, RoR2.Items.HexHauntingBehaviour, float>(OnGetHauntCooldown)));

                MethodInfo hauntHook2 = AccessTools.Method(typeof(RoR2.Items.HexHauntingBehaviour), "TryHauntNearbyInteractable");
                // Adds a visual effect and cloaking when an interactable is chosen to be haunted.
                ILhooks.Add(new ILHook(hauntHook2, IL_HauntInteractable));

                MethodInfo hauntHook3 = AccessTools.Method(typeof(RoR2.Items.HexHauntingBehaviour), "ScheduleNextClearHauntMemory");
                // The replacement skips orig and schedules the memory clear 20 s ahead.
                hooks.Add(new Hook(hauntHook3, new Action<Action<RoR2.Items.HexHauntingBehaviour>, RoR2.Items.HexHauntingBehaviour>(OnHauntClear)));

                On.RoR2.CharacterMaster.GetDeployableSameSlotLimit += OnGetHauntCount;

                string hauntDesc = "Summons a <style=cDeath>Poltergeist</style> every <style=cIsUtility>45s</style> <style=cStack>(-25% per stack)</style> that haunts an <style=cIsUtility>interactable</style> and makes all nearby enemies <style=cIsUtility>invisible</style>. Haunted interactables get thrown towards you, dealing damage.";
                R2API.LanguageAPI.Add("ITEM_HEXHAUNTING_DESC", hauntDesc);
            }
            if (Configs.ossificationEnable.Value)
            {
                MethodInfo ossHook = AccessTools.Method(typeof(GlobalEventManager), nameof(GlobalEventManager.ProcBarrierEnemiesOnKill));
                // Replaces the barrier amount granted by Ossification kills.
                ILhooks.Add(new ILHook(ossHook, IL_ProcBarrier));

                string ossDesc = "Killing an enemy grants <style=cIsHealing>100% <style=cStack>(+50% per stack)</style></style> of their maximum health as <style=cIsHealing>temporary barrier</style> to <style=cDeath>all enemies</style> within <style=cIsDamage>30m</style> <style=cStack>(+15m per stack)</style>.";
                R2API.LanguageAPI.Add("ITEM_BARRIERENEMIES_DESC", ossDesc);
            }

        }

        /// <summary>
        /// RecalculateStatsAPI calls this on every stat recalculation for every body, so each block
        /// first filters by team or buff.
        /// </summary>
        private void OnRecalcStats(CharacterBody sender, R2API.RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender.isElite && sender.teamComponent && sender.teamComponent.teamIndex == TeamIndex.Monster && Configs.rainEnable.Value)
            {
                // Counts Rain stacks across connected, player-controlled players, dead or alive.
                // Every monster elite therefore scales with the whole team's total.
                int count = Util.GetTotalItemCountFromTeam(new Util.GetTotalItemCountFromTeamArgs(DLC4Content.Items.IncreasedDifficulty.itemIndex)
                {
                    requiresAlive = false,
                    requiredTeam = TeamIndex.Player,
                    requiresConnected = true,
                    onlyPlayerControlledCharacters = true,
                    queryCountRegardlessOfInventoryOrItemDisabled = true
                });
                if (count > 0)
                {
                    // GetStackedStats(0.25, 0.25, n) reduces to 0.25 × n. With 2 stacks on the
                    // team, both multipliers become 1.5.
                    args.healthTotalMult *= 1 + GetStackedStats(0.25f, 0.25f, count);
                    args.damageTotalMult *= 1 + GetStackedStats(0.25f, 0.25f, count);
                }
            }

            if (sender.HasBuff(BuffDefs.PatienceCurse))
            {
                if (sender.teamComponent && sender.teamComponent.teamIndex == TeamIndex.Player)
                {
                    int buffCount = sender.GetBuffCount(BuffDefs.PatienceCurse);
                    float patienceBuff = 0.01f;
                    // Each stack adds 0.01 to curse, so 30 stacks remove 30% of maximum health
                    // until they expire.
                    args.baseCurseAdd += buffCount * patienceBuff;
                }
                else
                {
                    // Bodies not on the Player team lose one PatienceCurse stack per recalculation
                    // instead of taking the curse.
                    sender.RemoveBuff(BuffDefs.PatienceCurse);
                }
            }

            if (sender.HasBuff(BuffDefs.MimicHealthBuff))
            {
                ItemStealController stealController = sender.GetComponent<ItemStealController>();
                if (stealController != null)
                {
                    // Each stolen item adds 20% health, so 3 items give a 1.6 multiplier.
                    float healthBuff = 0.2f * stealController.totalStolenItems;
                    Log.Message(healthBuff);
                    args.healthTotalMult *= 1 + healthBuff;
                }
                else
                {
                    // Without an ItemStealController there is no stolen-item total to read, so the
                    // buff is stripped.
                    sender.RemoveBuff(BuffDefs.MimicHealthBuff);
                }
            }


        }

        /// <summary>
        /// Finds the first ldarg.1, conv.r4, mul, stloc run, where the built-in code scales a value
        /// by the stack argument, and stores a new value into that same local right after it. Later
        /// code then reads the replacement. The new barrier is the victim's full health × (1 + 0.5
        /// per extra stack): 3 stacks on a 400-health victim give 400 × 2 = 800. If nothing
        /// matches, only an error is logged and the method keeps its built-in behaviour.
        /// </summary>
        public void IL_ProcBarrier(ILContext il)
        {
            ILCursor c = new ILCursor(il);
            MoveType moveType = MoveType.After;

            int loc1 = -1;

            if (c.TryGotoNext(moveType,
                x => x.MatchLdarg(1),
                x => x.MatchConvR4(),
                x => x.MatchMul(),
                x => x.MatchStloc(out loc1))
                )
            {
                c.Emit(OpCodes.Ldarg_1); // current itemstack count
                c.Emit(OpCodes.Ldarg_2); // victim body

                // The delegate consumes the two loaded arguments and leaves one float, which the
                // next instruction stores.
                c.EmitDelegate<Func<int, CharacterBody, float>>((itemStacks, victimBody) =>
                {
                    return victimBody.healthComponent.fullHealth * GetStackedStats(1f, 0.5f, itemStacks);
                });

                c.Emit(OpCodes.Stloc, loc1);

            }
            else
            {
                Log.Error(il.Method.Name + " Hook 1 failed!");
            }

        }

        /// <summary>
        /// Matches the instruction run that picks a candidate through Run.spawnRng and stores it.
        /// With the cursor after that store, it loads this and the stored candidate and calls a
        /// delegate that returns nothing. The stack is left as it was, and the built-in code
        /// continues with the same candidate. If nothing matches, only an error is logged.
        /// </summary>
        public void IL_HauntInteractable(ILContext il)
        {
            ILCursor c = new ILCursor(il);
            MoveType moveType = MoveType.After;

            int loc1 = -1;

            if (c.TryGotoNext(moveType,
                x => x.MatchLdloc(out _),
                x => x.MatchCall(out _),
                x => x.MatchLdfld(typeof(RoR2.Run), nameof(RoR2.Run.spawnRng)),
                x => x.MatchCallvirt(out _),
                x => x.MatchCallvirt(out _),
                x => x.MatchStloc(out loc1))
                )
            {
                c.Emit(OpCodes.Ldarg_0);
                c.Emit(OpCodes.Ldloc, loc1);

                c.EmitDelegate<Action<RoR2.Items.HexHauntingBehaviour, RoR2.Items.HexHauntingBehaviour.HauntCandidate>>((self, candidate) =>
                {
                    // created effect when haunting
                    Vector3 position = candidate.gameObject.transform.position;
                    EffectData hauntEffectData = new EffectData
                    {
                        origin = position,
                        rotation = Quaternion.identity
                    };
                    // The final true tells EffectManager to send the effect over the network.
                    RoR2.EffectManager.SpawnEffect(hauntEffect, hauntEffectData, true);

                    // invisibility effect for nearby enemies
                    SphereSearch sphereSearch = new SphereSearch();
                    // The pooled list is handed back at the end of this delegate, pairing with
                    // this rental.
                    List<RoR2.HurtBox> enemies = HG.CollectionPool<HurtBox, List<RoR2.HurtBox>>.RentCollection();
                    sphereSearch.radius = 30f;
                    sphereSearch.mask = LayerIndex.entityPrecise.mask;
                    sphereSearch.origin = position;
                    sphereSearch.RefreshCandidates();
                    // The mask keeps only Monster-team hurt boxes, so allies of the haunter are
                    // never cloaked.
                    TeamMask teamMask = default(TeamMask);
                    teamMask.AddTeam(TeamIndex.Monster);
                    // Collapsing to one hurt box per entity before filtering means each body
                    // appears once in the list and gets a single Cloak call.
                    sphereSearch.FilterCandidatesByDistinctHurtBoxEntities();
                    sphereSearch.OrderCandidatesByDistance();
                    sphereSearch.FilterCandidatesByHurtBoxTeam(teamMask);
                    sphereSearch.GetHurtBoxes(enemies);
                    sphereSearch.ClearCandidates();
                    foreach (HurtBox enemy in enemies)
                    {
                        if (enemy.healthComponent)
                        {
                            CharacterBody body = enemy.healthComponent.body;
                            if (body != null)
                            {
                                // Each Monster-team body within 30 m of the haunted object gets
                                // Cloak for 7.5 s.
                                body.AddTimedBuff(RoR2Content.Buffs.Cloak, 7.5f);
                            }
                        }
                    }
                    HG.CollectionPool<HurtBox, List<RoR2.HurtBox>>.ReturnCollection(enemies);
                });
            }
            else
            {
                Log.Error(il.Method.Name + " Hook 1 failed!");
            }

        }
        /// <summary>
        /// Loaded synchronously when the class is first touched, so Initialize can edit the
        /// prefab's stats directly.
        /// </summary>
        static public GameObject hauntPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_DLC4_HexHaunting.PoltergeistBody_prefab).WaitForCompletion();
        static public GameObject hauntEffect;

        /// <summary>
        /// Any master with an inventory may hold up to 10 haunt candidates, whatever its stack
        /// count. Masters without an inventory, and all other slots, fall through to orig.
        /// </summary>
        private int OnGetHauntCount(On.RoR2.CharacterMaster.orig_GetDeployableSameSlotLimit orig, CharacterMaster self, DeployableSlot slot)
        {
            if (slot == RoR2.DeployableSlot.HauntingBehaviourHauntCandidate)
            {
                if (self.inventory)
                {
                    return 10;
                }
            }
            return orig.Invoke(self, slot);
        }

        /// <summary>
        /// ConvertReductionIntoStackingDivision(0.25, n) gives 1, 1.333 and 1.667 for 1, 2 and 3
        /// stacks, so the cooldown is 45, 33.75 and 27 s. A stack of 0 or less returns 45 directly,
        /// because the divisor would drop to 0.667 there and lengthen the cooldown to 67.5 s.
        /// </summary>
        private float OnGetHauntCooldown(Func<RoR2.Items.HexHauntingBehaviour, float> orig, RoR2.Items.HexHauntingBehaviour self)
        {
            if (self.stack > 0)
            {
                return 45f / ConvertReductionIntoStackingDivision(0.25f, self.stack);
            }
            else
            {
                return 45f;
            }

        }

        /// <summary>
        /// orig is not called, so the only effect is this new timestamp 20 s from now.
        /// </summary>
        private void OnHauntClear(Action<RoR2.Items.HexHauntingBehaviour> orig, RoR2.Items.HexHauntingBehaviour self)
        {
            self.hauntMemoryClearTimeStamp = Run.FixedTimeStamp.now + 20f;
        }

        /// <summary>
        /// The team's Mimicry count n sets amountToSteal to 2 + (n − 1) and maxAmountToSteal to 6 +
        /// 3(n − 1), so 2 stacks give 3 and 9. The values are written before orig, so the original
        /// OnEnter already sees them.
        /// </summary>
        private void OnMimicDevourEnter(Action<DevouredBody> orig, DevouredBody self)
        {
            ItemStealController stealController = self.GetComponent<ItemStealController>();
            if (stealController != null)
            {
                Log.Message("Steal Success!");
                int itemCount = Util.GetTotalItemCountFromTeam(new Util.GetTotalItemCountFromTeamArgs(DLC4Content.Items.Mimicry.itemIndex)
                {
                    requiresAlive = false,
                    requiredTeam = TeamIndex.Player,
                    requiresConnected = true,
                    onlyPlayerControlledCharacters = true,
                    queryCountRegardlessOfInventoryOrItemDisabled = true
                });
                stealController.amountToSteal = GetStackedStatsInt(2, 1, itemCount);
                stealController.maxAmountToSteal = GetStackedStatsInt(6, 3, itemCount);
            }
            orig.Invoke(self);
        }

        /// <summary>
        /// The cooldown is 30 s at every stack count, and orig is never called.
        /// </summary>
        private float OnGetMimicCooldown(Func<MimicryBehaviour, float> orig, MimicryBehaviour self)
        {
            return 30f;

        }

        /// <summary>
        /// The mimic limit equals the holder's own effective Mimicry count, so a master with none
        /// gets a limit of 0.
        /// </summary>
        private int OnGetMimicCount(On.RoR2.CharacterMaster.orig_GetDeployableSameSlotLimit orig, CharacterMaster self, DeployableSlot slot)
        {
            if (slot == RoR2.DeployableSlot.MimicryMimic)
            {
                if (self.inventory)
                {
                    return self.inventory.GetItemCountEffective(DLC4Content.Items.Mimicry);
                }
            }
            return orig.Invoke(self, slot);
        }

        /// <summary>
        /// Finds the first GiveItemPermanent call and remembers the instruction after it, then
        /// steps back to the nearest earlier ldloc, whose local is passed on as the
        /// CharacterMaster. Code emitted just before that ldloc gives the master's body
        /// MimicHealthBuff and jumps to the remembered instruction. Everything from that ldloc
        /// through the GiveItemPermanent call is therefore skipped. OnRecalcStats turns the buff
        /// into bonus health from stolen items. A failed match at either step only logs an error.
        /// </summary>
        public void IL_MimicSpawn(ILContext il)
        {
            ILCursor c = new ILCursor(il);
            MoveType moveType = MoveType.After;

            int loc1 = -1;

            if (c.TryGotoNext(moveType,
                x => x.MatchCallvirt(typeof(Inventory), nameof(Inventory.GiveItemPermanent))
                ))
            {
                Instruction origInstruction = c.Next;   // will be used when jumping to the aftermath of the condition

                if (c.TryGotoPrev(moveType,
                    x => x.MatchLdloc(out loc1)
                    ))
                {

                    // TryGotoPrev with MoveType.After leaves the cursor after the ldloc, so
                    // stepping back one places the emitted code before the load and the jump skips
                    // the load too. With MoveAfterLabels, branches that targeted that ldloc now
                    // land on the emitted code.
                    c.Index--;
                    c.MoveAfterLabels();   // in case something messed around with the index, put the cursor back to where it's actually supposed to be

                    c.Emit(OpCodes.Ldarg_0);
                    c.Emit(OpCodes.Ldloc, loc1);

                    c.EmitDelegate<Action<RoR2.Items.MimicryBehaviour, CharacterMaster>>((self, master) =>
                    {
                        CharacterBody body = master.GetBody();
                        if (body != null)
                        {
                            Log.Message("Success!");
                            body.AddBuff(BuffDefs.MimicHealthBuff);
                        }
                    });
                    // An unconditional jump. The stack is empty here because the delegate consumed
                    // both loaded values.
                    c.Emit(OpCodes.Br, origInstruction);
                }
                else
                {
                    Log.Error(il.Method.Name + " Hook 1.2 failed!");
                }
            }
            else
            {
                Log.Error(il.Method.Name + " Hook 1.1 failed!");
            }

        }
        /// <summary>
        /// For every body in CharacterBody.instancesList that holds RoamingItemDisable, runs one
        /// pick per stack. The weighted pool is rebuilt each time, so an item just scrapped is
        /// counted afresh. Each distinct permanent white, green or red item that is neither scrap
        /// nor world-unique enters the pool 6, 3 or 1 times, however many copies are held. One
        /// white and one red item give a pool of 7, so the white is chosen with chance 6/7.
        /// </summary>
        private void OnLossCharge(TeleporterInteraction interaction)
        {
            foreach (CharacterBody body in CharacterBody.instancesList)
            {
                if (body.inventory)
                {
                    int itemCount = body.inventory.GetItemCountEffective(RoR2.DLC4Content.Items.RoamingItemDisable);
                    if (itemCount > 0)
                    {
                        for (int j = 0; j < itemCount; j++)
                        {

                            List<ItemIndex> validItems = new List<ItemIndex>();
                            List<ItemIndex> items = new List<ItemIndex>();
                            body.inventory.permanentItemStacks.GetNonZeroIndices(items);
                            foreach (ItemIndex item in items)
                            {
                                ItemDef def = ItemCatalog.GetItemDef(item);
                                if (def && (def.tier == ItemTier.Tier1 || def.tier == ItemTier.Tier2 || def.tier == ItemTier.Tier3) && (!def.ContainsTag(ItemTag.Scrap) && !def.ContainsTag(ItemTag.WorldUnique)) && !validItems.Contains(item))
                                {
                                    int multiplier = 1;
                                    switch (def.tier)
                                    {
                                        case ItemTier.Tier1:
                                            multiplier = 6;
                                            break;
                                        case ItemTier.Tier2:
                                            multiplier = 3;
                                            break;
                                    }

                                    for (int i = 0; i < multiplier; i++)
                                    {
                                        validItems.Add(item);
                                    }
                                }
                            }

                            // An inventory with no eligible item is left untouched for this pick.
                            if (validItems.Count > 0)
                            {

                                int chosenItemIndex = UnityEngine.Random.Range(0, validItems.Count);
                                ItemIndex pairedItem = validItems[chosenItemIndex];
                                ItemTier tier = ItemCatalog.GetItemDef(pairedItem).tier;
                                ItemIndex targetScrap = ItemIndex.None;
                                // The pool holds only tiers 1 to 3, so one of these cases always
                                // sets targetScrap.
                                switch (tier)
                                {
                                    case ItemTier.Tier1:
                                        targetScrap = DLC1Content.Items.ScrapWhiteSuppressed.itemIndex;
                                        break;
                                    case ItemTier.Tier2:
                                        targetScrap = DLC1Content.Items.ScrapGreenSuppressed.itemIndex;
                                        break;
                                    case ItemTier.Tier3:
                                        targetScrap = DLC1Content.Items.ScrapRedSuppressed.itemIndex;
                                        break;
                                }

                                Inventory.ItemTransformation.TryTransformResult transformResult;
                                // At most one copy of the chosen item becomes suppressed scrap of
                                // its tier.
                                var transformation = new Inventory.ItemTransformation
                                {
                                    originalItemIndex = pairedItem,
                                    newItemIndex = targetScrap,
                                    allowWhenDisabled = true,
                                    maxToTransform = 1,
                                    transformationType = ItemTransformationTypeIndex.CategoryTransformation
                                };
                                transformation.TryTransform(body.inventory, out transformResult);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After orig adds the buff, each PatienceCurse timed entry gets a fresh duration of 0.5 +
        /// k s, where k counts matching entries in list order: 1.5, 2.5, 3.5 s and so on. The
        /// stacks therefore expire one per second once no new ones arrive. With the 0.01 curse per
        /// stack in OnRecalcStats, that gives back 1% of health each second.
        /// </summary>
        private void OnPatienceCurseDecay(Action<CharacterBody, BuffDef, float, float> orig, CharacterBody self, BuffDef buffDef, float duration, float totalDurationOverride)
        {
            orig.Invoke(self, buffDef, duration, totalDurationOverride);
            if (buffDef == BuffDefs.PatienceCurse)
            {
                BuffIndex buffIndex = buffDef.buffIndex;
                int stackNumber = 0;
                for (int i = 0; i < self.timedBuffs.Count; i++)
                {
                    CharacterBody.TimedBuff timedBuff = self.timedBuffs[i];
                    if (timedBuff.buffIndex == buffIndex)
                    {
                        stackNumber++;
                        float stackDuration = 0.5f + stackNumber;
                        timedBuff.timer = stackDuration;
                        timedBuff.totalDuration = stackDuration;
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the built-in method entirely, and orig is never called. The first call strips
        /// FogDamageController from the shared prefab and adds FogBuffController. DestroyImmediate
        /// needs true because the target is an asset, and the presence checks keep later calls from
        /// repeating this. A team that already has a controller, or an item count of 0 or less,
        /// gets nothing new.
        /// </summary>
        private void OnPatienceInstantiate(Action<IZone, TeamIndex, int> orig, IZone safeZone, TeamIndex affectedTeam, int itemCount)
        {
            if (RoR2.Items.OutOfTPRadiusManager._fogDamageControllerPrefab.GetComponent<FogDamageController>())
            {
                UnityEngine.Object.DestroyImmediate(RoR2.Items.OutOfTPRadiusManager._fogDamageControllerPrefab.GetComponent<FogDamageController>(), true);
            }
            if (!RoR2.Items.OutOfTPRadiusManager._fogDamageControllerPrefab.GetComponent<FogBuffController>())
            {
                RoR2.Items.OutOfTPRadiusManager._fogDamageControllerPrefab.AddComponent<FogBuffController>();
            }
            if (_teamIndexToFogBuffController.ContainsKey(affectedTeam))
            {
                return;
            }
            if (itemCount <= 0)
            {
                return;
            }
            FogBuffController controller = UnityEngine.Object.Instantiate<GameObject>(RoR2.Items.OutOfTPRadiusManager._fogDamageControllerPrefab).GetComponent<FogBuffController>();
            controller.AddSafeZone(safeZone);
            // One stack ticks every 1/4 s and two stacks every 1/5 s. The period is fixed when the
            // controller is made.
            controller.tickPeriodSeconds = 1f / GetStackedStats(4f, 1f, itemCount);
            controller.damageTimer = -2f;
            controller.gracePeriod = 0f;

            FogBuffController.BuffInfo buffInfo = new FogBuffController.BuffInfo
            {
                buffDef = BuffDefs.PatienceCurse,
                duration = 1f,
                removeWhenSafe = false
            };
            controller.buffs = new FogBuffController.BuffInfo[]
            {
                buffInfo
            };
            FogBuffControllerInstance controllerInstance = default(FogBuffControllerInstance);
            controllerInstance.fogBuffControllerInstance = controller;
            // Registered before spawning, so later update and destroy calls for this team find it.
            _teamIndexToFogBuffController.Add(affectedTeam, controllerInstance);
            TeamFilter teamFilter;
            if (controller.TryGetComponent<TeamFilter>(out teamFilter))
            {
                teamFilter.teamIndex = affectedTeam;
            }
            // Spawned through NetworkServer so clients receive the controller object.
            NetworkServer.Spawn(controller.gameObject);
        }

        /// <summary>
        /// Replaces the built-in method, and orig is never called. It acts only on the server while
        /// a teleporter is charging, and only for inventories on a CharacterMaster. A team without
        /// a controller gets one when its count is positive; a team with one loses it when the
        /// count reaches 0. Both calls go through the detoured methods and land in
        /// OnPatienceInstantiate and OnPatienceDestroy. An existing controller is left as is, so
        /// its tick period stays what it was when created.
        /// </summary>
        private void OnPatienceUpdateOrInstantiate(Action<Inventory> orig, Inventory inventory)
        {
            if (!NetworkServer.active)
            {
                return;
            }
            if (!TeleporterInteraction.instance)
            {
                return;
            }
            if (!TeleporterInteraction.instance.isCharging)
            {
                return;
            }
            CharacterMaster characterMaster;
            if (!inventory.TryGetComponent<CharacterMaster>(out characterMaster))
            {
                return;
            }
            TeamIndex teamIndex = characterMaster.teamIndex;
            int outOfTPRadiusCountFromTeam = RoR2.Items.OutOfTPRadiusManager.GetOutOfTPRadiusCountFromTeam(teamIndex);
            FogBuffControllerInstance fogBuffControllerInstance;
            if (!_teamIndexToFogBuffController.TryGetValue(teamIndex, out fogBuffControllerInstance))
            {
                if (outOfTPRadiusCountFromTeam > 0)
                {
                    RoR2.Items.OutOfTPRadiusManager.InstantiateDamagerForTeam(TeleporterInteraction.instance.holdoutZoneController, teamIndex, outOfTPRadiusCountFromTeam);
                    return;
                }
            }
            else if (!(outOfTPRadiusCountFromTeam > 0))
            {
                RoR2.Items.OutOfTPRadiusManager.DestroyFogDamagerForTeam(teamIndex);
                return;
            }
        }

        /// <summary>
        /// Destroys the networked controller if it still exists, then drops the entry. Removing a
        /// team that has no entry does nothing.
        /// </summary>
        private void OnPatienceDestroy(Action<TeamIndex> orig, TeamIndex teamIndex)
        {
            FogBuffControllerInstance fogBuffControllerInstance;
            if (_teamIndexToFogBuffController.TryGetValue(teamIndex, out fogBuffControllerInstance) && fogBuffControllerInstance.fogBuffControllerInstance)
            {
                NetworkServer.Destroy(fogBuffControllerInstance.fogBuffControllerInstance.gameObject);
            }
            _teamIndexToFogBuffController.Remove(teamIndex);

        }

        /// <summary>
        /// Server only. Each TeamIndex from Neutral up to Count goes through the detoured
        /// DestroyFogDamagerForTeam, which lands in OnPatienceDestroy.
        /// </summary>
        private void OnPatienceDestroyAll(Action orig)
        {
            if (!NetworkServer.active)
            {
                return;
            }
            for (TeamIndex teamIndex = TeamIndex.Neutral; teamIndex < TeamIndex.Count; teamIndex += 1)
            {
                RoR2.Items.OutOfTPRadiusManager.DestroyFogDamagerForTeam(teamIndex);
            }
            _teamIndexToFogBuffController.Clear();
        }
        /// <summary>
        /// Holds one controller per team and is shared by all Patience detours. Because it is
        /// static, it outlives any single Main instance.
        /// </summary>
        private static Dictionary<TeamIndex, FogBuffControllerInstance> _teamIndexToFogBuffController = new Dictionary<TeamIndex, FogBuffControllerInstance>();
        /// <summary>
        /// Only skills that consume stock and have a positive base recharge can fail, so skills
        /// without cooldowns always run. Each stack rolls 5% separately and the first success fails
        /// the skill, so n stacks fail with chance 1 − 0.95^n: 2 stacks give 9.75%.
        /// </summary>
        private void OnSkillExecute(On.RoR2.Skills.SkillDef.orig_OnExecute orig, RoR2.Skills.SkillDef self, RoR2.GenericSkill skillSlot)
        {
            int itemCount = 0;
            if (skillSlot.characterBody.inventory != null)
            {
                itemCount = skillSlot.characterBody.inventory.GetItemCountEffective(DLC4Content.Items.RandomDebuffOnInteract);
            }
            bool skillFailed = false;
            if (itemCount > 0 && self.stockToConsume > 0 && self.baseRechargeInterval > 0f)
            {
                for (int i = 0; i < itemCount; i++)
                {
                    // Luck is passed as 0, so the holder's luck does not change the roll.
                    if (Util.CheckRoll(5f, 0f, null))
                    {
                        skillFailed = true;
                        break;
                    }
                }
            }
            if (skillFailed)
            {
                // A failed use still spends the stock, and it restarts the timer first if the
                // skill resets it on use. The stopwatch then advances by half the final interval,
                // so with an 8 s interval, 4 s count as already elapsed.
                skillSlot.stock -= self.stockToConsume;
                if (self.resetCooldownTimerOnUse)
                {
                    skillSlot.rechargeStopwatch = 0f;
                }
                skillSlot.rechargeStopwatch += skillSlot.finalRechargeInterval * 0.5f;
                EffectManager.SimpleSoundEffect(RandomDebuffOnInteractBehaviour.nseRandomDebuff.index, skillSlot.characterBody.corePosition, true);
                // orig is skipped, so the skill does not execute.
                return;
            }
            orig(self, skillSlot);
        }

        /// <summary>
        /// Runs after orig Start. Whenever any player holds Rain, a non-elite Monster-team body
        /// with an inventory becomes elite with a flat 5% chance. The stack count only gates this
        /// and does not raise the chance.
        /// </summary>
        private void CheckRainElite(On.RoR2.CharacterBody.orig_Start orig, RoR2.CharacterBody self)
        {
            orig.Invoke(self);
            int count = Util.GetTotalItemCountFromTeam(new Util.GetTotalItemCountFromTeamArgs(DLC4Content.Items.IncreasedDifficulty.itemIndex)
            {
                requiresAlive = false,
                requiredTeam = TeamIndex.Player,
                requiresConnected = true,
                onlyPlayerControlledCharacters = true,
                queryCountRegardlessOfInventoryOrItemDisabled = true
            });
            // Bosses are exempt only on scenes whose SceneDef is not valid for random selection.
            bool isExemptBoss = self.isBoss && Stage.instance && Stage.instance.sceneDef && !Stage.instance.sceneDef.validForRandomSelection;
            if (isExemptBoss) Log.Message("Big boy detected!!11!!!!!1!");
            if (!self.isElite && !isExemptBoss && count > 0 && Util.CheckRoll(5f, 0f, null) && self.teamComponent && self.teamComponent.teamIndex == TeamIndex.Monster && self.inventory)
            {
                EquipmentIndex eliteType = EquipmentIndex.None;
                float time = Run.instance.fixedTime - 1200; // takes 20 mins for the rate to take effect
                // The stronger-elite chance is 0 up to 1200 s of run time, then starts at 5% and
                // grows 1% per 100 s: at 1800 s it is 5 + 6 = 11%.
                float dynamicRatio = time > 0 ? 5f + 0.01f * time : 0f;
                Log.Message(Run.instance.fixedTime);
                if (Util.CheckRoll(dynamicRatio, 0f, null))
                {
                    // Draws uniformly from CombatDirector's elite tier 5.
                    int randomIndex = UnityEngine.Random.Range(0, CombatDirector.eliteTiers[5].eliteTypes.Length);
                    eliteType = CombatDirector.eliteTiers[5].eliteTypes[randomIndex].eliteEquipmentDef.equipmentIndex;
                }
                else
                {
                    // Range's upper bound is exclusive, so 0 to 3 covers the four entries below.
                    int randomIndex = UnityEngine.Random.Range(0, 4);
                    EquipmentIndex[] regularEliteOptions = new EquipmentIndex[]
                    {
                        RoR2Content.Equipment.AffixRed.equipmentIndex,
                        RoR2Content.Equipment.AffixBlue.equipmentIndex,
                        RoR2Content.Equipment.AffixWhite.equipmentIndex,
                        DLC1Content.Equipment.EliteEarthEquipment.equipmentIndex
                    };
                    eliteType = regularEliteOptions[randomIndex];
                }
                // Equips the affix, then updates the master's monster stats from that elite
                // equipment.
                self.inventory.SetEquipmentIndex(eliteType, true);
                Util.EliteMonsterUpgradeData data = new Util.EliteMonsterUpgradeData(self.master, eliteType);
                Util.UpdateMonsterStatsBasedOnEliteEquipment(data);
            }
        }

        /// <summary>
        /// Server only, and before orig. Whenever the inventory changes, it attaches or updates the
        /// Blindness behaviour with the body's effective stack count.
        /// </summary>
        private void AddNewHexBehaviour(On.RoR2.CharacterBody.orig_OnInventoryChanged orig, CharacterBody self)
        {
            if (NetworkServer.active)
            {
                if (Configs.blindEnable.Value)
                {
                    self.AddItemBehavior<BlindnessHexBehaviour>(self.inventory.GetItemCountEffective(DLC4Content.Items.Blindness));
                }
            }
            orig.Invoke(self);
        }

        /// <summary>
        /// Tracks one body's Blindness timeline per stage. Time accumulates while the range is
        /// infinite; at the onset timer vision drops to 150 m, then shrinks every second to a 25 m
        /// floor. Onset is 300 / ConvertReductionIntoStackingDivision(0.30, n): 300 s at 1 stack,
        /// about 210 s at 2 and 161.5 s at 3. Stage start resets everything, and teleporter
        /// charging stops the effect for the rest of the stage.
        /// </summary>
        public class BlindnessHexBehaviour : CharacterBody.ItemBehavior
        {
            /// <summary>
            /// Each holder counts its own time toward onset.
            /// </summary>
            public float stopwatch;
            /// <summary>
            /// PositiveInfinity marks the pre-onset state. FixedUpdate tests for it with range
            /// above 150.
            /// </summary>
            public float blindnessRange = float.PositiveInfinity;
            /// <summary>
            /// Onset time in seconds, recomputed from stack so stack changes apply.
            /// </summary>
            public float timer;
            /// <summary>
            /// Set when the teleporter starts charging and cleared only by the next stage start.
            /// </summary>
            public bool blindStopped;

            /// <summary>
            /// The static event handlers are removed in OnDisable; left subscribed, they would keep
            /// calling a disabled or destroyed component.
            /// </summary>
            private void OnEnable()
            {
                if (Configs.blindEnable.Value)
                {
                    Stage.onStageStartGlobal += OnBlindStart;
                    TeleporterInteraction.onTeleporterBeginChargingGlobal += OnBlindClear;
                }
            }

            private void OnDisable()
            {
                if (Configs.blindEnable.Value)
                {
                    Stage.onStageStartGlobal -= OnBlindStart;
                    TeleporterInteraction.onTeleporterBeginChargingGlobal -= OnBlindClear;
                }
            }

            private void Start()
            {
                UpdateTimer();
            }

            private void UpdateTimer()
            {
                timer = 300f / ConvertReductionIntoStackingDivision(0.30f, stack);
            }

            /// <summary>
            /// Acts only with at least one stack on a stage that has a SceneDef, and writes
            /// visionDistance every fixed step while that holds.
            /// </summary>
            public void FixedUpdate()
            {
                if (body == null)
                {
                    return;
                }
                if (stack > 0 && Configs.blindEnable.Value && Stage.instance && Stage.instance.sceneDef)
                {
                    SceneDef sceneDef = Stage.instance.sceneDef;
                    // Stages that don't advance the counter, intermissions, the title menu and
                    // stopped blindness all keep vision unlimited.
                    if (!sceneDef.preventStageAdvanceCounter && sceneDef.sceneType != SceneType.Intermission && sceneDef.sceneType != SceneType.TitleMenu && !blindStopped)
                    {
                        if (blindnessRange > 150f)
                        {
                            // Recomputed each step, so a stack change during the countdown shifts
                            // the onset.
                            UpdateTimer();
                            stopwatch += Time.fixedDeltaTime;
                            if (stopwatch >= timer)
                            {
                                Util.PlaySound("Play_Hex_Rain", RoR2Application.instance.gameObject);
                                blindnessRange = 150f;
                            }
                        }
                        else
                        {
                            // The shrink rate is 0.5 + 0.15(n − 1) m/s, where 0.15 is 30% of 0.5.
                            // With 2 stacks vision shrinks 0.65 m each second, reaching 25 m from
                            // 150 m in about 192 s.
                            blindnessRange -= Time.fixedDeltaTime * GetStackedStats(0.5f, 0.15f, stack);
                            blindnessRange = Mathf.Max(25, blindnessRange);
                        }
                    }
                    else
                    {
                        blindnessRange = float.PositiveInfinity;
                    }
                    body.visionDistance = blindnessRange;
                }
            }
            /// <summary>
            /// Fires on every stage start for each enabled behaviour and restores the pre-onset
            /// state.
            /// </summary>
            private void OnBlindStart(Stage stage)
            {
                blindnessRange = float.PositiveInfinity;
                stopwatch = 0;
                UpdateTimer();
                blindStopped = false;
            }

            /// <summary>
            /// Vision is restored at once, and FixedUpdate keeps it unlimited because blindStopped
            /// is set.
            /// </summary>
            private void OnBlindClear(TeleporterInteraction interaction)
            {
                blindStopped = true;
                stopwatch = 0;
                if (body != null)
                {
                    body.visionDistance = float.PositiveInfinity;
                }
            }

        }

        /// <summary>
        /// Strikes lightning at the holder's feet on a stack-scaled interval, only for
        /// player-controlled bodies and only while Rain is enabled. The interval is 6 /
        /// ConvertReductionIntoStackingDivision(0.25, n): 6 s at 1 stack and 4.5 s at 2.
        /// </summary>
        public class LightningHexBehaviour : CharacterBody.ItemBehavior
        {
            public float stopwatch;
            public float interval;

            /// <summary>
            /// Cloned once, when the class is first used, from a synchronously loaded asset.
            /// </summary>
            static public GameObject lightningPrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_DLC2_meridian_DisableSkillsLightning.LightningStrikeInstance_prefab).WaitForCompletion(), "BraleriaLightningHexPrefab");

            private void Start()
            {
                stopwatch = 0f;
                UpdateInterval();
            }

            private void UpdateInterval()
            {
                interval = 6f / ConvertReductionIntoStackingDivision(0.25f, stack);
            }

            public void FixedUpdate()
            {
                if (body == null || !body.isPlayerControlled)
                {
                    return;
                }
                if (stack > 0 && Configs.rainEnable.Value)
                {
                    stopwatch += Time.fixedDeltaTime;

                    // The interval is recalculated only after a strike, so a stack change takes
                    // effect from the following strike.
                    if (body != null && stopwatch >= interval)
                    {
                        stopwatch = 0;
                        UpdateInterval();
                        FireLightning();
                    }
                }
            }

            public void FireLightning()
            {
                // The attacker is the lightning prefab, not the body. Damage is 3× the body's
                // damage in a 7 m radius with no falloff and no proc.
                BlastAttack blastAttack = new BlastAttack
                {
                    attacker = lightningPrefab,
                    baseDamage = 3f * body.damage,
                    damageColorIndex = DamageColorIndex.Item,
                    baseForce = 0f,
                    procCoefficient = 0f,
                    radius = 7f,
                    damageType = new DamageTypeCombo(DamageType.Shock5s, DamageTypeExtended.Generic, DamageSource.Equipment),
                    falloffModel = BlastAttack.FalloffModel.None,
                    attackerFiltering = AttackerFiltering.AlwaysHitSelf,
                    teamIndex = TeamIndex.Neutral
                };
                Vector3 position = body.footPosition;

                RaycastHit raycastHit;
                // Casts from 2 m above the feet straight down, up to 200 m, against world and
                // character colliders and ignoring triggers. With no hit, the strike lands at the
                // feet.
                Ray ray = new Ray(position + Vector3.up * 2f, Vector3.down);
                if (Physics.Raycast(ray, out raycastHit, 200f, LayerIndex.world.mask | LayerIndex.CommonMasks.characterBodiesOrDefault, QueryTriggerInteraction.Ignore))
                {
                    position = raycastHit.point;
                }
                GameObject thunderStrike = UnityEngine.Object.Instantiate<GameObject>(lightningPrefab, position, body.transform.rotation);
                LightningStrikeInstance lightningStrikeInstance = thunderStrike.GetComponent<LightningStrikeInstance>();
                lightningStrikeInstance.Initialize(position, blastAttack, 1.5f, true);
            }
        }


        /// <summary>
        /// Finds the first load of DLC4Content.Items.HexCurse, then the next stloc after it, and
        /// immediately stores 0 into that local. The rest of RecalculateStats then sees 0 where the
        /// built-in code computed from that item. Either match failing logs an error and leaves the
        /// method unchanged.
        /// </summary>
        public void IL_RecalcStatsPain(ILContext il)
        {
            ILCursor c = new ILCursor(il);
            MoveType moveType = MoveType.After;

            int loc1 = -1;

            if (c.TryGotoNext(moveType,
                            x => x.MatchLdsfld(typeof(DLC4Content.Items), nameof(DLC4Content.Items.HexCurse))
                            ))
            {

                if (c.TryGotoNext(moveType,
                                x => x.MatchStloc(out loc1)
                                ))
                {
                    c.Emit(OpCodes.Ldc_I4_0);
                    c.Emit(OpCodes.Stloc, loc1);

                }
                else
                {
                    Log.Error(il.Method.Name + " Hook 2 failed!");
                }
            }
            else
            {
                Log.Error(il.Method.Name + " Hook 1 failed!");
            }
        }

        /// <summary>
        /// The same rewrite as IL_RecalcStatsPain, keyed on DLC4Content.Items.Blindness.
        /// </summary>
        public void IL_RecalcStatsBlind(ILContext il)
        {
            ILCursor c = new ILCursor(il);
            MoveType moveType = MoveType.After;

            int loc1 = -1;

            if (c.TryGotoNext(moveType,
                            x => x.MatchLdsfld(typeof(DLC4Content.Items), nameof(DLC4Content.Items.Blindness))
                            ))
            {

                if (c.TryGotoNext(moveType,
                                x => x.MatchStloc(out loc1)
                                ))
                {
                    c.Emit(OpCodes.Ldc_I4_0);
                    c.Emit(OpCodes.Stloc, loc1);

                }
                else
                {
                    Log.Error(il.Method.Name + " Hook 2 failed!");
                }
            }
            else
            {
                Log.Error(il.Method.Name + " Hook 1 failed!");
            }
        }

        /// <summary>
        /// The same rewrite keyed on DLC4Content.Items.IncreasedDifficulty, applied to the run's
        /// difficulty recalculation, so the item adds nothing there.
        /// </summary>
        public void IL_RecalcDifficulty(ILContext il)
        {
            ILCursor c = new ILCursor(il);
            MoveType moveType = MoveType.After;

            int loc1 = -1;

            if (c.TryGotoNext(moveType,
                            x => x.MatchLdsfld(typeof(DLC4Content.Items), nameof(DLC4Content.Items.IncreasedDifficulty))
                            ))
            {

                if (c.TryGotoNext(moveType,
                                x => x.MatchStloc(out loc1)
                                ))
                {
                    c.Emit(OpCodes.Ldc_I4_0);
                    c.Emit(OpCodes.Stloc, loc1);

                }
                else
                {
                    Log.Error(il.Method.Name + " Hook 2 failed!");
                }
            }
            else
            {
                Log.Error(il.Method.Name + " Hook 1 failed!");
            }
        }

        /// <summary>
        /// Reacts after orig has applied the hit. Both branches need positive damage and a body
        /// with an inventory.
        /// </summary>
        private void OnTakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo info)
        {
            orig.Invoke(self, info);
            if (Configs.painEnable.Value)
            {
                // Skips hits whose whole damage type is the raw bit value 67108864 or DoT, so bleed
                // ticks never bleed again. Hits with no attacker are ignored.
                if (info.damage > 0f && self.body && self.body.inventory && (int)info.damageType != 67108864 && (int)info.damageType != (int)DamageType.DoT && info.attacker != null)
                {
                    CharacterBody attacker = info.attacker.GetComponent<CharacterBody>();
                    int itemCount = self.body.inventory.GetItemCountEffective(DLC4Content.Items.HexCurse);
                    // Each qualifying hit rolls 10% on its own. Hits from attackers without a
                    // CharacterBody never bleed.
                    if (attacker != null && itemCount > 0 && Util.CheckRoll(10f, 0f, null))
                    {
                        // The damage coefficient is hit damage relative to the attacker's damage
                        // stat, times 0.5 at one stack plus 0.25 per extra. A 2× hit with one
                        // stack gives 1.
                        float damageCoef = info.damage / attacker.damage;
                        damageCoef *= 0.25f + 0.25f * itemCount;
                        // The bleed lasts 3 s.
                        DotController.InflictDot(self.gameObject, info.attacker, self.body.mainHurtBox, default(ProcChainMask), DotController.DotIndex.Bleed, 3f, damageCoef);
                    }
                }
            }

            if (Configs.famineEnable.Value)
            {
                if (info.damage > 0f && self.body && self.body.inventory)
                {
                    // Self-inflicted hits are skipped. Hits with no attacker, or with an attacker
                    // that has no body, still count.
                    if (!(info.attacker && info.attacker.GetComponent<CharacterBody>() != null && info.attacker.GetComponent<CharacterBody>() == self.body))
                    {
                        int itemCount = self.body.inventory.GetItemCountEffective(DLC4Content.Items.LowerHealing);
                        if (itemCount > 0)
                        {
                            // Healing is blocked for 2.5 + 0.5(n − 1) s, so 3 stacks block it for
                            // 3.5 s.
                            float healingBlockDuration = GetStackedStats(2.5f, 0.5f, itemCount);
                            self.body.AddTimedBuff(RoR2Content.Buffs.HealingDisabled, healingBlockDuration);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Detour body for both GetItemDef methods: orig is never called and null is always
        /// returned.
        /// </summary>
        private RoR2.ItemDef RemoveItemBehaviour(Func<ItemDef> orig)
        {
            return null;
        }

        /// <summary>
        /// orig is never called, and the coefficient is 1 for every count.
        /// </summary>
        float RemoveOldFamineBehaviour(Func<int, float> orig, int count)
        {
            return 1f;

        }


        /// <summary>
        /// Collects methods whose names contain methodName from two places: nested types with
        /// "&lt;&gt;" in their names, and t's own methods whose names contain "&lt;". These are the
        /// angle-bracket names C# gives lambda bodies and their closure classes. Results are
        /// ordered by name so their order is stable, and no match yields an empty list.
        /// </summary>
        public static List<MethodInfo> GetAnonymousMethods(Type t, string methodName)
        {
            List<MethodInfo> methods = new List<MethodInfo>();

            foreach (Type type in t.GetNestedTypes(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (type.Name.Contains("<>"))
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (method.Name.Contains(methodName))
                        {
                            methods.Add(method);
                        }
                    }
                }
            }

            foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (method.Name.Contains("<"))
                {
                    if (method.Name.Contains(methodName))
                    {
                        methods.Add(method);
                    }
                }

            }
            return methods.OrderBy(m => m.Name).ToList();
        }

       
        /// <summary>
        /// Builds the stacking hint. Positive numbers get a leading +, negatives already carry
        /// their − sign, and 0 returns an empty string. (0.5, "s") gives "
        /// &lt;style=cStack&gt;(+0.5s per stack)&lt;/style&gt;".
        /// </summary>
        public static string GetStackDesc(float num, string type)
        {
            if (num > 0)
            {
                return string.Format(" <style=cStack>(+{0}{1} per stack)</style>", num, type);
            }
            else if (num < 0)
            {
                return string.Format(" <style=cStack>({0}{1} per stack)</style>", num, type);
            }
            return "";
        }
        /// <summary>
        /// Returns the base value at one stack plus stackStat per extra stack: (2.5, 0.5, 3) gives
        /// 3.5. With 0 items it returns baseStat − stackStat.
        /// </summary>
        public static float GetStackedStats(float baseStat, float stackStat, int itemCount)
        {
            return baseStat - stackStat + stackStat * itemCount;
        }
        /// <summary>
        /// Integer form of GetStackedStats: (6, 3, 2) gives 9.
        /// </summary>
        public static int GetStackedStatsInt(int baseStat, int stackStat, int itemCount)
        {
            return baseStat - stackStat + stackStat * itemCount;
        }
        /// <summary>
        /// Returns a divisor that is 1 at one stack and grows by 1/(1 − f) − 1 per extra stack, so
        /// dividing by it at two stacks cuts a value by exactly f. For f = 0.25 the step is 1/3:
        /// the divisor is 1, 1.333 and 1.667 for 1, 2 and 3 stacks, turning 45 s into 33.75 s and
        /// 27 s. Later stacks give smaller reductions.
        /// </summary>
        public static float ConvertReductionIntoStackingDivision(float baseFraction, int itemCount)
        {
            float missingFraction = 1 - baseFraction;
            float proposedReduction = ((1f + missingFraction) / missingFraction) - 2f;
            proposedReduction *= itemCount - 1;
            proposedReduction++;
            return proposedReduction;
        }
        /// <summary>
        /// Logs every Component that GetComponentsInChildren finds on the object and its active
        /// children.
        /// </summary>
        public static void DumpComponents(GameObject gameObject)
        {
            foreach (Component component in gameObject.GetComponentsInChildren(typeof(Component)))
            {
                Log.Message(component);
            }
        }

        /// <summary>
        /// Wraps one controller reference as the dictionary's value type. default(...) leaves it
        /// null until assigned.
        /// </summary>
        private struct FogBuffControllerInstance
        {
            public FogBuffController fogBuffControllerInstance;
        }
    }
}
