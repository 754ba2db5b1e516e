/*
 * Extension helpers that read an item's language only when it implements ILocalizable, and build
 * its editor URL for that language.
 */
using System.Globalization;
using EPiServer;
using EPiServer.Core;
using EPiServer.Editor;

namespace ImageVault.EPiServer.UI.Reports
{
    public static class IContentExtensions
    {
        public static CultureInfo Language(this IContent content)
        {
            var localizable = content as ILocalizable;
            // Non-localizable content gives null, so LanguageName returns null and EditUrl passes
            // a null language name.
            return localizable?.Language;
        }

        public static string LanguageName(this IContent content)
        {
            return content.Language()?.Name;
        }

        public static string EditUrl(this IContent content)
        {
            return PageEditing.GetEditUrlForLanguage(content.ContentLink, content.LanguageName());
        }
    }
}
