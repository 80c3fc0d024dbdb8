/*
 * Builds visual effect prefabs by cloning game assets, recoloring them, and registering each one
 * as an EffectDef in effectDefs, which ContentPacks later adds to the content pack. CloneObject
 * and CloneTracer both load an addressable prefab synchronously and copy it. Each copy gets an
 * EffectComponent and VFXAttributes with pooling disabled, is recolored through Recolor, and is
 * registered. CloneObject also adds a lifetime timer and network identity through
 * CreateEffectFromObject. RegisterEffects is the entry point and currently builds only the haunt
 * effect, so effectDefs must be filled before ContentPacks reads it.
 */
using BetterHexes.Changes;
using EntityStates;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using RoR2BepInExPack.GameAssetPathsBetter;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace BetterHexes.Modules
{
    public static class Effects
    {
        internal static void RegisterEffects()
        {
            // Main.hauntEffect is null when the source asset fails to load, because CloneObject
            // returns null in that case.
            Main.hauntEffect = CreateHauntEffect();
        }

        /// <summary>
        /// This static initializer loads the asset synchronously the first time Effects is
        /// accessed.
        /// </summary>
        private static GameObject tickEffectPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_Base_DeathProjectile.DeathProjectileTickEffect_prefab).WaitForCompletion();

        private static GameObject CreateHauntEffect()
        {
            // Both colors are green. A scale of 4.5 multiplies line widths, particle start sizes
            // and light scales. A colorTemp of 0 turns off color temperature on lights, and true
            // also recolors mesh materials.
            return CloneObject(RoR2_Base_DeathProjectile.DeathProjectileTickEffect_prefab,
                                       "BraleriaHauntEffect",
                                       Color.green,
                                       Color.green,
                                       4.5f,
                                       0,
                                       true,
                                       "");
        }

        private static GameObject CreateTracer()
        {
            // A width multiplier of 2 doubles the line widths. Speed and length are left null, so
            // the tracer keeps its original travel values.
            var tracer = CloneTracer("RoR2/Base/Huntress/TracerHuntressSnipe.prefab",
                                     "TracerStormboundAurelioniteLaser",
                                     Color.red,
                                     new Color(1f, 0.04f, 0.04f),
                                     2f);
            // Removes the clone's TracerHead child object. Object.Destroy only takes effect at the
            // end of the current frame.
            Object.Destroy(tracer.transform.Find("TracerHead").gameObject);

            return tracer;
        }

        /// <summary>
        /// Returns the registered clone, or null with a warning when the source path loads nothing.
        /// When recolor is false, colors and sizes stay as in the source prefab.
        /// </summary>
        private static GameObject CloneObject(string originalObjectName, string newObjectName, Color color1, Color color2, float scaleMult = 1f, float colorTemp = 0, bool colorMesh = true, string soundName = "", bool parentToTransform = false, bool recolor = true)
        {
            GameObject newObject;
            var original = Addressables.LoadAssetAsync<GameObject>(originalObjectName).WaitForCompletion();

            if (original == null)
            {
                Log.Warning(originalObjectName + " is null!");
                return null;
            }
            // Writes every component found on the source prefab and its children to the log, one
            // entry per component.
            foreach (var component in original.GetComponentsInChildren(typeof(Component)))
            {
                Log.Message(component);
            }
            // The false argument skips network registration of the clone. CreateEffectFromObject
            // adds a NetworkIdentity afterwards.
            newObject = original.InstantiateClone(newObjectName, false);

            // Ensures an EffectComponent exists, so the setup block in CreateEffectFromObject is
            // always skipped for objects from this method. That block is what applies soundName
            // and parentToTransform, so the clone keeps its own component settings instead.
            if (newObject.GetComponent<EffectComponent>() == null)
            { newObject.AddComponent<EffectComponent>(); }

            if (newObject.GetComponent<VFXAttributes>() == null)
            { newObject.AddComponent<VFXAttributes>(); }

            // These two lines need VFXAttributes to exist, which the check above ensures. They
            // give the effect the Always priority and turn pooling off for the clone.
            newObject.GetComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;
            newObject.GetComponent<VFXAttributes>().DoNotPool = true;

            if (recolor)
            { newObject.Recolor(color1, color2, scaleMult, colorTemp, colorMesh); }
            CreateEffectFromObject(newObject, soundName, parentToTransform);

            return newObject;
        }
        /// <summary>
        /// When speed or length is null, the prefab's own Tracer value is kept. Unlike CloneObject,
        /// no DestroyOnTimer is added here.
        /// </summary>
        private static GameObject CloneTracer(string originalTracerName, string newTracerName, Color color1, Color color2, float widthMult = 1f, float? speed = null, float? length = null)
        {
            GameObject newTracer;
            var original = Addressables.LoadAssetAsync<GameObject>(originalTracerName).WaitForCompletion();

            if (original == null)
            {
                Log.Warning(originalTracerName + " is null!");
                return null;
            }

            newTracer = original.InstantiateClone(newTracerName, false);

            if (!newTracer.GetComponent<EffectComponent>())
            { newTracer.AddComponent<EffectComponent>(); }

            if (!newTracer.GetComponent<VFXAttributes>())
            { newTracer.AddComponent<VFXAttributes>(); }

            newTracer.GetComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;
            newTracer.GetComponent<VFXAttributes>().DoNotPool = true;

            // CloneTracer does not go through CreateEffectFromObject, so the network identity is
            // added here.
            if (!newTracer.GetComponent<NetworkIdentity>())
            { newTracer.AddComponent<NetworkIdentity>(); }

            // The source prefab must have a Tracer component, because both lines read it directly.
            newTracer.GetComponent<Tracer>().speed = speed.HasValue ? speed.Value : newTracer.GetComponent<Tracer>().speed;
            newTracer.GetComponent<Tracer>().length = length.HasValue ? length.Value : newTracer.GetComponent<Tracer>().length;

            // A colorTemp of 0 means any lights use color1 directly rather than a temperature.
            newTracer.Recolor(color1, color2, widthMult, 0, true);

            CreateAndAddEffectDef(newTracer);

            return newTracer;
        }

        /// <summary>
        /// Extension method that recolors every line renderer, particle system, light and renderer
        /// material under the object. widthMult scales the current values, so two calls with 2 give
        /// 4 times the original size.
        /// </summary>
        private static void Recolor(this GameObject thingToColor, Color color1, Color color2, float widthMult = 1f, float colorTemp = 0, bool colorMesh = true)
        {
            // change line renderers
            LineRenderer[] lineRenderers = thingToColor.GetComponentsInChildren<LineRenderer>();
            foreach (LineRenderer lineRenderer in lineRenderers)
            {
                lineRenderer.startColor = color1;
                lineRenderer.endColor = color2;
                if (widthMult != 1f)
                {
                    lineRenderer.widthMultiplier *= widthMult;
                }
            }

            // change particles
            ParticleSystem[] particleSystems = thingToColor.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem particleSystem in particleSystems)
            {
                var particleSystemMainModule = particleSystem.main;
                // Rebuilds the start size as one constant: the current constant value times
                // widthMult. For example, 0.5 × 4.5 gives 2.25. Any other start-size mode is
                // replaced by this constant.
                particleSystemMainModule.startSize = new ParticleSystem.MinMaxCurve(particleSystemMainModule.startSize.constant * widthMult);
                // Particles start as solid color1; color2 only affects trails and material tints.
                particleSystemMainModule.startColor = new ParticleSystem.MinMaxGradient(color1);
                var particleSystemTrailsModule = particleSystem.trails;
                // Only trails that are already enabled get a gradient. It runs from color1 at
                // birth to color2 at the end, and its alpha comes from each color's alpha.
                if (particleSystemTrailsModule.enabled)
                {
                    Gradient gradient = new Gradient();
                    GradientColorKey[] gck = new GradientColorKey[2];
                    gck[0].color = color1;
                    gck[0].time = 0f;
                    gck[1].color = color2;
                    gck[1].time = 1f;
                    GradientAlphaKey[] gak = new GradientAlphaKey[2];
                    gak[0].alpha = color1.a;
                    gak[0].time = 0f;
                    gak[1].alpha = color2.a;
                    gak[1].time = 1f;
                    gradient.SetKeys(gck, gak);
                    particleSystemTrailsModule.colorOverLifetime = new ParticleSystem.MinMaxGradient(gradient);
                }
            }

            // change lights
            Light[] lights = thingToColor.GetComponentsInChildren<Light>();
            foreach (Light light in lights)
            {
                // Any colorTemp of 0 or below turns temperature off, so the light shows color1
                // unmodified.
                if (colorTemp > 0)
                {
                    light.colorTemperature = colorTemp;
                    light.useColorTemperature = true;
                }
                else
                {
                    light.useColorTemperature = false;
                }
                light.color = color1;
                // Light transforms are scaled by the same widthMult as the lines and particles.
                light.transform.localScale *= widthMult;
            }

            // change particle system renderers
            ParticleSystemRenderer[] particleSystemRenderers = thingToColor.GetComponentsInChildren<ParticleSystemRenderer>();
            foreach (ParticleSystemRenderer particleSystemRenderer in particleSystemRenderers)
            {
                // Reading material gives this renderer its own material instance. The three common
                // color properties are set, and any a shader lacks are ignored.
                particleSystemRenderer.material.SetColor("_MainColor", color1);
                particleSystemRenderer.material.SetColor("_Color", color1);
                particleSystemRenderer.material.SetColor("_TintColor", color2);
            }

            // change mesh renderers
            if (colorMesh)
            {
                MeshRenderer[] meshRenderers = thingToColor.GetComponentsInChildren<MeshRenderer>();
                foreach (MeshRenderer meshRenderer in meshRenderers)
                {
                    meshRenderer.material.SetColor("_MainColor", color1);
                    meshRenderer.material.SetColor("_Color", color1);
                    meshRenderer.material.SetColor("_TintColor", color2);
                }
            }
        }

        /// <summary>
        /// Holds every EffectDef created in this class. ContentPacks reads this list when it loads
        /// static content.
        /// </summary>
        public static List<EffectDef> effectDefs = new List<EffectDef>();

        internal static void AddEffectDef(EffectDef effectDef)
        {
            effectDefs.Add(effectDef);
        }

        /// <summary>
        /// Wraps the prefab in a new EffectDef and appends it to effectDefs. Callers here use the
        /// default of false and rely on pooling being disabled beforehand.
        /// </summary>
        internal static EffectDef CreateAndAddEffectDef(GameObject effectPrefab, bool donotPool = false)
        {
            if (donotPool)
            {
                var vfxAttributes = effectPrefab.GetComponent<VFXAttributes>();
                if (vfxAttributes == null)
                {
                    vfxAttributes = effectPrefab.AddComponent<VFXAttributes>();
                }
                vfxAttributes.DoNotPool = true;
            }

            EffectDef effectDef = new EffectDef(effectPrefab);

            AddEffectDef(effectDef);

            return effectDef;
        }

        internal static void CreateEffectFromObject(GameObject newEffect, string soundName, bool parentToTransform)
        {
            // Each spawned instance of the effect removes itself after 6 seconds.
            newEffect.AddComponent<DestroyOnTimer>().duration = 6;
            newEffect.AddComponent<NetworkIdentity>();

            var vfxAttributes = newEffect.GetComponent<VFXAttributes>();
            // The defaults in these two blocks apply only when the component is created here.
            // Existing components keep their values.
            if (!vfxAttributes)
            {
                vfxAttributes = newEffect.AddComponent<VFXAttributes>();
                vfxAttributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            }

            var effectComponent = newEffect.GetComponent<EffectComponent>();
            if (!effectComponent)
            {
                effectComponent = newEffect.AddComponent<EffectComponent>();
                effectComponent.applyScale = true;
                effectComponent.effectIndex = EffectIndex.Invalid;
                effectComponent.parentToReferencedTransform = parentToTransform;
                effectComponent.positionAtReferencedTransform = true;
                effectComponent.soundName = soundName;
            }

            CreateAndAddEffectDef(newEffect);
        }
    }
}
