// Stand-in for the game's content loading (RoR2.ContentManagement): it collects content pack providers, runs their
// three steps, and indexes every pack's buffs and effects in the game's catalogs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RoR2.ContentManagement
{
    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class LoadStaticContentAsyncArgs
    {
        public float progress;

        public void ReportProgress(float progress)
        {
            this.progress = progress;
        }
    }

    public class GetContentPackAsyncArgs : LoadStaticContentAsyncArgs
    {
        public ContentPack output = new ContentPack();
    }

    public class FinalizeAsyncArgs : LoadStaticContentAsyncArgs
    {
    }

    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> assets = new List<T>();

        public void Add(T[] newAssets)
        {
            assets.AddRange(newAssets);
        }

        public IEnumerator<T> GetEnumerator() => assets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => assets.GetEnumerator();
    }

    public class ContentPack
    {
        public string identifier;
        public NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.buffDefs.Add(src.buffDefs.ToArray());
            dest.effectDefs.Add(src.effectDefs.ToArray());
        }
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);

        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;
        internal static readonly List<BuffDef> gameBuffDefs = new List<BuffDef>();
        public static readonly List<ContentPack> allLoadedContentPacks = new List<ContentPack>();

        /// <summary>Loads the game's buffs and every provider's pack, giving each buff and effect its index.</summary>
        public static void LoadContentPacks()
        {
            var gamePack = new ContentPack { identifier = "RoR2" };
            gamePack.buffDefs.Add(gameBuffDefs.ToArray());
            allLoadedContentPacks.Add(gamePack);
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            foreach (IContentPackProvider provider in providers)
            {
                var args = new GetContentPackAsyncArgs();
                // The three provider steps run here in one synchronous call, one provider after
                // another. The game instead steps its providers' coroutines over several frames
                // while it reports load progress.
                RunToEnd(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                RunToEnd(provider.GenerateContentPackAsync(args));
                RunToEnd(provider.FinalizeAsync(new FinalizeAsyncArgs()));
                allLoadedContentPacks.Add(args.output);
            }
            foreach (ContentPack pack in allLoadedContentPacks)
            {
                foreach (BuffDef buffDef in pack.buffDefs)
                {
                    buffDef.buffIndex = (BuffIndex)BuffCatalog.buffDefs.Count;
                    BuffCatalog.buffDefs.Add(buffDef);
                }
                foreach (EffectDef effectDef in pack.effectDefs)
                {
                    effectDef.index = (EffectIndex)EffectCatalog.effectDefs.Count;
                    effectDef.prefab.GetComponent<EffectComponent>().effectIndex = effectDef.index;
                    EffectCatalog.effectDefs.Add(effectDef);
                }
            }
        }

        private static void RunToEnd(IEnumerator steps)
        {
            while (steps.MoveNext())
            {
                if (steps.Current is IEnumerator nested)
                {
                    RunToEnd(nested);
                }
            }
        }
    }
}
