// Stand-in for MonoMod's generated hook classes (On.RoR2.*, IL.RoR2.*) for the game methods that the plug-in hooks:
// += on an On event makes a Hook, += on an IL event makes an ILHook, on the game method of that name.
using HarmonyLib;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;

namespace On.RoR2
{
    public static class CharacterBody
    {
        public delegate void orig_OnInventoryChanged(global::RoR2.CharacterBody self);
        public delegate void hook_OnInventoryChanged(orig_OnInventoryChanged orig, global::RoR2.CharacterBody self);
        public delegate void orig_Start(global::RoR2.CharacterBody self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.CharacterBody self);

        public static event hook_OnInventoryChanged OnInventoryChanged
        {
            add => new Hook(AccessTools.Method(typeof(global::RoR2.CharacterBody), nameof(OnInventoryChanged)), value);
            // Removing throws in this stub; HookGen's remove accessor undoes the hook added with
            // that delegate.
            remove => throw new System.NotSupportedException();
        }

        public static event hook_Start Start
        {
            add => new Hook(AccessTools.Method(typeof(global::RoR2.CharacterBody), nameof(Start)), value);
            remove => throw new System.NotSupportedException();
        }
    }

    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        public static event hook_TakeDamage TakeDamage
        {
            add => new Hook(AccessTools.Method(typeof(global::RoR2.HealthComponent), nameof(TakeDamage)), value);
            remove => throw new System.NotSupportedException();
        }
    }

    public static class CharacterMaster
    {
        public delegate int orig_GetDeployableSameSlotLimit(global::RoR2.CharacterMaster self, global::RoR2.DeployableSlot slot);
        public delegate int hook_GetDeployableSameSlotLimit(orig_GetDeployableSameSlotLimit orig, global::RoR2.CharacterMaster self, global::RoR2.DeployableSlot slot);

        public static event hook_GetDeployableSameSlotLimit GetDeployableSameSlotLimit
        {
            add => new Hook(AccessTools.Method(typeof(global::RoR2.CharacterMaster), nameof(GetDeployableSameSlotLimit)), value);
            remove => throw new System.NotSupportedException();
        }
    }

    /// <summary>Only imported statically by the plug-in; no Run method is hooked through it.</summary>
    public static class Run
    {
    }
}

namespace On.RoR2.Skills
{
    public static class SkillDef
    {
        public delegate void orig_OnExecute(global::RoR2.Skills.SkillDef self, global::RoR2.GenericSkill skillSlot);
        public delegate void hook_OnExecute(orig_OnExecute orig, global::RoR2.Skills.SkillDef self, global::RoR2.GenericSkill skillSlot);

        public static event hook_OnExecute OnExecute
        {
            add => new Hook(AccessTools.Method(typeof(global::RoR2.Skills.SkillDef), nameof(OnExecute)), value);
            remove => throw new System.NotSupportedException();
        }
    }
}

namespace IL.RoR2
{
    public static class CharacterBody
    {
        public static event ILContext.Manipulator RecalculateStats
        {
            add => new ILHook(AccessTools.Method(typeof(global::RoR2.CharacterBody), nameof(RecalculateStats)), value);
            // Here too removal throws, while HookGen undoes the IL hook.
            remove => throw new System.NotSupportedException();
        }
    }

    public static class Run
    {
        public static event ILContext.Manipulator RecalculateDifficultyCoefficentInternal
        {
            add => new ILHook(AccessTools.Method(typeof(global::RoR2.Run), nameof(RecalculateDifficultyCoefficentInternal)), value);
            remove => throw new System.NotSupportedException();
        }
    }
}
