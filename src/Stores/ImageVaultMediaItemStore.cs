/*
 * REST store that looks up one media item by id for the current user and returns a MediaCacheItem
 * with the unformatted image conversion, the original's content type and URL, an optional
 * requested format and the user's role in the item's vault. An unknown id throws
 * ApplicationException instead of returning empty data.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using EPiServer.Shell.Services.Rest;
using ImageVault.Client;
using ImageVault.Client.Query;
using ImageVault.Common.Data;
using ImageVault.Common.Data.Query;
using ImageVault.Common.Services;
using ImageVault.EPiServer.Common;

namespace ImageVault.EPiServer.UI.Stores
{
    [RestStore("imagevaultmediaitemstore")]
    public class ImageVaultMediaItemStore : RestControllerBase
    {
        [HttpGet]
        public JsonResult Get(int id, int? formatId)
        {
            var client = ClientFactory.GetCurrentUserClient();
            var service = client.CreateChannel<IMediaService>();
            // Image and original conversions plus storage information are always requested; a
            // format id adds a thumbnail format with that id.
            var query = new MediaItemQuery
                            {
                                Filter = {Id = {id}},
                                Populate =
                                    {
                                        MediaFormats = { new ImageFormat(), new OriginalFormat() },
                                        StorageInformation = true
                                    }
                            };
            if (formatId.HasValue)
            {
                query.Populate.MediaFormats.Add(new ThumbnailFormat { Id = formatId.Value });
            }

            var mediaItem = service.Find(query).FirstOrDefault();
            if (mediaItem == null)
            {
                throw new ApplicationException("Cannot find MediaItem with id " + id);
            }

            // The vault is loaded only to read the current user's role in it.
            var vault = client.Load<Vault>(mediaItem.VaultId)
               .Include(x => x.CurrentUserRole)
               .Single();
            
            // The image is the first conversion with zero format width and height; First throws
            // when none matches.
            var image = mediaItem.MediaConversions.Cast<Image>().First(f => f != null && f.FormatWidth == 0 && f.FormatHeight == 0);

            var origContentType = "";
            var origUrl = "";
            
            // Without a conversion named Original, content type and URL stay empty strings.
            var origFormat = mediaItem.MediaConversions.FirstOrDefault(c => c.MediaFormatName == "Original");

            if (origFormat != null)
            {
                origContentType = origFormat.ContentType;
                origUrl = origFormat.Url;
            }
            
            Media media = null;
            if (formatId.HasValue)
            {
                // Single throws unless exactly one conversion has the requested format id; with no
                // format id media stays null.
                media = mediaItem.MediaConversions.Single(f => f.MediaFormatId == formatId.Value);
            }
            
            var mc = new MediaCacheItem(mediaItem.Id, mediaItem.VaultId, media, image, origContentType, origUrl)
                         {
                             VaultRole = vault.CurrentUserRole
                         };

            return new JsonResult {Data = mc, JsonRequestBehavior = JsonRequestBehavior.AllowGet};
        }
    }
}
