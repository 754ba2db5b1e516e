/*
 * HTTP tests against the running example site, shared with other classes through the "site"
 * collection. They check access to the ImageVault menu page, the media usage report (direct link,
 * form search, paging, sorting) and the client configuration admin page. The expected rows and
 * counts come from the example site's data; for example, media 3 is used in seven places when the
 * wastebasket and old versions are searched. The admin test rewrites the site's Web.config and
 * writes it back at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace ImageVault.EPiServer.UI.Tests
{
	[Collection("site")]
	public class PageTests
	{
		private const string Report = Site.Module + "Reports/MediaUsageReport.aspx";
		internal const string Admin = Site.Module + "Admin/ImageVaultClientConfiguration.aspx";
		private readonly Site _site;

		public PageTests(Site site)
		{
			_site = site;
		}

		/// <summary>
		/// Gives "name/status" for each table row whose first cell is a link. A row whose first
		/// cell links "Start" and whose second cell reads "Published" gives "Start/Published".
		/// </summary>
		private static string[] Rows(string page)
		{
			return Regex.Matches(page, "<tr>\\s*<td><a [^>]*>([^<]*)</a></td><td>([^<]*)</td>").Cast<Match>().Select(m => m.Groups[1].Value + "/" + m.Groups[2].Value).ToArray();
		}

		[Fact]
		public void OnlineCenterMenuFramesImageVaultForEditorsAndAdminsOnly()
		{
			foreach (var user in new[] { "editor", "admin" })
			{
				var page = _site.Send("GET", Site.Module + "OnlineCenterMenu.aspx", user);
				Assert.Equal(HttpStatusCode.OK, page.Status);
				Assert.Contains("src=\"http://127.0.0.1:8080/imagevault/\"", page.Body);
			}
			// Without a user, no Authorization header is sent, and the page must answer 401.
			Assert.Equal(HttpStatusCode.Unauthorized, _site.Send("GET", Site.Module + "OnlineCenterMenu.aspx").Status);
		}

		[Fact]
		public void ReportFromADirectLinkShowsAllContentThatUsesTheMedia()
		{
			var page = _site.Send("GET", Report + "?mediaItemId=3&searchWasteBasket=true&searchHistoricalVersions=true", "editor").Body;

			// Seven hits, but only five rows are listed, so the grid shows five per page;
			// ReportPagesAndSortsItsRows reads the other two on page 2.
			Assert.Contains("Number of hits: 7", page);
			Assert.Equal(new[] { "Start/Published", "Start (sv)/Published", "News/Unpublished", "Removed/In wastebasket", "Shared teaser/Block" }, Rows(page));
			Assert.Contains("epi.cms.contentdata:///10_101&amp;viewsetting=viewlanguage:///en", page);
			// An en-GB Accept-Language makes the report format its dates day first.
			var dayFirst = _site.Send("GET", Report + "?mediaItemId=3", "editor", language: "en-GB").Body;
			Assert.Contains("<td>20/11/2026 14:00:00</td>", dayFirst);
		}

		[Fact]
		public void ReportSearchesTheGivenIdsAndPassesOverTextThatIsNoNumber()
		{
			var form = _site.Send("GET", Report, "editor").Body;
			Assert.Matches("<option [^>]*value=\"-1\">All languages</option>\\s*<option value=\"1\">English</option>", form);
			Assert.Contains("value=\"Show report\"", form);

			// The text "x" is passed over, and ids 3 and 7 are searched without the wastebasket
			// and old-version options of the direct link, giving five hits.
			var both = _site.PostBack(Report, form, "editor", "ctl00$MainRegion$selectMediaID", "3,7,x", "ctl00$MainRegion$buttonShowReport", "Show report").Body;
			Assert.Contains("Number of hits: 5", both);
			Assert.Contains("Contact/Published", Rows(both));
			var none = _site.PostBack(Report, form, "editor", "ctl00$MainRegion$selectMediaID", "99", "ctl00$MainRegion$buttonShowReport", "Show report").Body;
			Assert.Contains("Number of hits: 0", none);
		}

		[Fact]
		public void ReportPagesAndSortsItsRows()
		{
			var page = _site.Send("GET", Report + "?mediaItemId=3&searchWasteBasket=true&searchHistoricalVersions=true", "editor").Body;

			// Emulates the grid's paging and sorting links through __EVENTTARGET and
			// __EVENTARGUMENT. Both posts start from the same first page, so the sort is applied
			// to the unpaged report, not to page 2.
			var second = _site.PostBack(Report, page, "editor", "__EVENTTARGET", "ctl00$MainRegion$reportGrid", "__EVENTARGUMENT", "Page$2").Body;
			Assert.Equal(new[] { "News/Old version", "About/Old version" }, Rows(second));
			var sorted = _site.PostBack(Report, page, "editor", "__EVENTTARGET", "ctl00$MainRegion$reportGrid", "__EVENTARGUMENT", "Sort$Status").Body;
			Assert.Equal(new[] { "Shared teaser/Block", "Removed/In wastebasket", "News/Old version", "About/Old version", "Start/Published" }, Rows(sorted));
		}

		/// <summary>Writes the site config, as an admin does by hand, and waits till the server has restarted on it.</summary>
		private string AdminPage(string webConfig, string text, string expected, bool present)
		{
			// Counts the site log's "Change: Web.config" lines; a new one shows that the server
			// has noticed the write.
			Func<int> changes = () => Regex.Matches(File.ReadAllText(_site.Folder + ".log"), "Change: Web.config").Count;
			var before = changes();
			File.WriteAllText(webConfig, text);
			// the page shows the change before the restart, and requests sent while the old application unloads go unanswered
			for (var i = 0; i < 240 && changes() == before; i++)
			{
				System.Threading.Thread.Sleep(500);
			}
			var page = _site.Send("GET", Admin, "admin").Body;
			// Then reloads the page until the expected text's presence equals present and the Save
			// button is shown, for up to another 2 minutes. On timeout the last page is returned
			// anyway, and the caller's asserts fail on it.
			for (var i = 0; i < 240 && (page.Contains(expected) != present || !page.Contains("SaveButton")); i++)
			{
				System.Threading.Thread.Sleep(500);
				page = _site.Send("GET", Admin, "admin").Body;
			}
			return page;
		}

		[Fact]
		public void AdminPageSavesTheChangedSettingsToTheClientConfigFileOrTheSiteConfig()
		{
			var webConfig = Path.Combine(_site.Folder, "Web.config");
			var file = Path.Combine(_site.Folder, "imagevault.client.config");
			var original = File.ReadAllText(webConfig);
			// Removes both the imagevault.client element and its section declaration from
			// Web.config. The site then has no client settings there, and the page must stop
			// showing the example key.
			var page = AdminPage(webConfig, Regex.Replace(Regex.Replace(original, "<imagevault.client .*</imagevault.client>", "", RegexOptions.Singleline), "<section name=\"imagevault.client\"[^>]*>", ""), "example-site", false);
			var posted = _site.PostBack(Admin, page, "admin", "ctl00$MainRegion$SdkKey", "file-key", "ctl00$MainRegion$SdkSecret", "s3cret", "ctl00$MainRegion$SaveButton", "Save");
			// A successful save answers 302 Found, which Send does not follow.
			Assert.Equal(HttpStatusCode.Found, posted.Status);
			Assert.Contains("key=\"file-key\" secret=\"s3cret\"", File.ReadAllText(file));
			Assert.Contains("value=\"file-key\"", _site.Send("GET", Admin, "admin").Body);
			// The file is deleted before Web.config is restored, so the second half checks that a
			// save goes back into Web.config and creates no file (asserted at the end).
			File.Delete(file);

			page = AdminPage(webConfig, original, "value=\"example-site\"", true);
			// The stored secret is shown masked. Posting the mask back unchanged must keep the
			// stored secret, as the check of Web.config after saving shows.
			Assert.Contains("value=\"************\"", page);
			Assert.Contains("value=\"http://127.0.0.1:8080/publishedmedia\"", page);
			var saved = _site.PostBack(Admin, page, "admin", "ctl00$MainRegion$SdkKey", "example-site", "ctl00$MainRegion$SdkSecret", "************",
				"ctl00$MainRegion$IvCoreAddress", "http://127.0.0.1:8080/imagevault/core2/", "ctl00$MainRegion$DefaultMediaUrlBase", "http://127.0.0.1:8080/publishedmedia",
				"ctl00$MainRegion$EnableClientCache", "on", "ctl00$MainRegion$ImageVaultUiUrl", "http://127.0.0.1:8080/imagevault/", "ctl00$MainRegion$SaveButton", "Save");
			Assert.Equal(HttpStatusCode.Found, saved.Status);
			// The new Core address shows on the reloaded page and is written into Web.config.
			Assert.Contains("value=\"http://127.0.0.1:8080/imagevault/core2/\"", _site.Send("GET", Admin, "admin").Body);
			var config = File.ReadAllText(webConfig);
			Assert.Contains("address=\"http://127.0.0.1:8080/imagevault/core2/\"", config);
			Assert.Contains("secret=\"example-secret\"", config);
			Assert.False(File.Exists(file));
		}
	}
}
