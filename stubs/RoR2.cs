// Stand-in for the game (RoR2): its content and catalogs, the boot that creates them, the language lookup, the run,
// stages and the teleporter, teams, rolls and team item counts, effects and searches. Plain game state, just
// enough that the plug-in's code runs and its effect shows; bodies and items are in the other RoR2*.cs files.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.ContentManagement;
using RoR2.Items;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2
{
    public enum ItemIndex
    {
        None = -1
    }

    public enum BuffIndex
    {
        None = -1
    }

    public enum EquipmentIndex
    {
        None = -1
    }

    public enum EffectIndex
    {
        Invalid = -1
    }

    public enum NetworkSoundEventIndex
    {
        Invalid = -1
    }

    public enum ItemTier
    {
        Tier1,
        Tier2,
        Tier3,
        NoTier
    }

    public enum ItemTag
    {
        Scrap,
        WorldUnique
    }

    public enum TeamIndex
    {
        None = -1,
        Neutral,
        Player,
        Monster,
        Count
    }

    public enum SceneType
    {
        Stage,
        Intermission,
        TitleMenu
    }

    public enum DeployableSlot
    {
        MimicryMimic,
        HauntingBehaviourHauntCandidate,
        Turret
    }

    public enum ItemTransformationTypeIndex
    {
        CategoryTransformation
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public ItemTier tier;
        public ItemTag[] tags = new ItemTag[0];
        public string pickupToken;
        public string descriptionToken;

        public bool ContainsTag(ItemTag tag)
        {
            return tags.Contains(tag);
        }
    }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Color buffColor;
        public bool canStack;
        public bool isDebuff;
        public bool isCooldown;
        public bool isHidden;
        public EliteDef eliteDef;
        public Sprite iconSprite;
    }

    public class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public EliteDef eliteDef;
    }

    public class EliteDef : ScriptableObject
    {
        public EquipmentDef eliteEquipmentDef;
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public NetworkSoundEventIndex index = NetworkSoundEventIndex.Invalid;
    }

    public class SceneDef : ScriptableObject
    {
        public SceneType sceneType;
        public bool preventStageAdvanceCounter;
        public bool validForRandomSelection = true;
    }

    public static class ItemCatalog
    {
        public static readonly List<ItemDef> itemDefs = new List<ItemDef>();

        public static ItemDef GetItemDef(ItemIndex itemIndex)
        {
            return itemIndex >= 0 && (int)itemIndex < itemDefs.Count ? itemDefs[(int)itemIndex] : null;
        }
    }

    public static class EquipmentCatalog
    {
        public static readonly List<EquipmentDef> equipmentDefs = new List<EquipmentDef>();

        public static EquipmentDef GetEquipmentDef(EquipmentIndex equipmentIndex)
        {
            return equipmentIndex >= 0 && (int)equipmentIndex < equipmentDefs.Count ? equipmentDefs[(int)equipmentIndex] : null;
        }
    }

    /// <summary>Filled by the content manager: every BuffDef of every content pack, indexed.</summary>
    public static class BuffCatalog
    {
        public static readonly List<BuffDef> buffDefs = new List<BuffDef>();
    }

    /// <summary>Filled by the content manager: every EffectDef of every content pack, indexed.</summary>
    public static class EffectCatalog
    {
        public static readonly List<EffectDef> effectDefs = new List<EffectDef>();
    }

    public static class RoR2Content
    {
        public static class Items
        {
            public static ItemDef BoostHp;
            public static ItemDef WhiteItem;
            public static ItemDef GreenItem;
            public static ItemDef RedItem;
            public static ItemDef UniqueWhiteItem;
        }

        public static class Buffs
        {
            public static BuffDef HealingDisabled;
            public static BuffDef Cloak;
        }

        public static class Equipment
        {
            public static EquipmentDef AffixRed;
            public static EquipmentDef AffixBlue;
            public static EquipmentDef AffixWhite;
        }
    }

    public static class DLC1Content
    {
        public static class Items
        {
            public static ItemDef ScrapWhiteSuppressed;
            public static ItemDef ScrapGreenSuppressed;
            public static ItemDef ScrapRedSuppressed;
        }

        public static class Equipment
        {
            public static EquipmentDef EliteEarthEquipment;
        }
    }

    public static class DLC4Content
    {
        public static class Items
        {
            public static ItemDef Blindness;
            public static ItemDef HexCurse;
            public static ItemDef LowerHealing;
            public static ItemDef IncreasedDifficulty;
            public static ItemDef RandomDebuffOnInteract;
            public static ItemDef OutOfTPRadius;
            public static ItemDef RoamingItemDisable;
            public static ItemDef Mimicry;
            public static ItemDef HexHaunting;
            public static ItemDef BarrierEnemies;
        }
    }

    /// <summary>The game's text by token; a token without text gives itself.</summary>
    public static class Language
    {
        public static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string GetString(string token)
        {
            return strings.TryGetValue(token, out string text) ? text : token;
        }
    }

    public class RoR2Application : MonoBehaviour
    {
        public static RoR2Application instance;

        /// <summary>Creates the game: its items, buffs, equipment, elite tiers, assets and global objects.</summary>
        public static void Boot()
        {
            instance = new GameObject("RoR2Application").AddComponent<RoR2Application>();
            new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();

            RoR2Content.Items.BoostHp = Item("BoostHp", ItemTier.NoTier);
            RoR2Content.Items.WhiteItem = Item("WhiteItem", ItemTier.Tier1);
            RoR2Content.Items.GreenItem = Item("GreenItem", ItemTier.Tier2);
            RoR2Content.Items.RedItem = Item("RedItem", ItemTier.Tier3);
            RoR2Content.Items.UniqueWhiteItem = Item("UniqueWhiteItem", ItemTier.Tier1, ItemTag.WorldUnique);
            DLC1Content.Items.ScrapWhiteSuppressed = Item("ScrapWhiteSuppressed", ItemTier.Tier1, ItemTag.Scrap);
            DLC1Content.Items.ScrapGreenSuppressed = Item("ScrapGreenSuppressed", ItemTier.Tier2, ItemTag.Scrap);
            DLC1Content.Items.ScrapRedSuppressed = Item("ScrapRedSuppressed", ItemTier.Tier3, ItemTag.Scrap);
            DLC4Content.Items.Blindness = Hex("Blindness", "BLINDNESS", "Your vision is limited.");
            DLC4Content.Items.HexCurse = Hex("HexCurse", "HEXCURSE", "Lose 10% maximum health per stack.");
            DLC4Content.Items.LowerHealing = Hex("LowerHealing", "LOWERHEALING", "Healing is halved.");
            DLC4Content.Items.IncreasedDifficulty = Hex("IncreasedDifficulty", "INCREASEDDIFFICULTY", "The difficulty rises 10% faster per stack.");
            DLC4Content.Items.RandomDebuffOnInteract = Hex("RandomDebuffOnInteract", "RANDOMDEBUFFONSUCCESSFULROLL", "Interacting may debuff you.");
            DLC4Content.Items.OutOfTPRadius = Hex("OutOfTPRadius", "OUTOFTPRADIUS", "The fog hurts you outside the teleporter's zone.");
            DLC4Content.Items.RoamingItemDisable = Hex("RoamingItemDisable", "ROAMINGITEMDISABLE", "Your items are disabled now and then.");
            DLC4Content.Items.Mimicry = Hex("Mimicry", "MIMICRY", "Summons a Mimic.");
            DLC4Content.Items.HexHaunting = Hex("HexHaunting", "HEXHAUNTING", "Summons a Poltergeist.");
            DLC4Content.Items.BarrierEnemies = Hex("BarrierEnemies", "BARRIERENEMIES", "Kills give nearby enemies barrier.");

            RoR2Content.Buffs.HealingDisabled = Buff("HealingDisabled");
            RoR2Content.Buffs.Cloak = Buff("Cloak");

            RoR2Content.Equipment.AffixRed = Elite("AffixRed");
            RoR2Content.Equipment.AffixBlue = Elite("AffixBlue");
            RoR2Content.Equipment.AffixWhite = Elite("AffixWhite");
            DLC1Content.Equipment.EliteEarthEquipment = Elite("EliteEarthEquipment");
            CombatDirector.eliteTiers = new CombatDirector.EliteTierDef[6];
            for (int i = 0; i < 5; i++)
            {
                CombatDirector.eliteTiers[i] = new CombatDirector.EliteTierDef { eliteTypes = new[] { RoR2Content.Equipment.AffixRed.eliteDef, RoR2Content.Equipment.AffixBlue.eliteDef, RoR2Content.Equipment.AffixWhite.eliteDef, DLC1Content.Equipment.EliteEarthEquipment.eliteDef }, healthBoostCoefficient = 2f };
            }
            CombatDirector.eliteTiers[5] = new CombatDirector.EliteTierDef { eliteTypes = new[] { Elite("AffixStrongA").eliteDef, Elite("AffixStrongB").eliteDef }, healthBoostCoefficient = 6f };

            RandomDebuffOnInteractBehaviour.nseRandomDebuff = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            RandomDebuffOnInteractBehaviour.nseRandomDebuff.index = 0;

            Addressables.assets[RoR2_Base_Common.texBuffCrippleIcon_tif] = new Sprite { name = "texBuffCrippleIcon" };
            Addressables.assets[RoR2_Base_DeathProjectile.DeathProjectileTickEffect_prefab] = TickEffectPrefab();
            Addressables.assets[RoR2_DLC4_HexHaunting.PoltergeistBody_prefab] = CharacterBody.CreatePrefab("PoltergeistBody", 60f, 8f, 18f, 1.6f);
            var lightning = new GameObject("LightningStrikeInstance") { isPrefab = true };
            lightning.AddComponent<LightningStrikeInstance>();
            Addressables.assets[RoR2_DLC2_meridian_DisableSkillsLightning.LightningStrikeInstance_prefab] = lightning;
            OutOfTPRadiusManager._fogDamageControllerPrefab = new GameObject("FogDamageController") { isPrefab = true };
            OutOfTPRadiusManager._fogDamageControllerPrefab.AddComponent<TeamFilter>();
            OutOfTPRadiusManager._fogDamageControllerPrefab.AddComponent<FogDamageController>();
            OutOfTPRadiusManager._fogDamageControllerPrefab.AddComponent<NetworkIdentity>();
            MimicryBehaviour.mimicBodyPrefab = CharacterBody.CreatePrefab("MimicBody", 300f, 12f, 90f, 2.4f);
            MimicryBehaviour.mimicBodyPrefab.AddComponent<EntityStateMachine>();
            MimicryBehaviour.mimicBodyPrefab.AddComponent<ItemStealController>();
        }

        private static ItemDef Item(string name, ItemTier tier, params ItemTag[] tags)
        {
            ItemDef def = ScriptableObject.CreateInstance<ItemDef>();
            def.name = name;
            def.tier = tier;
            def.tags = tags;
            def.itemIndex = (ItemIndex)ItemCatalog.itemDefs.Count;
            ItemCatalog.itemDefs.Add(def);
            return def;
        }

        private static ItemDef Hex(string name, string token, string description)
        {
            ItemDef def = Item(name, ItemTier.NoTier);
            def.pickupToken = "ITEM_" + token + "_PICKUP";
            def.descriptionToken = "ITEM_" + token + "_DESC";
            Language.strings[def.pickupToken] = description;
            Language.strings[def.descriptionToken] = description;
            return def;
        }

        private static BuffDef Buff(string name)
        {
            BuffDef def = ScriptableObject.CreateInstance<BuffDef>();
            def.name = name;
            ContentManager.gameBuffDefs.Add(def);
            return def;
        }

        private static EquipmentDef Elite(string name)
        {
            EquipmentDef def = ScriptableObject.CreateInstance<EquipmentDef>();
            def.name = name;
            def.equipmentIndex = (EquipmentIndex)EquipmentCatalog.equipmentDefs.Count;
            def.eliteDef = ScriptableObject.CreateInstance<EliteDef>();
            def.eliteDef.eliteEquipmentDef = def;
            EquipmentCatalog.equipmentDefs.Add(def);
            return def;
        }

        /// <summary>A small effect: a particle system with trails and its renderer, and a light in a child.</summary>
        private static GameObject TickEffectPrefab()
        {
            var effect = new GameObject("DeathProjectileTickEffect") { isPrefab = true };
            ParticleSystem particles = effect.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = particles.main;
            main.startSize = new ParticleSystem.MinMaxCurve(0.5f);
            main.startColor = new ParticleSystem.MinMaxGradient(Color.white);
            ParticleSystem.TrailModule trails = particles.trails;
            trails.enabled = true;
            effect.AddComponent<ParticleSystemRenderer>().sharedMaterial = new Material(null) { name = "matTick" };
            effect.GetComponent<ParticleSystemRenderer>().sharedMaterial.SetColor("_TintColor", Color.white);
            var glow = new GameObject("Glow") { isPrefab = true };
            glow.AddComponent<Light>().color = Color.white;
            glow.transform.SetParent(effect.transform);
            return effect;
        }
    }

    public static class CombatDirector
    {
        public class EliteTierDef
        {
            public EliteDef[] eliteTypes;
            public float healthBoostCoefficient;
        }

        public static EliteTierDef[] eliteTiers;
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public struct TeamMask
    {
        private int mask;

        public void AddTeam(TeamIndex teamIndex)
        {
            mask |= 1 << (int)teamIndex;
        }

        public bool HasTeam(TeamIndex teamIndex)
        {
            return teamIndex >= 0 && (mask & (1 << (int)teamIndex)) != 0;
        }
    }

    public struct LayerIndex
    {
        public LayerMask mask;

        public static LayerIndex world = new LayerIndex { mask = 1 };
        public static LayerIndex entityPrecise = new LayerIndex { mask = 2 };

        public static class CommonMasks
        {
            public static LayerMask characterBodiesOrDefault = 4;
        }
    }

    public static class Util
    {
        public class GetTotalItemCountFromTeamArgs
        {
            public ItemIndex itemIndex;
            public TeamIndex requiredTeam;
            public bool requiresAlive;
            public bool requiresConnected;
            public bool onlyPlayerControlledCharacters;
            public bool queryCountRegardlessOfInventoryOrItemDisabled;

            public GetTotalItemCountFromTeamArgs(ItemIndex itemIndex)
            {
                this.itemIndex = itemIndex;
            }
        }

        public struct EliteMonsterUpgradeData
        {
            public CharacterMaster master;
            public EquipmentIndex eliteEquipmentIndex;

            public EliteMonsterUpgradeData(CharacterMaster master, EquipmentIndex eliteEquipmentIndex)
            {
                this.master = master;
                this.eliteEquipmentIndex = eliteEquipmentIndex;
            }
        }

        /// <summary>True with the given percent chance.</summary>
        public static bool CheckRoll(float percentChance, float luck, CharacterMaster effectOriginMaster)
        {
            // This stub ignores the luck and effectOriginMaster arguments, so a single plain roll
            // decides. The game instead rerolls on positive luck and keeps the best result, and
            // keeps the worst result on negative luck.
            return percentChance > 0f && UnityEngine.Random.Range(0f, 100f) < percentChance;
        }

        /// <summary>The item's stacks summed over the team's masters that pass the filters.</summary>
        public static int GetTotalItemCountFromTeam(GetTotalItemCountFromTeamArgs args)
        {
            ItemDef itemDef = ItemCatalog.GetItemDef(args.itemIndex);
            // This stub ignores requiresConnected, so the items of disconnected players still
            // count. The game leaves out masters whose players are not connected when that flag is
            // set.
            return CharacterMaster.instancesList
                .Where(master => master && master.teamIndex == args.requiredTeam && master.inventory)
                .Where(master => !args.requiresAlive || master.GetBody())
                .Where(master => !args.onlyPlayerControlledCharacters || master.playerControlled)
                .Sum(master => master.inventory.GetItemCountEffective(itemDef));
        }

        /// <summary>Boosts the elite's health by its tier's coefficient, as BoostHp items of +10% each.</summary>
        public static void UpdateMonsterStatsBasedOnEliteEquipment(EliteMonsterUpgradeData data)
        {
            CombatDirector.EliteTierDef tier = CombatDirector.eliteTiers.LastOrDefault(eliteTier => eliteTier.eliteTypes.Any(elite => elite.eliteEquipmentDef.equipmentIndex == data.eliteEquipmentIndex));
            if (tier != null && data.master && data.master.inventory)
            {
                data.master.inventory.GiveItemPermanent(RoR2Content.Items.BoostHp, (int)Math.Round((tier.healthBoostCoefficient - 1f) * 10f));
            }
        }

        /// <summary>
        /// This stub plays nothing and returns no id. The game posts the named sound event on the
        /// object and returns its playing id.
        /// </summary>
        public static void PlaySound(string soundString, GameObject gameObject)
        {
        }
    }

    public class Xoroshiro128Plus
    {
        /// <summary>
        /// Numbers are drawn from System.Random, so a given seed yields a different sequence from
        /// the game's xoroshiro128+ generator.
        /// </summary>
        private readonly System.Random random;

        public Xoroshiro128Plus(int seed)
        {
            random = new System.Random(seed);
        }

        public float nextNormalizedFloat => (float)random.NextDouble();
    }

    public class WeightedSelection<T>
    {
        private readonly List<(T value, float weight)> choices = new List<(T value, float weight)>();

        public int Count => choices.Count;

        public void AddChoice(T value, float weight)
        {
            choices.Add((value, weight));
        }

        /// <summary>The choice at this fraction of the total weight.</summary>
        public T Evaluate(float normalizedIndex)
        {
            float point = normalizedIndex * choices.Sum(choice => choice.weight);
            foreach ((T value, float weight) in choices)
            {
                if (point < weight)
                {
                    return value;
                }
                point -= weight;
            }
            return choices[choices.Count - 1].value;
        }
    }

    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }
        public float fixedTime;
        public float difficultyCoefficient = 1f;
        public Xoroshiro128Plus spawnRng = new Xoroshiro128Plus(0);

        public struct FixedTimeStamp
        {
            public float t;

            public static FixedTimeStamp now => new FixedTimeStamp { t = instance.fixedTime };

            public bool hasPassed => t <= instance.fixedTime;

            public static FixedTimeStamp operator +(FixedTimeStamp a, float b) => new FixedTimeStamp { t = a.t + b };
        }

        private void Awake()
        {
            instance = this;
        }

        private void FixedUpdate()
        {
            fixedTime += Time.fixedDeltaTime;
            RecalculateDifficultyCoefficentInternal();
        }

        /// <summary>Rises 5% a minute, and 10% faster for each IncreasedDifficulty the players hold.</summary>
        public void RecalculateDifficultyCoefficentInternal()
        {
            int increasedDifficultyCount = Util.GetTotalItemCountFromTeam(new Util.GetTotalItemCountFromTeamArgs(DLC4Content.Items.IncreasedDifficulty.itemIndex)
            {
                requiredTeam = TeamIndex.Player,
                onlyPlayerControlledCharacters = true
            });
            float minutes = fixedTime / 60f;
            // In this stub the coefficient grows only with run time and the IncreasedDifficulty
            // stacks. The game's formula also weighs the player count, the chosen difficulty's
            // scaling and the number of stages cleared.
            difficultyCoefficient = 1f + 0.05f * minutes * (1f + 0.1f * (float)increasedDifficultyCount);
        }
    }

    public class Stage : MonoBehaviour
    {
        public static Stage instance;
        public static event Action<Stage> onStageStartGlobal;
        public SceneDef sceneDef;

        /// <summary>Ends the current stage with its teleporter and fog, and starts a new one on this scene.</summary>
        public static Stage BeginStage(SceneDef sceneDef)
        {
            OutOfTPRadiusManager.DestroyFogDamagersForTeams();
            if (instance)
            {
                Destroy(instance.gameObject);
            }
            if (TeleporterInteraction.instance)
            {
                Destroy(TeleporterInteraction.instance.gameObject);
            }
            instance = new GameObject("Stage").AddComponent<Stage>();
            instance.sceneDef = sceneDef;
            onStageStartGlobal?.Invoke(instance);
            return instance;
        }
    }

    public interface IZone
    {
        bool IsInBounds(Vector3 position);
    }

    public class HoldoutZoneController : MonoBehaviour, IZone
    {
        public float currentRadius = 60f;

        public bool IsInBounds(Vector3 position)
        {
            return Vector3.Distance(transform.position, position) <= currentRadius;
        }
    }

    public class TeleporterInteraction : MonoBehaviour
    {
        public static TeleporterInteraction instance;
        public static event Action<TeleporterInteraction> onTeleporterBeginChargingGlobal;
        public HoldoutZoneController holdoutZoneController;
        public bool isCharging;

        private void Awake()
        {
            instance = this;
            holdoutZoneController = gameObject.AddComponent<HoldoutZoneController>();
        }

        /// <summary>Starts the charge: the fog is updated for every inventory, then the global event runs.</summary>
        public void BeginCharging()
        {
            isCharging = true;
            foreach (Inventory inventory in CharacterMaster.instancesList.Select(master => master.inventory))
            {
                OutOfTPRadiusManager.UpdateOrInstantiateFogDamager(inventory);
            }
            onTeleporterBeginChargingGlobal?.Invoke(this);
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
    }

    /// <summary>Finds the hurt boxes of live bodies within a radius of a point.</summary>
    public class SphereSearch
    {
        public float radius;
        public LayerMask mask;
        public Vector3 origin;
        private List<HurtBox> candidates = new List<HurtBox>();

        public void RefreshCandidates()
        {
            // This stub ignores the mask field. Candidates are the main hurt boxes of live bodies,
            // found by plain distance from the origin. The game queries physics colliders on the
            // given layers instead.
            candidates = CharacterBody.instancesList.Where(body => body.mainHurtBox && body.healthComponent.alive && Vector3.Distance(body.transform.position, origin) <= radius)
                .Select(body => body.mainHurtBox).ToList();
        }

        public void FilterCandidatesByDistinctHurtBoxEntities()
        {
            candidates = candidates.GroupBy(hurtBox => hurtBox.healthComponent).Select(group => group.First()).ToList();
        }

        public void OrderCandidatesByDistance()
        {
            candidates = candidates.OrderBy(hurtBox => Vector3.Distance(hurtBox.transform.position, origin)).ToList();
        }

        public void FilterCandidatesByHurtBoxTeam(TeamMask teamMask)
        {
            candidates = candidates.Where(hurtBox => teamMask.HasTeam(hurtBox.healthComponent.body.teamComponent.teamIndex)).ToList();
        }

        public void GetHurtBoxes(List<HurtBox> dest)
        {
            dest.AddRange(candidates);
        }

        public void ClearCandidates()
        {
            candidates.Clear();
        }
    }

    public class EffectDef
    {
        public GameObject prefab;
        public EffectIndex index = EffectIndex.Invalid;

        public EffectDef(GameObject prefab)
        {
            this.prefab = prefab;
        }
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation;
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectIndex effectIndex = EffectIndex.Invalid;
        public bool applyScale;
        public bool parentToReferencedTransform;
        public bool positionAtReferencedTransform;
        public string soundName;
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority
        {
            Always
        }

        public VFXPriority vfxPriority;
        public bool DoNotPool;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration)
            {
                Destroy(gameObject);
            }
        }
    }

    public class Tracer : MonoBehaviour
    {
        public float speed;
        public float length;
    }

    public static class EffectManager
    {
        /// <summary>Places a copy of the effect prefab at the effect's origin.</summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            // This stub ignores the transmit flag and sends nothing over the network. The game
            // sends the effect to clients when the flag is true.
            UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
        }

        /// <summary>
        /// This stub has an empty body. The game plays the network sound event at the position and
        /// sends it to clients when transmit is true.
        /// </summary>
        public static void SimpleSoundEffect(NetworkSoundEventIndex soundEventIndex, Vector3 soundPosition, bool transmit)
        {
        }
    }
}

namespace RoR2.Orbs
{
    /// <summary>Only imported by the plug-in; nothing in it is used.</summary>
    internal static class OrbsNamespace
    {
    }
}

namespace RoR2.Stats
{
    /// <summary>Only imported by the plug-in; nothing in it is used.</summary>
    internal static class StatsNamespace
    {
    }
}

namespace RoR2.Projectile
{
    /// <summary>Only imported by the plug-in; nothing in it is used.</summary>
    internal static class ProjectileNamespace
    {
    }
}
