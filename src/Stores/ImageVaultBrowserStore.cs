/*
 * REST store that pages through a search of the current user's media, newest first, optionally
 * filtered by category ids. The requested item range comes in as an IvItemRange, one item beyond
 * the page is fetched to learn whether more exist, and the rewritten range goes back as a
 * Content-Range header next to the JSON list.
 */
using EPiServer.Shell.Services.Rest;
using ImageVault.Client;
using ImageVault.Client.Descriptors.Effects;
using ImageVault.Client.Query;
using ImageVault.Common.Data;
using ImageVault.Common.Lib.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using ImageVault.Client.Configuration;
using ImageVault.Common.Data.Web;
using Newtonsoft.Json;

namespace ImageVault.EPiServer.UI.Stores
{
    [RestStore("imagevaultbrowserstore")]
    public class ImageVaultBrowserStore : RestControllerBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImageVaultBrowserStore));
        private static readonly object ClientCacheLock = new object();

        [HttpGet]
        [ConvertExceptionToJson]
        public JsonResult Get(string query, int[] categories, IvItemRange range)
        {
            // Missing bounds fall back to 0 and 24; End is inclusive, which is why take adds one.
            var start = range.Start ?? 0;
            var end = range.End ?? 24;
            var client = ClientFactory.GetCurrentUserClient();
            var take = end - start + 1; //When I take 25, skip 0
            // Only metadata whose definition type value is 2 is loaded with each result.
            var items = client.Query<SearchResultViewModel>()
                              .Include(sr => sr.Metadata.Where(md => (int)md.DefinitionType == 2))
                              ;

            if (categories != null && categories.Length > 0)
            {
                items = items.Where(x => x.Categories.ContainsAll(categories));
            }

            Log.Debug("Get " + query + " skip: " + start + " Take:" + take);

            List<SearchResultViewModel> searchResult;
            // EnableClientCache is process-wide, so it is turned off under a static lock and
            // restored in finally even when the search throws; concurrent searches therefore run
            // one at a time.
            lock (ClientCacheLock)
            {
                var enableClientCache = ClientConfigurationSection.Instance.EnableClientCache;
                try
                {
                    ClientConfigurationSection.Instance.EnableClientCache = false;
                    // Take(take + 1) fetches one extra result whose presence signals a further
                    // page.
                    searchResult = items
                        .SearchFor(query)
                        .OrderByDescending(x => x.DateAdded)
                        .Skip(start)
                        .Take(take + 1)
                        .ToList();
                }
                finally
                {
                    ClientConfigurationSection.Instance.EnableClientCache = enableClientCache;
                }
            }

            // Example: start 0, end 24 fetches up to 26; with 26 back the extra is dropped, End is
            // 24 and Total 50; with 10 back End is 9 and Total 10; with none End is -1 and Total
            // 0.
            var actualTake = start + searchResult.Count - 1;
            var total = actualTake + 1;

            if (searchResult.Count > take)
            {
                searchResult.Remove(searchResult.Last()); // Remove the NumberOfItemsToFetch + 1 element if returned. (We do that to know if there are more pages)
                actualTake--;
                total = actualTake + 26;
            }

            range.Start = start;
            range.Total = total;
            range.End = actualTake;

            range.AddHeaderTo(HttpContext.Response);

            Log.Debug(string.Format("Range: {0}-{1}/{2}", range.Start ?? 0, range.End ?? 0, range.Total ?? 0));

            return new JsonResult
                {
                    Data = searchResult,
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
        }
    }


    public class SearchResultViewModel : MediaItem
    {
        [ResizeEffect(1, Width = 70, Height = 70, ResizeMode = ResizeMode.ScaleToFill)]
        [JsonProperty("Thumbnail")]
        public Thumbnail Thumbnail { get; set; }

        [JsonProperty("OriginalItem")]
        public Media OriginalItem { get; set; }
    }
}
