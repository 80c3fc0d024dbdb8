// Stand-in for RoR2BepInExPack's asset addresses: the four that the plug-in loads.
namespace RoR2BepInExPack.GameAssetPathsBetter
{
    public static class RoR2_Base_Common
    {
        public const string texBuffCrippleIcon_tif = "RoR2/Base/Common/texBuffCrippleIcon.tif";
    }

    public static class RoR2_Base_DeathProjectile
    {
        public const string DeathProjectileTickEffect_prefab = "RoR2/Base/DeathProjectile/DeathProjectileTickEffect.prefab";
    }

    public static class RoR2_DLC4_HexHaunting
    {
        public const string PoltergeistBody_prefab = "RoR2/DLC4/HexHaunting/PoltergeistBody.prefab";
    }

    public static class RoR2_DLC2_meridian_DisableSkillsLightning
    {
        public const string LightningStrikeInstance_prefab = "RoR2/DLC2/meridian/DisableSkillsLightning/LightningStrikeInstance.prefab";
    }
}
