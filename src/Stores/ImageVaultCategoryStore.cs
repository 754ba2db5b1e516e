/*
 * REST store that returns, as JSON allowed on GET requests, the categories the category service
 * lists for a client created for the current user, passed through without paging or filtering.
 */
using System.Web.Mvc;
using EPiServer.Shell.Services.Rest;
using ImageVault.Client;
using ImageVault.Common.Data;
using ImageVault.Common.Data.Query;
using ImageVault.Common.Services;

namespace ImageVault.EPiServer.UI.Stores
{
    [RestStore("imagevaultcategorystore")]
    public class ImageVaultCategoryStore : RestControllerBase
    {
        [HttpGet]
        public JsonResult Get()
        {
            var client = ClientFactory.GetCurrentUserClient();
            var service = client.CreateChannel<ICategoryService>();
            var items = service.GetCategories();
            
            return new JsonResult
            {
                Data = items,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }
    }
}
