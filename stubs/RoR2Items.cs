// Stand-in for the game's item code (RoR2.Items) that the plug-in hooks: the behaviours that items bind to bodies,
// with their own timers, the healing rule, the out-of-radius fog manager, and the fog and interactable components.
// Plain game rules, just enough that the plug-in's code runs and its effect shows.
using System.Collections.Generic;
using System.Linq;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>Gives the bodies of its team that stand outside all its safe zones each of its buffs every tick.</summary>
    public class FogBuffController : MonoBehaviour
    {
        public struct BuffInfo
        {
            public BuffDef buffDef;
            public float duration;
            public bool removeWhenSafe;
        }

        public BuffInfo[] buffs = new BuffInfo[0];
        public float tickPeriodSeconds = 1f;
        public float damageTimer;
        public float gracePeriod;
        private readonly List<IZone> safeZones = new List<IZone>();

        public void AddSafeZone(IZone zone)
        {
            safeZones.Add(zone);
        }

        private void FixedUpdate()
        {
            if (gracePeriod > 0f)
            {
                gracePeriod -= Time.fixedDeltaTime;
                return;
            }
            damageTimer += Time.fixedDeltaTime;
            if (damageTimer < tickPeriodSeconds)
            {
                return;
            }
            damageTimer -= tickPeriodSeconds;
            TeamIndex teamIndex = GetComponent<TeamFilter>().teamIndex;
            foreach (CharacterBody body in CharacterBody.instancesList.Where(body => body.teamComponent.teamIndex == teamIndex).ToArray())
            {
                bool safe = safeZones.Any(zone => zone.IsInBounds(body.transform.position));
                foreach (BuffInfo buffInfo in buffs)
                {
                    if (!safe)
                    {
                        body.AddTimedBuff(buffInfo.buffDef, buffInfo.duration);
                    }
                    else if (buffInfo.removeWhenSafe)
                    {
                        body.RemoveBuff(buffInfo.buffDef);
                    }
                }
            }
        }
    }

    /// <summary>The game's own fog damager, which the out-of-radius manager spawns per team.</summary>
    public class FogDamageController : MonoBehaviour
    {
        public IZone safeZone;
        public int itemCount;
    }

    /// <summary>Something in the stage that a haunting can pick.</summary>
    public class Interactable : MonoBehaviour
    {
    }
}

namespace RoR2.Items
{
    public static class LowerHealingUtils
    {
        /// <summary>Healing is divided by 1 + the stack count.</summary>
        public static float GetLowerHealingCoefficient(int itemCount)
        {
            return 1f / (1f + itemCount);
        }
    }

    public class RandomDebuffOnInteractBehaviour : CharacterBody.ItemBehavior
    {
        public static NetworkSoundEventDef nseRandomDebuff;

        public static ItemDef GetItemDef()
        {
            return DLC4Content.Items.RandomDebuffOnInteract;
        }
    }

    public class RoamingItemDisableBehavior : CharacterBody.ItemBehavior
    {
        public static ItemDef GetItemDef()
        {
            return DLC4Content.Items.RoamingItemDisable;
        }
    }

    /// <summary>Tries to spawn a mimic for its holder every cooldown.</summary>
    public class MimicryBehaviour : CharacterBody.ItemBehavior
    {
        public static GameObject mimicBodyPrefab;
        private float stopwatch;

        public static ItemDef GetItemDef()
        {
            return DLC4Content.Items.Mimicry;
        }

        public float GetCooldownValue()
        {
            return 60f / stack;
        }

        private void FixedUpdate()
        {
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch >= GetCooldownValue())
            {
                stopwatch = 0f;
                TrySpawnMimic();
            }
        }

        /// <summary>Below the holder's mimic limit, a mimic master is spawned beside it and given its item.</summary>
        public void TrySpawnMimic()
        {
            CharacterMaster owner = body.master;
            if (owner.GetDeployableCount(DeployableSlot.MimicryMimic) >= owner.GetDeployableSameSlotLimit(DeployableSlot.MimicryMimic))
            {
                return;
            }
            CharacterMaster master = CharacterMaster.Spawn(mimicBodyPrefab, TeamIndex.Monster, body.transform.position + new Vector3(5f, 0f, 0f));
            owner.AddDeployable(master, DeployableSlot.MimicryMimic);
            master.inventory.GiveItemPermanent(RoR2Content.Items.BoostHp, 1);
        }
    }

    /// <summary>Haunts a nearby interactable every cooldown with a Poltergeist, remembering what it haunted.</summary>
    public class HexHauntingBehaviour : CharacterBody.ItemBehavior
    {
        public struct HauntCandidate
        {
            public GameObject gameObject;
        }

        public Run.FixedTimeStamp hauntMemoryClearTimeStamp;
        private readonly List<GameObject> hauntedObjects = new List<GameObject>();
        private float stopwatch;

        public static ItemDef GetItemDef()
        {
            return DLC4Content.Items.HexHaunting;
        }

        public float GetCooldownValue()
        {
            return 60f;
        }

        private void FixedUpdate()
        {
            if (hauntMemoryClearTimeStamp.hasPassed)
            {
                hauntedObjects.Clear();
            }
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch >= GetCooldownValue())
            {
                stopwatch = 0f;
                TryHauntNearbyInteractable();
                ScheduleNextClearHauntMemory();
            }
        }

        /// <summary>Below the holder's candidate limit, picks an interactable within 60 m that it has not haunted
        /// and spawns a Poltergeist there.</summary>
        public void TryHauntNearbyInteractable()
        {
            CharacterMaster owner = body.master;
            if (owner.GetDeployableCount(DeployableSlot.HauntingBehaviourHauntCandidate) >= owner.GetDeployableSameSlotLimit(DeployableSlot.HauntingBehaviourHauntCandidate))
            {
                return;
            }
            WeightedSelection<HauntCandidate> selection = new WeightedSelection<HauntCandidate>();
            foreach (Interactable interactable in Object.FindObjectsOfType<Interactable>())
            {
                if (!hauntedObjects.Contains(interactable.gameObject) && Vector3.Distance(interactable.transform.position, body.transform.position) <= 60f)
                {
                    selection.AddChoice(new HauntCandidate { gameObject = interactable.gameObject }, 1f);
                }
            }
            if (selection.Count == 0)
            {
                return;
            }
            HauntCandidate candidate = selection.Evaluate(Run.instance.spawnRng.nextNormalizedFloat);
            hauntedObjects.Add(candidate.gameObject);
            GameObject poltergeistPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_DLC4_HexHaunting.PoltergeistBody_prefab).WaitForCompletion();
            owner.AddDeployable(CharacterMaster.Spawn(poltergeistPrefab, TeamIndex.Monster, candidate.gameObject.transform.position), DeployableSlot.HauntingBehaviourHauntCandidate);
        }

        public void ScheduleNextClearHauntMemory()
        {
            hauntMemoryClearTimeStamp = Run.FixedTimeStamp.now + 60f;
        }
    }

    /// <summary>While the teleporter charges, each team holding OutOfTPRadius gets one fog damager.</summary>
    public static class OutOfTPRadiusManager
    {
        public static GameObject _fogDamageControllerPrefab;
        private static readonly Dictionary<TeamIndex, FogDamageController> _teamIndexToFogDamageController = new Dictionary<TeamIndex, FogDamageController>();

        public static int GetOutOfTPRadiusCountFromTeam(TeamIndex teamIndex)
        {
            return Util.GetTotalItemCountFromTeam(new Util.GetTotalItemCountFromTeamArgs(DLC4Content.Items.OutOfTPRadius.itemIndex) { requiredTeam = teamIndex });
        }

        public static void UpdateOrInstantiateFogDamager(Inventory inventory)
        {
            if (!NetworkServer.active || !TeleporterInteraction.instance || !TeleporterInteraction.instance.isCharging || !inventory.TryGetComponent(out CharacterMaster master))
            {
                return;
            }
            int itemCount = GetOutOfTPRadiusCountFromTeam(master.teamIndex);
            if (itemCount <= 0)
            {
                DestroyFogDamagerForTeam(master.teamIndex);
            }
            else if (!_teamIndexToFogDamageController.ContainsKey(master.teamIndex))
            {
                InstantiateDamagerForTeam(TeleporterInteraction.instance.holdoutZoneController, master.teamIndex, itemCount);
            }
        }

        public static void InstantiateDamagerForTeam(IZone safeZone, TeamIndex teamIndex, int itemCount)
        {
            GameObject damager = Object.Instantiate(_fogDamageControllerPrefab);
            damager.GetComponent<TeamFilter>().teamIndex = teamIndex;
            FogDamageController controller = damager.GetComponent<FogDamageController>();
            controller.safeZone = safeZone;
            controller.itemCount = itemCount;
            _teamIndexToFogDamageController[teamIndex] = controller;
            NetworkServer.Spawn(damager);
        }

        public static void DestroyFogDamagerForTeam(TeamIndex teamIndex)
        {
            if (_teamIndexToFogDamageController.Remove(teamIndex, out FogDamageController controller))
            {
                NetworkServer.Destroy(controller.gameObject);
            }
        }

        public static void DestroyFogDamagersForTeams()
        {
            foreach (TeamIndex teamIndex in _teamIndexToFogDamageController.Keys.ToArray())
            {
                DestroyFogDamagerForTeam(teamIndex);
            }
        }
    }
}
