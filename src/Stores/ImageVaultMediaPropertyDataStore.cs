/*
 * REST store that returns the editing data for one single-media property: thumbnail format id and
 * effects, rendered thumbnail output, the reference as a string and the property settings.
 * InitializeStore in the base class locates the property and records any error in LastError.
 */
using EPiServer.ServiceLocation;
using System.Web.Mvc;
using EPiServer.Core;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.Services.Rest;
using ImageVault.Common.Data;
using ImageVault.EPiServer.Common;
using ImageVault.EPiServer.UI.Common;

namespace ImageVault.EPiServer.UI.Stores
{
    [RestStore("imagevaultmediapropertydatastore")]
    public class ImageVaultMediaPropertyDataStore : ImageVaultPropertyDataStoreBase<PropertyMedia>
    {
        [HttpGet]
        public JsonResult Get(string contextId, string propertyName, string mode, string modelType)
        {
            InitializeStore(contextId, propertyName, mode, modelType);

            // With a recorded error, the error itself becomes the JSON response.
            if (LastError != null)
            {
                return new JsonResult { Data = LastError, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }

            var mediaPropertyControl = (PropertyMediaControl<MediaReference>)ServiceLocator.Current.GetInstance<IPropertyControlFactory>().CreatePropertyControl(IvProperty);
            var data = IvProperty.Value as MediaReference;

            mediaPropertyControl.CurrentSettings = PropertySettings;
            var tempFormat = mediaPropertyControl.ThumbnailFormatUtil.GetThumbnailFormat(settings: mediaPropertyControl.CurrentSettings);

            // Settings without a format id, shown by 0, fall back to a format built from their
            // effects.
            if (tempFormat.Id == 0)
            {
                tempFormat = MediaFormatUtil.GetThumbnailFormatWithEffects(tempFormat.Effects);
            }

            var scriptHelper = new ScriptHelper();
            
            // The reference goes by ref, so MediaReference below is taken after RenderThumbnails
            // may have replaced it; a null reference turns into an empty string.
            var url = mediaPropertyControl.RenderThumbnails(ref data, scriptHelper.EPiServerCommonPath);

            var res = new
                {
                    FormatId = tempFormat.Id,
                    Effects = tempFormat.Effects,
                    Url = url,
                    MediaReference = data + "",
                    Settings = PropertySettings
                };

            return new JsonResult
            {
                Data = res,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }

        
    }
}
