using EPiServer.Globalization;
using EPiServer.Personalization;
using EPiServer.Security;
using ImageVault.EPiServer.UI.Common;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace ImageVault.EPiServer.UI
{
    public partial class OnlineCenterMenu : Page
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Default locale used when viewing this integration is the same as the user interface language
            string sLanguage = null;

            // With profiles disabled sLanguage stays null and is passed as such to both SetCulture
            // calls.
            if (EPiServerProfile.Enabled)
            {
                // if we are logged in -> use the language in the profile
                sLanguage = EPiServerProfile.Current.Language;
            }

            // We SHOULD set the locale here because otherwise we will inherit the default language used by
            // EPiServer (EPiServer can't figure that out itself).
            //
            SystemLanguage.Instance.SetCulture(sLanguage);
            UserInterfaceLanguage.Instance.SetCulture(sLanguage);

            // Users with neither admin nor edit access get an empty 401 response; returning here
            // leaves the frame src unset.
            if (!PrincipalInfo.HasAdminAccess && !PrincipalInfo.HasEditAccess)
            {
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Response.Status = "401 Unauthorized";
                return;
            }

            var scriptHelper = new ScriptHelper();
            IvFrame.Attributes["src"] = scriptHelper.GetImageVaultUiUrl("").ToString();
        }
    }
}
