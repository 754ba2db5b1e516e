/*
 * Razor view engine that searches one location for both views and partial views, so a view named
 * Browser resolves to Browser.cshtml in the add-on's shared views folder, with lookups kept in the
 * default cache.
 */
using System.Web.Mvc;
using ImageVault.Common.Lib.Logging;

namespace ImageVault.EPiServer.UI
{
    public class ImageVaultModuleViewEngine : RazorViewEngine
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(ImageVaultModuleViewEngine));

        public ImageVaultModuleViewEngine()
        {
            var path = "~/modules/_protected/ImageVault.EPiServer.UI/Views/Shared/{0}.cshtml";
            Log.Debug("ImageVaultModuleViewEngine location set to: " + path);
            ViewLocationFormats = new string[] { path };
            PartialViewLocationFormats = ViewLocationFormats;

            ViewLocationCache = new DefaultViewLocationCache();
        }
    }
}
