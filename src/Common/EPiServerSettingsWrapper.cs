/*
 * Exposes the current site definition's URL through IEPiServerSettings, using one shared instance
 * behind a private constructor.
 */
using System;
using EPiServer.Web;
using ImageVault.EPiServer.Common.Helpers;

namespace ImageVault.EPiServer.UI.Common
{
    internal class EPiServerSettingsWrapper : IEPiServerSettings
    {
        public static readonly EPiServerSettingsWrapper Instance = new EPiServerSettingsWrapper();

        public Uri SiteUrl => SiteDefinition.Current.SiteUrl;

        private EPiServerSettingsWrapper()
        {
        }
    }
}
