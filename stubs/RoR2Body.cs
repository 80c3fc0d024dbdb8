// Stand-in for the game's characters (RoR2): masters with their inventories, bodies with stats, buffs and bound item
// behaviours, health, damage over time, kills, skills and entity states. Plain game state and rules, just enough that
// the plug-in's code runs and its effect shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using R2API;
using RoR2.Items;
using UnityEngine;

namespace RoR2
{
    public class CharacterMaster : MonoBehaviour
    {
        public static readonly List<CharacterMaster> instancesList = new List<CharacterMaster>();
        public Inventory inventory;
        public TeamIndex teamIndex;
        public bool playerControlled;
        private CharacterBody body;
        private readonly List<(CharacterMaster master, DeployableSlot slot)> deployables = new List<(CharacterMaster master, DeployableSlot slot)>();

        private void OnEnable()
        {
            instancesList.Add(this);
        }

        private void OnDisable()
        {
            instancesList.Remove(this);
        }

        /// <summary>A master with an inventory, and its body copied from the prefab at the position.</summary>
        public static CharacterMaster Spawn(GameObject bodyPrefab, TeamIndex teamIndex, Vector3 position, bool playerControlled = false)
        {
            CharacterMaster master = new GameObject(bodyPrefab.name.Replace("Body", "Master")).AddComponent<CharacterMaster>();
            master.teamIndex = teamIndex;
            master.playerControlled = playerControlled;
            master.inventory = master.gameObject.AddComponent<Inventory>();
            master.body = UnityEngine.Object.Instantiate(bodyPrefab, position, Quaternion.identity).GetComponent<CharacterBody>();
            master.body.master = master;
            master.body.inventory = master.inventory;
            master.body.teamComponent.teamIndex = teamIndex;
            master.body.isPlayerControlled = playerControlled;
            master.body.RecalculateStats();
            master.body.healthComponent.health = master.body.healthComponent.fullHealth;
            return master;
        }

        public CharacterBody GetBody()
        {
            return body;
        }

        public void AddDeployable(CharacterMaster deployable, DeployableSlot slot)
        {
            deployables.Add((deployable, slot));
        }

        public int GetDeployableCount(DeployableSlot slot)
        {
            return deployables.Count(deployable => deployable.slot == slot && deployable.master && deployable.master.GetBody());
        }

        /// <summary>One haunt candidate per stack of its item, and one of any other slot.</summary>
        public int GetDeployableSameSlotLimit(DeployableSlot slot)
        {
            return slot == DeployableSlot.HauntingBehaviourHauntCandidate ? inventory.GetItemCountEffective(DLC4Content.Items.HexHaunting) : 1;
        }
    }

    public class Inventory : MonoBehaviour
    {
        public class ItemStacks
        {
            internal readonly Dictionary<ItemIndex, int> counts = new Dictionary<ItemIndex, int>();

            public void GetNonZeroIndices(List<ItemIndex> dest)
            {
                dest.AddRange(counts.Where(pair => pair.Value > 0).Select(pair => pair.Key).OrderBy(index => index));
            }
        }

        public struct ItemTransformation
        {
            public ItemIndex originalItemIndex;
            public ItemIndex newItemIndex;
            public int maxToTransform;
            public bool allowWhenDisabled;
            public ItemTransformationTypeIndex transformationType;

            public struct TryTransformResult
            {
                public int totalTransformed;
            }

            /// <summary>Turns up to maxToTransform of the original item into the new one.</summary>
            public bool TryTransform(Inventory inventory, out TryTransformResult result)
            {
                result.totalTransformed = Math.Min(maxToTransform, inventory.GetItemCountEffective(ItemCatalog.GetItemDef(originalItemIndex)));
                if (result.totalTransformed <= 0)
                {
                    return false;
                }
                inventory.GiveItemPermanent(ItemCatalog.GetItemDef(originalItemIndex), -result.totalTransformed);
                inventory.GiveItemPermanent(ItemCatalog.GetItemDef(newItemIndex), result.totalTransformed);
                return true;
            }
        }

        public readonly ItemStacks permanentItemStacks = new ItemStacks();
        public EquipmentIndex currentEquipmentIndex = EquipmentIndex.None;

        public int GetItemCountEffective(ItemDef itemDef)
        {
            return itemDef && permanentItemStacks.counts.TryGetValue(itemDef.itemIndex, out int count) ? count : 0;
        }

        /// <summary>A negative count takes stacks away.</summary>
        public void GiveItemPermanent(ItemDef itemDef, int count)
        {
            permanentItemStacks.counts[itemDef.itemIndex] = Math.Max(0, GetItemCountEffective(itemDef) + count);
            OnChanged();
        }

        public void SetEquipmentIndex(EquipmentIndex equipmentIndex, bool isRemovingEquipment)
        {
            currentEquipmentIndex = equipmentIndex;
            OnChanged();
        }

        private void OnChanged()
        {
            OutOfTPRadiusManager.UpdateOrInstantiateFogDamager(this);
            CharacterBody body = GetComponent<CharacterMaster>()?.GetBody();
            if (body)
            {
                body.OnInventoryChanged();
            }
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        public static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        private static readonly MethodInfo[] itemDefGetters = new[] { typeof(MimicryBehaviour), typeof(HexHauntingBehaviour), typeof(RandomDebuffOnInteractBehaviour), typeof(RoamingItemDisableBehavior) }
            .Select(type => type.GetMethod("GetItemDef")).ToArray();

        public CharacterMaster master;
        public Inventory inventory;
        public TeamComponent teamComponent;
        public HealthComponent healthComponent;
        public HurtBox mainHurtBox;
        public bool isPlayerControlled;
        public bool isBoss;
        public float level = 1f;
        public float baseMaxHealth;
        public float levelMaxHealth;
        public float baseDamage;
        public float levelDamage;
        public float maxHealth;
        public float damage;
        public float visionDistance = float.PositiveInfinity;
        public List<TimedBuff> timedBuffs = new List<TimedBuff>();
        private readonly Dictionary<BuffIndex, int> buffs = new Dictionary<BuffIndex, int>();

        public class TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
            public float totalDuration;
        }

        /// <summary>Base of the behaviours that items bind to a body, with the item's stack count.</summary>
        public class ItemBehavior : MonoBehaviour
        {
            public CharacterBody body;
            public int stack;
        }

        public bool isElite => inventory && EquipmentCatalog.GetEquipmentDef(inventory.currentEquipmentIndex)?.eliteDef != null;
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition => transform.position;

        /// <summary>A body prefab with its health, team and hurt box, and these base stats.</summary>
        public static GameObject CreatePrefab(string name, float baseMaxHealth, float baseDamage, float levelMaxHealth = 0f, float levelDamage = 0f)
        {
            var prefab = new GameObject(name) { isPrefab = true };
            prefab.AddComponent<TeamComponent>();
            HealthComponent healthComponent = prefab.AddComponent<HealthComponent>();
            HurtBox hurtBox = prefab.AddComponent<HurtBox>();
            CharacterBody body = prefab.AddComponent<CharacterBody>();
            hurtBox.healthComponent = healthComponent;
            healthComponent.body = body;
            body.healthComponent = healthComponent;
            body.teamComponent = prefab.GetComponent<TeamComponent>();
            body.mainHurtBox = hurtBox;
            body.baseMaxHealth = baseMaxHealth;
            body.baseDamage = baseDamage;
            body.levelMaxHealth = levelMaxHealth;
            body.levelDamage = levelDamage;
            return prefab;
        }

        private void OnEnable()
        {
            instancesList.Add(this);
        }

        private void OnDisable()
        {
            instancesList.Remove(this);
        }

        public void Start()
        {
            RecalculateStats();
        }

        /// <summary>Binds every item behaviour whose item the inventory holds, then recalculates.</summary>
        public void OnInventoryChanged()
        {
            foreach (MethodInfo getItemDef in itemDefGetters)
            {
                ItemDef itemDef = (ItemDef)getItemDef.Invoke(null, null);
                AddItemBehavior(getItemDef.DeclaringType, itemDef ? inventory.GetItemCountEffective(itemDef) : 0);
            }
            RecalculateStats();
        }

        public T AddItemBehavior<T>(int stack) where T : ItemBehavior
        {
            return (T)AddItemBehavior(typeof(T), stack);
        }

        private ItemBehavior AddItemBehavior(Type type, int stack)
        {
            var behavior = (ItemBehavior)gameObject.GetComponentsInChildren(type).FirstOrDefault();
            if (stack <= 0)
            {
                Destroy(behavior);
                return null;
            }
            if (!behavior)
            {
                behavior = (ItemBehavior)gameObject.AddComponent(type);
                behavior.body = this;
            }
            behavior.stack = stack;
            return behavior;
        }

        public void RecalculateStats()
        {
            int hexCurseCount = 0;
            int blindnessCount = 0;
            int boostHpCount = 0;
            if (inventory)
            {
                hexCurseCount = inventory.GetItemCountEffective(DLC4Content.Items.HexCurse);
                blindnessCount = inventory.GetItemCountEffective(DLC4Content.Items.Blindness);
                boostHpCount = inventory.GetItemCountEffective(RoR2Content.Items.BoostHp);
            }
            RecalculateStatsAPI.StatHookEventArgs args = RecalculateStatsAPI.GetStatMods(this);
            float curse = args.baseCurseAdd + 0.1f * (float)hexCurseCount;
            // This stub derives only maximum health, damage and vision. The game's recalculation
            // also sets regeneration, armor, movement and attack speed, crit chance, shield and
            // more.
            maxHealth = (baseMaxHealth + levelMaxHealth * (level - 1f)) * (1f + 0.1f * (float)boostHpCount) * args.healthTotalMult / (1f + curse);
            damage = (baseDamage + levelDamage * (level - 1f)) * args.damageTotalMult;
            visionDistance = blindnessCount > 0 ? 100f : float.PositiveInfinity;
            if (healthComponent)
            {
                healthComponent.health = Math.Min(healthComponent.health, healthComponent.fullHealth);
            }
        }

        public bool HasBuff(BuffDef buffDef)
        {
            return GetBuffCount(buffDef) > 0;
        }

        public int GetBuffCount(BuffDef buffDef)
        {
            return buffs.TryGetValue(buffDef.buffIndex, out int count) ? count : 0;
        }

        public void AddBuff(BuffDef buffDef)
        {
            buffs[buffDef.buffIndex] = buffDef.canStack ? GetBuffCount(buffDef) + 1 : 1;
            RecalculateStats();
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            if (HasBuff(buffDef))
            {
                buffs[buffDef.buffIndex]--;
                RecalculateStats();
            }
        }

        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            AddTimedBuffInternal(buffDef, duration, duration);
        }

        /// <summary>A stackable buff gets a new stack with its own timer; another one has its timer refreshed.</summary>
        public void AddTimedBuffInternal(BuffDef buffDef, float duration, float totalDuration)
        {
            TimedBuff existing = timedBuffs.FirstOrDefault(timedBuff => timedBuff.buffIndex == buffDef.buffIndex);
            if (buffDef.canStack || existing == null)
            {
                timedBuffs.Add(new TimedBuff { buffIndex = buffDef.buffIndex, timer = duration, totalDuration = totalDuration });
                AddBuff(buffDef);
            }
            else
            {
                existing.timer = Math.Max(existing.timer, duration);
            }
        }

        /// <summary>Timed buffs tick down; each expired entry takes one stack away.</summary>
        private void FixedUpdate()
        {
            foreach (TimedBuff timedBuff in timedBuffs.ToArray())
            {
                timedBuff.timer -= Time.fixedDeltaTime;
                if (timedBuff.timer <= 0f)
                {
                    timedBuffs.Remove(timedBuff);
                    RemoveBuff(BuffCatalog.buffDefs[(int)timedBuff.buffIndex]);
                }
            }
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public CharacterBody body;
        public float health;
        public float barrier;

        public float fullHealth => body.maxHealth;
        public bool alive => health > 0f;

        /// <summary>Barrier takes the hit first; a kill goes to the GlobalEventManager, then the body is gone.</summary>
        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive)
            {
                return;
            }
            // There is no armor, shield, block or crit step in this stub. The damage comes out of
            // barrier first and then straight out of health, unlike the game's damage pipeline.
            float absorbed = Math.Min(barrier, damageInfo.damage);
            barrier -= absorbed;
            health -= damageInfo.damage - absorbed;
            if (!alive)
            {
                GlobalEventManager.instance.OnCharacterDeath(this, damageInfo);
                Destroy(gameObject);
            }
        }

        /// <summary>Nothing while HealingDisabled lasts; otherwise scaled by the LowerHealing coefficient.</summary>
        public float Heal(float amount)
        {
            if (!alive || body.HasBuff(RoR2Content.Buffs.HealingDisabled))
            {
                return 0f;
            }
            int lowerHealingCount = body.inventory ? body.inventory.GetItemCountEffective(DLC4Content.Items.LowerHealing) : 0;
            float healed = Math.Min(amount * LowerHealingUtils.GetLowerHealingCoefficient(lowerHealingCount), fullHealth - health);
            health += healed;
            return healed;
        }

        public void AddBarrier(float value)
        {
            barrier += value;
        }
    }

    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        DoT = 2048,
        Shock5s = 16777216
    }

    public enum DamageTypeExtended
    {
        Generic
    }

    public enum DamageSource
    {
        Equipment
    }

    public enum DamageColorIndex
    {
        Item
    }

    public enum AttackerFiltering
    {
        AlwaysHitSelf
    }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;

        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageTypeExtended = damageTypeExtended;
            this.damageSource = damageSource;
        }
    }

    public struct ProcChainMask
    {
    }

    public class DamageInfo
    {
        public float damage;
        public GameObject attacker;
        public DamageType damageType;
    }

    public class BlastAttack
    {
        public enum FalloffModel
        {
            None
        }

        public GameObject attacker;
        public float baseDamage;
        public float baseForce;
        public float procCoefficient;
        public float radius;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public FalloffModel falloffModel;
        public AttackerFiltering attackerFiltering;
        public TeamIndex teamIndex;
    }

    public class LightningStrikeInstance : MonoBehaviour
    {
        public Vector3 strikePosition;
        public BlastAttack blastAttack;

        public void Initialize(Vector3 strikePosition, BlastAttack blastAttack, float delay, bool playSound)
        {
            this.strikePosition = strikePosition;
            this.blastAttack = blastAttack;
        }
    }

    /// <summary>Damage over time on one victim: each bleed stack deals 20% of the attacker's damage times its
    /// coefficient every 0.25 s until it runs out, 240% over 3 s.</summary>
    public class DotController : MonoBehaviour
    {
        public enum DotIndex
        {
            Bleed
        }

        public class DotStack
        {
            public DotIndex dotIndex;
            public GameObject attackerObject;
            public float duration;
            public float timer;
            public float damageCoefficient;
        }

        public readonly List<DotStack> dotStackList = new List<DotStack>();
        private float tickTimer;

        public static void InflictDot(GameObject victimObject, GameObject attackerObject, HurtBox hitHurtBox, ProcChainMask procChainMask, DotIndex dotIndex, float duration, float damageMultiplier)
        {
            DotController controller = victimObject.GetComponent<DotController>() ?? victimObject.AddComponent<DotController>();
            controller.dotStackList.Add(new DotStack { dotIndex = dotIndex, attackerObject = attackerObject, duration = duration, timer = duration, damageCoefficient = damageMultiplier });
        }

        private void FixedUpdate()
        {
            tickTimer += Time.fixedDeltaTime;
            if (tickTimer < 0.25f)
            {
                return;
            }
            tickTimer -= 0.25f;
            foreach (DotStack dotStack in dotStackList.ToArray())
            {
                CharacterBody attackerBody = dotStack.attackerObject ? dotStack.attackerObject.GetComponent<CharacterBody>() : null;
                float damage = attackerBody ? attackerBody.damage * dotStack.damageCoefficient * 0.2f : 0f;
                dotStack.timer -= 0.25f;
                if (dotStack.timer <= 0f)
                {
                    dotStackList.Remove(dotStack);
                }
                GetComponent<HealthComponent>().TakeDamage(new DamageInfo { damage = damage, attacker = dotStack.attackerObject, damageType = DamageType.DoT });
            }
        }
    }

    public class GlobalEventManager : MonoBehaviour
    {
        public static GlobalEventManager instance;

        private void Awake()
        {
            instance = this;
        }

        public void OnCharacterDeath(HealthComponent victim, DamageInfo damageInfo)
        {
            // In this stub only the BarrierEnemies effect runs on a kill. The game's death handler
            // also triggers every other on-kill item and global death event.
            CharacterBody attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            int itemCount = attackerBody && attackerBody.inventory ? attackerBody.inventory.GetItemCountEffective(DLC4Content.Items.BarrierEnemies) : 0;
            if (itemCount > 0)
            {
                ProcBarrierEnemiesOnKill(itemCount, victim.body);
            }
        }

        /// <summary>Gives the victim's team mates within 30 m (+15 m per extra stack) a barrier of 50 per stack.</summary>
        public void ProcBarrierEnemiesOnKill(int itemCount, CharacterBody victimBody)
        {
            float barrier = 50f * (float)itemCount;
            float radius = 30f + 15f * (float)(itemCount - 1);
            foreach (CharacterBody body in CharacterBody.instancesList)
            {
                if (body != victimBody && body.teamComponent.teamIndex == victimBody.teamComponent.teamIndex && Vector3.Distance(body.transform.position, victimBody.transform.position) <= radius)
                {
                    body.healthComponent.AddBarrier(barrier);
                }
            }
        }
    }

    public class GenericSkill : MonoBehaviour
    {
        public Skills.SkillDef skillDef;
        public CharacterBody characterBody;
        public EntityStateMachine stateMachine;
        public int stock;
        public int maxStock = 1;
        public float rechargeStopwatch;

        /// <summary>
        /// This stub uses only the base interval. The game scales the recharge by the body's
        /// cooldown reductions and also applies flat reductions and a lower limit.
        /// </summary>
        public float finalRechargeInterval => skillDef.baseRechargeInterval;

        private void Awake()
        {
            characterBody = GetComponent<CharacterBody>();
            stateMachine = GetComponent<EntityStateMachine>();
        }

        /// <summary>With enough stock the skill executes.</summary>
        public bool ExecuteIfReady()
        {
            if (stock < skillDef.stockToConsume)
            {
                return false;
            }
            skillDef.OnExecute(this);
            return true;
        }

        /// <summary>Regains one stock each time the stopwatch reaches the recharge interval.</summary>
        private void FixedUpdate()
        {
            if (stock >= maxStock)
            {
                return;
            }
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch >= finalRechargeInterval)
            {
                rechargeStopwatch -= finalRechargeInterval;
                stock++;
            }
        }
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public EntityStates.EntityState state;

        public void SetState(EntityStates.EntityState newState)
        {
            state?.OnExit();
            state = newState;
            newState.outer = this;
            newState.OnEnter();
        }
    }

    public class ItemStealController : MonoBehaviour
    {
        public int amountToSteal = 1;
        public int maxAmountToSteal = 3;
        public int totalStolenItems;

        /// <summary>Takes up to amountToSteal items from the victim, never more than maxAmountToSteal in all.</summary>
        public void StealFrom(Inventory victim)
        {
            var items = new List<ItemIndex>();
            victim.permanentItemStacks.GetNonZeroIndices(items);
            int toSteal = Math.Min(amountToSteal, maxAmountToSteal - totalStolenItems);
            for (int i = 0; i < items.Count && toSteal > 0; i++)
            {
                int taken = Math.Min(toSteal, victim.GetItemCountEffective(ItemCatalog.GetItemDef(items[i])));
                victim.GiveItemPermanent(ItemCatalog.GetItemDef(items[i]), -taken);
                totalStolenItems += taken;
                toSteal -= taken;
            }
            GetComponent<CharacterBody>().RecalculateStats();
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public int stockToConsume = 1;
        public float baseRechargeInterval;
        public bool resetCooldownTimerOnUse;
        public Type activationState;

        /// <summary>Spends the stock, restarts the recharge where the skill says so, and enters its state.</summary>
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stock -= stockToConsume;
            if (resetCooldownTimerOnUse)
            {
                skillSlot.rechargeStopwatch = 0f;
            }
            skillSlot.stateMachine.SetState((EntityStates.EntityState)Activator.CreateInstance(activationState));
        }
    }
}

namespace EntityStates
{
    using RoR2;

    public class EntityState
    {
        public EntityStateMachine outer;

        public T GetComponent<T>()
        {
            return outer.GetComponent<T>();
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }
    }
}

namespace EntityStates.Mimic.Devour
{
    using RoR2;

    /// <summary>The mimic holds a devoured body and steals from it as it enters.</summary>
    public class DevouredBody : EntityState
    {
        public CharacterBody victim;

        public override void OnEnter()
        {
            GetComponent<ItemStealController>()?.StealFrom(victim.inventory);
        }
    }
}

namespace EntityStates.VoidCamp
{
    /// <summary>Only imported by the plug-in; nothing in it is used.</summary>
    internal static class VoidCampNamespace
    {
    }
}
