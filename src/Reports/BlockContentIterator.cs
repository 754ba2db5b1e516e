using EPiServer;
using EPiServer.Core;
using ImageVault.Common.Lib.Logging;

namespace ImageVault.EPiServer.UI.Reports
{
    public class BlockContentIterator : Iv4ContentIteratorBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BlockContentIterator));

        public override System.Collections.Generic.IList<IContent> FilteredList
        {
            get
            {
                Log.Debug("*********** RESULTS **************");
                return System.Linq.Enumerable.ToList(System.Linq.Enumerable.SelectMany(SelectedLanguages, new System.Func<global::EPiServer.DataAbstraction.LanguageBranch, System.Collections.Generic.IEnumerable<IContent>>(lang =>
                {
                    SetSearchLanguageBranch(lang.LanguageID);
                    return base.FilteredList;
                })));
            }
        }

        public BlockContentIterator(System.Collections.Generic.IEnumerable<int> mediaIds) : base(mediaIds, ContentReference.GlobalBlockFolder) { }
    }
}
