/*
 * Admin menu page that shows the ImageVault client settings and writes edited values back. On
 * first load it fills the text boxes and checkbox from ClientConfigurationSection.Instance, with
 * the secret masked. On postback the save handler copies the fields into the section found in the
 * site's web.config, or else into the shared instance. It then persists that section and redirects
 * to the same URL.
 */
using System;
using System.Configuration;
using System.Web.UI.WebControls;
using ImageVault.Client.Configuration;
using ImageVault.Common.Lib.Reflection;
using EPiServer;
using EPiServer.Core;
using EPiServer.PlugIn;
using EPiServer.Shell.WebForms;

namespace ImageVault.EPiServer.UI.Admin
{
    [GuiPlugIn(
        DisplayName = "ImageVault client config",
        Description = "",
        Area = PlugInArea.AdminMenu | PlugInArea.AdminConfigMenu,
        UrlFromModuleFolder = "Admin/ImageVaultClientConfiguration.aspx",
        LanguagePath = "/imagevault/adminClientConfiguration")]
    public class ImageVaultClientConfiguration : WebFormsBase
    {
        /// <summary>
        /// Masking text shown in the secret box; if it comes back unchanged, the stored secret is
        /// left as is.
        /// </summary>
        private const string DefaultPassword = "************";

        protected Button SaveButton;
        protected TextBox SdkKey;
        protected TextBox SdkSecret;
        protected TextBox IvCoreAddress;
        protected TextBox DefaultMediaUrlBase;
        protected CheckBox EnableClientCache;
        protected TextBox ImageVaultUiUrl;

        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            MasterPageFile = UriSupport.ResolveUrlFromUIBySettings("MasterPages/EPiServerUI.Master");
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Looked up by reflection, so the heading is set only when such a property exists and
            // returns non-null.
            var systemMessageContainer = ReflectionUtil.GetProperty(GetType(), "SystemMessageContainer", this);
            if (systemMessageContainer != null)
            {
                ReflectionUtil.SetProperty(systemMessageContainer.GetType(), "Heading", systemMessageContainer,
                    Translate("/imagevault/adminClientConfiguration/heading"));
            }

            // Hooked on every load, postbacks included, so the click event can reach the handler.
            SaveButton.Click += SaveButton_Click;

            // Fields are filled only on the first request, so a postback keeps what the user
            // typed.
            if (Page.IsPostBack) return;

            var config = ClientConfigurationSection.Instance;
            SdkKey.Text = config.Authentication.SdkIdentity.Key;
            SdkSecret.Text = DefaultPassword;
            IvCoreAddress.Text = config.ImageVaultCore.CurrentAddress;
            DefaultMediaUrlBase.Text = config.DefaultMediaUrlBase;
            EnableClientCache.Checked = config.EnableClientCache;
            ImageVaultUiUrl.Text = config.ImageVaultUiUrl;
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            var configuration = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("~");
            
            //Get the ImageVault client configuration section
            var config = configuration.GetSection("imagevault.client") as ClientConfigurationSection;

            Action save;

            // A section declared in web.config is saved there; otherwise the shared instance is
            // written to its own file in the site root.
            if (config != null)
            {
                save = () => configuration.Save(ConfigurationSaveMode.Minimal);
            }
            else
            {
                config = ClientConfigurationSection.Instance;
                save = () =>
                {
                    var path = Server.MapPath("~/imagevault.client.config");
                    config.SaveToXmlFile(path);
                };
            }
            config.Authentication.SdkIdentity.Key = SdkKey.Text;
            config.ImageVaultCore.Address = IvCoreAddress.Text;
            config.DefaultMediaUrlBase = DefaultMediaUrlBase.Text;
            config.EnableClientCache = EnableClientCache.Checked;
            config.ImageVaultUiUrl = ImageVaultUiUrl.Text;
            if (SdkSecret.Text != DefaultPassword)
            {
                config.Authentication.SdkIdentity.Secret = SdkSecret.Text;
            }

            save();

            // Reloading as a fresh request re-runs the first-load path, so the page shows the
            // saved values.
            Response.Redirect(Request.Url.ToString());
        }
    }
}
