/*
 * Serves the ImageVault TinyMCE plugin files and registers the plugin with the editor. Initialize
 * picks the physical modules folder from the framework's virtual path provider settings, maps a
 * fixed virtual folder onto its tinymceplugin subfolder and stores the script's URL path.
 * ConfigureContainer adds that script as an external plugin with ImageVault settings and a
 * toolbar; its delegate reads the stored path when it runs, so the path must be set by then.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web.Hosting;
using EPiServer.Cms.TinyMce.Core;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using EPiServer.Framework.Configuration;
using System.Collections.Specialized;
using EPiServer.Web.Hosting;
using ImageVault.Client;
using ImageVault.EPiServer.UI.Common;

namespace ImageVault.EPiServer.UI
{
    [ModuleDependency(typeof(TinyMceInitialization))]
    public class ImageVaultTinyMceModule : IConfigurableModule, IInitializableModule
    {
        private string _imagevaultTinyMcePluginPath;
        private string _imagevaultTinyMcePluginFilePath;

        public void Initialize(InitializationEngine context)
        {
            var physicalPath = "[appDataPath]\\Modules";
            // Both providers are found by name ignoring case; ProtectedModules wins over
            // ProtectedAddons, and with neither the placeholder default path stays.
            var addonsDescriptor = EPiServerFrameworkSection.Instance.VirtualPathProviders.Cast<ProviderSettings>().FirstOrDefault(vpp => string.Equals(vpp.Name, "ProtectedAddons", StringComparison.CurrentCultureIgnoreCase));
            var modulesDescriptor = EPiServerFrameworkSection.Instance.VirtualPathProviders.Cast<ProviderSettings>().FirstOrDefault(vpp => string.Equals(vpp.Name, "ProtectedModules", StringComparison.CurrentCultureIgnoreCase));

            if (modulesDescriptor != null)
            {
                physicalPath = modulesDescriptor.Parameters["physicalPath"];
            }
            else if (addonsDescriptor != null)
            {
                physicalPath = addonsDescriptor.Parameters["physicalPath"];
            }
            // With a chosen physical path P, files under ~/util/editor/tinymce/plugins/imagevault/
            // are served from P\ImageVault.EPiServer.UI\tinymceplugin.
            var virtualPathProvider = new VirtualPathNonUnifiedProvider("ImageVault.EPiServer.UI.TinyMcePlugin", new NameValueCollection
            {
                {"virtualPath", "~/util/editor/tinymce/plugins/imagevault/"},
                {"physicalPath", physicalPath + "\\ImageVault.EPiServer.UI\\tinymceplugin"}
            });

            _imagevaultTinyMcePluginPath = "/util/editor/tinymce/plugins/imagevault/";
            // Same folder as the provider's virtual path without the ~, so the script URL is
            // /util/editor/tinymce/plugins/imagevault/imagevault-tinymce.js.
            _imagevaultTinyMcePluginFilePath = _imagevaultTinyMcePluginPath + "imagevault-tinymce.js";

            HostingEnvironment.RegisterVirtualPathProvider(virtualPathProvider);
        }       

        public void Uninitialize(InitializationEngine context) { }

        private readonly string[] _tinyToolbar = new[] { "formatselect | bold italic | epi-link image epi-image-editor epi-personalized-content | imagevault-insert-media imagevault-edit-media | bullist numlist indent outdent | searchreplace fullscreen | help" };

        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            var scriptHelper = new ScriptHelper();

            // Changes the default editor configuration; concatenating with string.Empty turns a
            // null default media URL base into an empty setting, and the width is fixed at 630.
            context.Services.Configure<TinyMceConfiguration>(config =>
                config.Default()
                    .AddExternalPlugin("imagevault", _imagevaultTinyMcePluginFilePath)
                    .AddPlugin("media")
                    .AddSetting("imageVaultBaseUrl", scriptHelper.ImageVaultUrl.ToString())
                    .AddSetting("defaultMediaUrlBase", string.Empty + scriptHelper.DefaultMediaUrlBase)
                    .AddSetting("ensurePublishingSource", ClientFactory.SdkPublishIdentifier)
                    .AddSetting("useIframeProxy", true)
                    .Width(630)
                    .Toolbar(_tinyToolbar)
            );
        }
    }
}
