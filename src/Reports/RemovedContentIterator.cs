/*
 * Lists content in the waste basket that references the given media IDs, running the base filter
 * once per selected language and concatenating the results.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using ImageVault.Common.Lib.Logging;

namespace ImageVault.EPiServer.UI.Reports
{
    public class RemovedContentIterator : Iv4ContentIteratorBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RemovedContentIterator));

        public override IList<IContent> FilteredList
        {
            get
            {
                Log.Debug("*********** RESULTS **************");
                return SelectedLanguages.SelectMany(lang =>
                {
                    SetSearchLanguageBranch(lang.LanguageID);
                    // An item that matches in several languages appears once per language version.
                    return base.FilteredList;
                }).ToList();
            }
        }

        public RemovedContentIterator(IEnumerable<int> mediaIds) : base(mediaIds, ContentReference.WasteBasket) { }
    }
}
