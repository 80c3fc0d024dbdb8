/*
 * Acts as a factory for BuffDef scriptable objects. It keeps every definition it makes in
 * buffDefs, and ContentPacks later copies that list into the mod's content pack.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace BetterHexes.Modules
{
    public static class Buffs
    {
        internal static List<BuffDef> buffDefs = new List<BuffDef>();

        /// <summary>
        /// The eliteDef field is always cleared, so no buff made here is tied to an elite type.
        /// </summary>
        internal static BuffDef AddNewBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff, bool isCooldown, bool isHidden)
        {
            BuffDef def = ScriptableObject.CreateInstance<BuffDef>();

            def.name = buffName;
            def.buffColor = buffColor;
            def.canStack = canStack;
            def.isDebuff = isDebuff;
            def.eliteDef = null;
            def.iconSprite = buffIcon;
            def.isCooldown = isCooldown;
            def.isHidden = isHidden;

            // Only definitions added before LoadStaticContentAsync takes its snapshot get
            // registered with the game.
            buffDefs.Add(def);

            return def;
        }
    }
}
