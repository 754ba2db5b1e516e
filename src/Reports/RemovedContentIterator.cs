using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using ImageVault.Common.Lib.Logging;

namespace ImageVault.EPiServer.UI.Reports
{
    public class RemovedContentIterator : Iv4ContentIteratorBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RemovedContentIterator));

        public override System.Collections.Generic.IList<IContent> FilteredList
        {
            get
            {
                Log.Debug("*********** RESULTS **************");
                return System.Linq.Enumerable.ToList(System.Linq.Enumerable.SelectMany(SelectedLanguages, new System.Func<LanguageBranch, IEnumerable<IContent>>(lang =>
                {
                    SetSearchLanguageBranch(lang.LanguageID);
                    return base.FilteredList;
                })));
            }
        }

        public RemovedContentIterator(System.Collections.Generic.IEnumerable<int> mediaIds) : base(mediaIds, ContentReference.WasteBasket) { }
    }
}
