/*
 * Enumerable over output items that exposes source, result and filtered lists and a search
 * language setting.
 */
using System.Collections.Generic;

namespace ImageVault.EPiServer.UI.Reports
{
    public interface IContentIterator<TIn, TOut> : IEnumerable<TOut>
    {
        IList<TIn> Source { get; }
        IList<TOut> Result { get; }
        IList<TOut> FilteredList { get; }

        void SetSearchLanguageBranch(string languageId);
    }
}
