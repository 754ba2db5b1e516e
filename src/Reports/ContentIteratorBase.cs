/*
 * Report iterators build on this base. It collects a list of content references, then loads each
 * one in a chosen language branch and enumerates the loaded items. SetSearchLanguageBranch must
 * run before Result or enumeration, because Result reads CurrentLanguage. The language repository
 * and SelectedLanguages are static, so every iterator shares them. Subclasses decide what
 * FilteredList keeps.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Globalization;
using EPiServer.ServiceLocation;
using ImageVault.Common.Lib.Logging;

namespace ImageVault.EPiServer.UI.Reports
{
    public abstract class ContentIteratorBase : IContentIterator<ContentReference, IContent>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ContentIteratorBase));

        /// <summary>
        /// Defaults to false; when it is set, the media-filtering subclass logs every item before
        /// and after filtering.
        /// </summary>
        protected bool ExtendedLog;

        protected readonly IContentRepository ContentRepo;

        public IList<ContentReference> Source
        {
            get; private set;
        }

        public IList<IContent> Result
        {
            get
            {
                // Each reference is loaded in the current branch's culture and null loads are
                // dropped, so the log may show, for example, 7/10 items.
                var result = Source.Select(e => ContentRepo.Get<IContent>(e, CurrentLanguage.Culture)).Where(e => e != null).ToList();
                Log.Debug($"Result: {result.Count}/{Source.Count} items.");
                return result;
            }
        }

        public abstract IList<IContent> FilteredList { get; }

        private static ILanguageBranchRepository _langBranchRepo;

        /// <summary>
        /// Resolved from the service locator on first use and then cached in the static field for
        /// every iterator.
        /// </summary>
        protected static ILanguageBranchRepository LangBranchRepo => _langBranchRepo ?? (_langBranchRepo = ServiceLocator.Current.GetInstance<ILanguageBranchRepository>());

        public static IEnumerable<LanguageBranch> AllLanguages => LangBranchRepo.ListEnabled();

        /// <summary>
        /// Not assigned in this class; subclass FilteredList getters iterate it, making one
        /// filtering pass per language.
        /// </summary>
        public static IEnumerable<LanguageBranch> SelectedLanguages { get; set; }

        private LanguageBranch CurrentLanguage { get; set; }

        protected ContentIteratorBase()
        {
            Source = new List<ContentReference>();
            ContentRepo = ServiceLocator.Current.GetInstance<IContentRepository>();
        }

        protected ContentIteratorBase(ContentReference cref, bool loadDescendants = false) : this()
        {
            // Source holds the root first, followed by every descendant the repository returns for
            // it.
            Source.Add(cref);
            foreach (var item in ContentRepo.GetDescendents(cref))
            {
                Source.Add(item);
            }
        }

        protected ContentIteratorBase(IEnumerable<ContentReference> crefs) : this()
        {
            foreach (var item in crefs)
            {
                Source.Add(item);
            }
        }

        public IEnumerator<IContent> GetEnumerator()
        {
            return Result.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void SetSearchLanguageBranch(string languageId)
        {
            // An ID that is unknown or not enabled falls back to the branch of the preferred
            // content culture.
            CurrentLanguage = AllLanguages.FirstOrDefault(e => e.LanguageID == languageId) ?? LangBranchRepo.Load(ContentLanguage.PreferredCulture.Name);
            Log.Debug($"Current LanguageBranch => ({CurrentLanguage.LanguageID})");
        }
    }
}
