/*
 * Initialization module that, after the CMS initialization module has run, appends a Razor view
 * engine for this add-on's views to the MVC engine list; uninitialize and preload do nothing.
 */
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Web;
using System.Web.Mvc;
using ImageVault.Common.Lib.Logging;

namespace ImageVault.EPiServer.UI
{
    [InitializableModule]
    [ModuleDependency(typeof(InitializationModule))]
    public class ImageVaultAddOnModule : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
            var ivViewEngine = new ImageVaultModuleViewEngine();
            ViewEngines.Engines.Add(ivViewEngine);
        }

        public void Uninitialize(InitializationEngine context)
        {
        }

        public void Preload(string[] parameters)
        {
        }
    }
}
