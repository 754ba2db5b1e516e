/*
 * Finds unpublished versions of content under the site root that reference the given media IDs.
 * For each selected language it loads the current items and lists their non-published versions.
 * Those version references go to a fresh Iv4ContentIteratorBase for media filtering, and the
 * matches from every language are concatenated.
 */
using System.Linq;
using System.Collections.Generic;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using ImageVault.Common.Lib.Logging;

namespace ImageVault.EPiServer.UI.Reports
{
    public class VersionedContentIterator : Iv4ContentIteratorBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VersionedContentIterator));

        /// <summary>
        /// Resolved from the service locator in the constructor; the public setter allows it to be
        /// replaced afterwards.
        /// </summary>
        public IContentVersionRepository VersionedContentRepo { get; set; }

        public override IList<IContent> FilteredList
        {
            get
            {
                var filteredList = new List<IContent>();
                Log.Debug("*********** RESULTS **************");
                foreach (var lang in SelectedLanguages)
                {
                    SetSearchLanguageBranch(lang.LanguageID);

                    // Published versions are excluded, and the remaining versions of each item are
                    // ordered oldest saved first.
                    var versions = Result.SelectMany(c =>
                        VersionedContentRepo.List(c.ContentLink, lang.LanguageID).Where(e => e.Status != VersionStatus.Published).OrderBy(v => v.Saved).Select(itm => itm.ContentLink)).ToList();

                    if (Log.IsDebugEnabled)
                    {
                        versions.ForEach(elm => Log.Debug($"\t\t{elm.ID}_({elm.WorkID})"));
                    }

                    // The inner iterator's Source is the version references themselves rather than
                    // a root and its descendants, so its Result loads each specific version.
                    var versionIterator = new Iv4ContentIteratorBase(MediaIds, versions);

                    // The new iterator has no branch set, and its Result reads one, so the branch
                    // must be set here first.
                    versionIterator.SetSearchLanguageBranch(lang.LanguageID);

                    filteredList.AddRange(versionIterator.FilteredList);
                }

                if (Log.IsDebugEnabled)
                {
                    filteredList.ToList().ForEach(elm => Log.Debug($"\t{elm.Name}\t({elm.LanguageName()})\t{elm.EditUrl()}"));
                }

                return filteredList.ToList();
            }
        }

        public VersionedContentIterator(IEnumerable<int> mediaIds) : base(mediaIds, ContentReference.RootPage)
        {
            VersionedContentRepo = ServiceLocator.Current.GetInstance<IContentVersionRepository>();
        }
    }
}
