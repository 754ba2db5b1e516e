/*
 * REST store that gives the editing UI what it needs to show one media-list property, located by
 * context id, property name, mode and model type: thumbnail format id and effects, rendered
 * thumbnail output, the list as a string, a default thumbnail URL and the property settings.
 * Lookup and error capture happen in the base class's InitializeStore.
 */
using EPiServer.ServiceLocation;
using ImageVault.EPiServer.Common;
using System.Web.Mvc;
using EPiServer.Core;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.Services.Rest;
using ImageVault.EPiServer.UI.Common;

namespace ImageVault.EPiServer.UI.Stores
{
    [RestStore("imagevaultmedialistpropertydatastore")]
    public class ImageVaultMediaListPropertyDataStore : ImageVaultPropertyDataStoreBase<PropertyMediaList>
    {
        [HttpGet]
        public JsonResult Get(string contextId, string propertyName, string mode, string modelType)
        {
            InitializeStore(contextId, propertyName, mode, modelType);

            // A setup error is sent back as the JSON body in place of property data.
            if (LastError != null)
            {
                return new JsonResult { Data = LastError, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }

            var mediaPropertyControl = (PropertyMediaListControl<MediaReference>)ServiceLocator.Current.GetInstance<IPropertyControlFactory>().CreatePropertyControl(IvProperty);
            var data = IvProperty.Value as MediaReferenceList<MediaReference>;

            mediaPropertyControl.CurrentSettings = PropertySettings;
            var tempFormat = mediaPropertyControl.ThumbnailFormatUtil.GetThumbnailFormat(settings: mediaPropertyControl.CurrentSettings);

            // A format id of 0 from the settings is replaced by a format obtained from its
            // effects.
            if (tempFormat.Id == 0)
            {
                tempFormat = MediaFormatUtil.GetThumbnailFormatWithEffects(tempFormat.Effects);
            }

            var scriptHelper = new ScriptHelper();
            // data is passed by ref, so the string form below reflects whatever RenderThumbnails
            // leaves in it.
            var url = mediaPropertyControl.RenderThumbnails(ref data, scriptHelper.EPiServerCommonPath);
            var defaultThumbnailUrl = mediaPropertyControl.GetDefaultThumbnailUrl(scriptHelper.EPiServerCommonPath);

            // Appending an empty string to data yields an empty string, not null, when the list is
            // null.
            var res = new
            {
                FormatId = tempFormat.Id,
                Effects = tempFormat.Effects,
                Url = url,
                MediaReference = data + "",
                DefaultThumbnailUrl = defaultThumbnailUrl,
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
