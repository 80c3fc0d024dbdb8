/*
 * Registers this mod's content with the game's content manager. Initialize builds the effects and
 * subscribes to provider collection, and when the game gathers providers it adds this instance.
 * The content manager then calls LoadStaticContentAsync, which fills contentPack from the shared
 * effect and buff lists. GenerateContentPackAsync copies that pack into the output, and
 * FinalizeAsync only reports completion.
 */
using BetterHexes.Changes;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using System.Collections;

namespace BetterHexes.Modules
{
    class ContentPacks : IContentPackProvider
    {
        internal ContentPack contentPack = new ContentPack();
        public string identifier => "com.Renvirix.BetterHexes";

        public void Initialize()
        {
            Effects.RegisterEffects();
            ContentManager.collectContentPackProviders += ContentManager_collectContentPackProviders;
        }

        private void ContentManager_collectContentPackProviders(ContentManager.AddContentPackProviderDelegate addContentPackProvider)
        {
            addContentPackProvider(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            contentPack.identifier = this.identifier;
            // ToArray takes a snapshot, so effects or buffs added to the lists after this point
            // are not included.
            contentPack.effectDefs.Add(Effects.effectDefs.ToArray());
            contentPack.buffDefs.Add(Buffs.buffDefs.ToArray());

            // All the work here is synchronous, so progress is reported as complete and the
            // enumerator ends after one step.
            args.ReportProgress(1);
            yield break;

        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // Copies the pack prepared in LoadStaticContentAsync into the output the content
            // manager supplied.
            ContentPack.Copy(this.contentPack, args.output);
            args.ReportProgress(1);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1);
            yield break;
        }
    }
}
