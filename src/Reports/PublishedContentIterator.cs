/*
 * Lists published pages under the site root that reference the given media IDs, for each selected
 * language.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using ImageVault.Common.Lib.Logging;

namespace ImageVault.EPiServer.UI.Reports
{
    public class PublishedContentIterator : Iv4ContentIteratorBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PublishedContentIterator));

        public override IList<IContent> FilteredList
        {
            get
            {
                Log.Debug("*********** RESULTS **************");
                return SelectedLanguages.SelectMany(lang =>
                {
                    SetSearchLanguageBranch(lang.LanguageID);
                    // Only PageData that is not pending publish is kept, so blocks or other
                    // non-page content found under the root are dropped.
                    return base.FilteredList.Where(c => c is PageData page && !page.IsPendingPublish);
                }).ToList();
            }
        }

        public PublishedContentIterator(IEnumerable<int> mediaIds) : base(mediaIds, ContentReference.RootPage) { }
    }
}
