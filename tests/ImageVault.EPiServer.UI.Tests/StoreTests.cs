/*
 * Integration tests that send HTTP requests to a running site and check the JSON returned by the
 * module's stores. The site object comes from the xUnit "site" collection, so every test in that
 * collection shares one site and its folder. The Ids helper reads the browser store and returns
 * item ids in answer order. It is the basis for the paging, filtering and load checks. The other
 * tests read single JSON answers through Site.Json and check paging headers, category filtering,
 * error bodies, property data, settings and the TinyMCE plugin path.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ImageVault.EPiServer.UI.Tests
{
	/// <summary>
	/// Joining the "site" collection makes xUnit pass the shared Site fixture to the constructor
	/// and keeps these tests from running in parallel with the others in that collection.
	/// </summary>
	[Collection("site")]
	public class StoreTests
	{
		private readonly Site _site;

		public StoreTests(Site site)
		{
			_site = site;
		}

		/// <summary>
		/// Asserts status 200 before parsing, so a failed request reports its status instead of a
		/// JSON parse error. Any range value is passed on to Send.
		/// </summary>
		private int[] Ids(string query, string range = null)
		{
			var answer = _site.Send("GET", Site.Module + "stores/imagevaultbrowserstore/" + query, range: range);
			Assert.Equal(HttpStatusCode.OK, answer.Status);
			return JArray.Parse(answer.Body).Select(i => (int)i["Id"]).ToArray();
		}

		[Fact]
		public void BrowserStorePagesNewestFirstByTheRangeHeader()
		{
			var answer = _site.Send("GET", Site.Module + "stores/imagevaultbrowserstore/?query=", range: "items=0-1");
			var items = JArray.Parse(answer.Body);

			// The first page, items 0-1, holds ids 9 and 7, newest first.
			Assert.Equal(new[] { 9, 7 }, items.Select(i => (int)i["Id"]));
			Assert.Equal("items 0-1/27", answer.Response.Content.Headers.GetValues("Content-Range").Single());
			Assert.Equal(70, (int)items[0]["Thumbnail"]["FormatWidth"]);
			Assert.EndsWith("/publishedmedia/9/1/portrait.jpg", (string)items[0]["OriginalItem"]["Url"]);
			var last = _site.Send("GET", Site.Module + "stores/imagevaultbrowserstore/?query=", range: "items=2-3");
			Assert.Equal("items 2-3/4", last.Response.Content.Headers.GetValues("Content-Range").Single());
			// The next page continues the order with 5 and 3, giving 9, 7, 5, 3 overall.
			Assert.Equal(new[] { 5, 3 }, Ids("?query=", "items=2-3"));
			// Sends 200 requests, at most 16 at once. Ids asserts OK on each one, so any failure
			// under concurrent load fails the test.
			Parallel.For(0, 200, new ParallelOptions { MaxDegreeOfParallelism = 16 }, i => Ids("?query="));
			Assert.Contains("checked=\"checked\"", _site.Send("GET", PageTests.Admin, "admin").Body);
		}

		[Fact]
		public void BrowserStoreSearchesTextAndNarrowsToAllGivenCategories()
		{
			Assert.Equal(new[] { 7 }, Ids("?query=harbour"));
			Assert.Equal(new[] { 5 }, Ids("?query=pine"));
			// Category 2 alone matches media 7 and 3.
			Assert.Equal(new[] { 7, 3 }, Ids("?categories=2"));
			// Adding category 1 narrows the result to media 3, so an item must carry every given
			// category, not just one of them.
			Assert.Equal(new[] { 3 }, Ids("?query=&categories=1&categories=2"));
		}

		[Fact]
		public void BrowserStoreAnswersAMalformedRangeWithAJsonError()
		{
			// Non-numeric bounds make the range unreadable. As RuleTests shows, reading it throws
			// FormatException.
			var answer = _site.Send("GET", Site.Module + "stores/imagevaultbrowserstore/?query=", range: "items=a-b");

			// The failure comes back as status 500 with a JSON body naming the exception type,
			// rather than as an HTML error page.
			Assert.Equal(HttpStatusCode.InternalServerError, answer.Status);
			var error = JObject.Parse(answer.Body);
			Assert.True((bool)error["isException"]);
			Assert.Equal("System.FormatException", (string)error["type"]);
		}

		[Fact]
		public void CategoryStoreListsTheCategories()
		{
			Assert.Equal(new[] { "Nature", "City" }, _site.Json("imagevaultcategorystore/").Select(c => (string)c["Name"]));
		}

		[Fact]
		public void MediaItemStoreGivesTheItemWithItsImageOriginalFormatAndRole()
		{
			var item = _site.Json("imagevaultmediaitemstore/?id=3&formatId=10");

			Assert.Equal((3, 1), ((int)item["Id"], (int)item["VaultId"]));
			Assert.Equal(0, (int)item["Image"]["FormatWidth"]);
			Assert.Equal("image/jpeg", (string)item["OriginalContentType"]);
			// The original URL uses format 1 in its path, while the Media URL uses the requested
			// format 10.
			Assert.EndsWith("/publishedmedia/3/1/sunset.jpg", (string)item["OriginalUrl"]);
			Assert.EndsWith("/publishedmedia/3/10/sunset.jpg", (string)item["Media"]["Url"]);
			Assert.Equal("Contributor", (string)item["VaultRole"]);
			// An unknown id answers 500.
			Assert.Equal(HttpStatusCode.InternalServerError, _site.Send("GET", Site.Module + "stores/imagevaultmediaitemstore/?id=99").Status);
		}

		[Fact]
		public void MediaPropertyDataStoreGivesThumbnailReferenceAndSettings()
		{
			var image = _site.Json("imagevaultmediapropertydatastore/?contextId=5&propertyName=Image");
			Assert.Equal(200, (int)image["Settings"]["Width"]);
			Assert.Equal(150, (int)image["Effects"][0]["Height"]);
			Assert.EndsWith($"/publishedmedia/3/{image["FormatId"]}/sunset.jpg", (string)image["Url"]);
			// MediaReference is a JSON string holding the media id, not a nested object.
			Assert.Equal("{\"Id\":3}", (string)image["MediaReference"]);

			// A dotted property name reaches the Image property inside the Teaser block, which has
			// its own settings and media.
			var inBlock = _site.Json("imagevaultmediapropertydatastore/?contextId=5&propertyName=Teaser.Image");
			Assert.Equal(120, (int)inBlock["Settings"]["Width"]);
			Assert.Equal("{\"Id\":9}", (string)inBlock["MediaReference"]);

			// In create mode there is no saved content, so the answer uses the default thumbnail
			// and an empty reference. FormatId still equals the one returned for the saved page.
			var created = _site.Json("imagevaultmediapropertydatastore/?contextId=&propertyName=Image&mode=create&modelType=ArticlePage");
			Assert.Equal((int)image["FormatId"], (int)created["FormatId"]);
			Assert.EndsWith("/ClientResources/Common/Images/defaultthumbnail.png", (string)created["Url"]);
			Assert.Equal("", (string)created["MediaReference"]);
		}

		[Fact]
		public void MediaListPropertyDataStoreGivesThumbnailsAndTheDefaultThumbnail()
		{
			var gallery = _site.Json("imagevaultmedialistpropertydatastore/?contextId=6&propertyName=Gallery");

			// Only file names are compared. Their order, forest then sunset, follows the reference
			// list [5, 3].
			Assert.Equal(new[] { "forest.png", "sunset.jpg" }, gallery["Url"].Select(u => ((string)u).Split('/').Last()));
			Assert.Equal("[{\"Id\":5},{\"Id\":3}]", (string)gallery["MediaReference"]);
			Assert.Equal(80, (int)gallery["Settings"]["Height"]);
			Assert.EndsWith("/ClientResources/Common/Images/defaultthumbnail.png", (string)gallery["DefaultThumbnailUrl"]);
		}

		[Fact]
		public void CommonSettingsStoreGivesTheDialogUrlTextsAndClientUrls()
		{
			var settings = _site.Json("imagevaultpropertymediacommonsettingsstore/");

			Assert.Equal("http://127.0.0.1:8080/imagevault/?uiLang=en&publishingSource=example-site", (string)settings["ImageVaultDialogUrl"]);
			Assert.Equal("Remove the media from the property?", (string)settings["ClearConfirmText"]);
			Assert.Equal("http://127.0.0.1:8080/publishedmedia", (string)settings["DefaultClientConfigurationDocumentType"]);
			Assert.Equal("example-site", (string)settings["ClientPublishIdentifier"]);
			Assert.Equal("Cancel", (string)settings["EditorSettings"]["EditorCancelButtonText"]);
		}

		[Fact]
		public void TinyMcePluginFolderIsServedUnderTheEditorPath()
		{
			// Writes a plugin file into the site's module folder and then requests it through the
			// editor path. This shows that the path is served from that folder. The file stays in
			// the shared site folder after the test.
			var folder = Path.Combine(_site.Folder, "modules/_protected/ImageVault.EPiServer.UI/tinymceplugin");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "imagevault-tinymce.js"), "// plugin");

			Assert.Equal("// plugin", _site.Send("GET", "/util/editor/tinymce/plugins/imagevault/imagevault-tinymce.js").Body);
		}
	}
}
