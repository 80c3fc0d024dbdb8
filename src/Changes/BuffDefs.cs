/*
 * Creates this mod's two custom buff definitions. Both use one icon that is loaded synchronously
 * from the game's addressable assets when the class is first accessed. CreateBuffs has to run
 * before ContentPacks copies Buffs.buffDefs, or the buffs are never registered.
 */
using BetterHexes.Modules;
using BetterHexes.Changes;
using EntityStates;
using EntityStates.VoidCamp;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2BepInExPack.GameAssetPathsBetter;

namespace BetterHexes.Changes
{
    public class BuffDefs
    {
        public static BuffDef PatienceCurse;
        public static BuffDef MimicHealthBuff;

        private static Sprite patienceIcon = Addressables.LoadAssetAsync<Sprite>(RoR2_Base_Common.texBuffCrippleIcon_tif).WaitForCompletion();

        public static void CreateBuffs()
        {
            // The flags are canStack, isDebuff, isCooldown and isHidden. This makes PatienceCurse
            // a visible, stacking debuff, while MimicHealthBuff is a hidden, non-stacking buff.
            PatienceCurse = Buffs.AddNewBuff("BraleriaPatienceCurse", patienceIcon, Color.red, true, true, false, false);
            MimicHealthBuff = Buffs.AddNewBuff("BraleriaMimicHealthBuff", patienceIcon, Color.red, false, false, false, true);
        }
    }
}
