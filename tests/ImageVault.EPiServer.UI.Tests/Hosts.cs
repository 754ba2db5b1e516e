/*
 * Test fixtures for the UI tests, in two parts. Host prepares this process once, from its static
 * constructor, and then runs the EPiServer initialization engine, for tests that call the add-on
 * in-process. Site starts the example site as a child process and waits until a module store
 * answers 200. It then offers HTTP helpers: Send, Json, and PostBack, which resends an ASP.NET
 * form. SiteCollection makes xUnit share one Site across every class in the "site" collection.
 * Test parallelization is turned off for the whole assembly, so these tests never run at the same
 * time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using EPiServer.Framework.Initialization;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImageVault.EPiServer.UI.Tests
{
	/// <summary>The host in this process: the stand-in's engine started once, over the example site's data.</summary>
	public static class Host
	{
		static Host()
		{
			// the application's virtual path, as in the web app's domain, lets the modules register their virtual path providers
			AppDomain.CurrentDomain.SetData(".appVPath", "/");
			// the add-on's assembly is loaded, as the web host loads those in bin
			typeof(ImageVaultAddOnModule).Assembly.GetTypes();
			// the client settings of the example site, where the client reads them outside a web site
			var folder = AppDomain.CurrentDomain.BaseDirectory;
			// Copies the imagevault.client element of the output folder's Web.config to
			// imagevault.client.config. Outside a web host, ClientConfigurationSection.Instance
			// finds no site config and reads that file instead. If Web.config has no such element,
			// Element gives null, this line throws, and the type initializer of Host fails for
			// every test.
			System.Xml.Linq.XDocument.Load(Path.Combine(folder, "Web.config")).Root.Element("imagevault.client").Save(Path.Combine(folder, "imagevault.client.config"));
			// Runs after the file is written, so anything that reads the client settings during
			// initialization finds them.
			new InitializationEngine().Initialize();
		}

		/// <summary>
		/// Has no body. Calling it makes the runtime run the static constructor first. Each test
		/// class that calls it gets the initialized engine, but initialization happens only once
		/// per process.
		/// </summary>
		public static void Start()
		{
		}
	}

	/// <summary>The example site as its users run it: example/run, fastcgi-mono-server4 behind nginx on 127.0.0.1.</summary>
	public sealed class Site : IDisposable
	{
		public const string Module = "/modules/_protected/ImageVault.EPiServer.UI/";
		private readonly Process _run;
		private readonly string _url;

		public Site()
		{
			// TEST_PORT overrides the default port 18080. The example site is started with the
			// same port through PORT.
			var port = Environment.GetEnvironmentVariable("TEST_PORT") ?? "18080";
			_url = "http://127.0.0.1:" + port;
			Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site");
			var root = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the bin folder until a folder holds example/run. TrimEnd is needed
			// because BaseDirectory ends in '/', and GetDirectoryName("/a/b/") gives "/a/b" rather
			// than "/a". If no ancestor has the script, GetDirectoryName reaches null and
			// Path.Combine throws.
			while (!File.Exists(Path.Combine(root, "example", "run")))
			{
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			}
			// exec replaces bash with the script, so _run.Id is the script's own process id, which
			// Dispose signals. The output goes to $SITE.log, that is Folder + ".log", which the
			// start-up error and AdminPage read.
			var info = new ProcessStartInfo("bash", "-c 'exec example/run > \"$SITE.log\" 2>&1'") { UseShellExecute = false, WorkingDirectory = root };
			// The child is started without the MSBUILD-prefixed variables of the test runner's
			// environment.
			foreach (var name in info.EnvironmentVariables.Keys.Cast<string>().Where(k => k.StartsWith("MSBUILD", StringComparison.OrdinalIgnoreCase)).ToList())
			{
				info.EnvironmentVariables.Remove(name);
			}
			info.EnvironmentVariables["PORT"] = port;
			info.EnvironmentVariables["SITE"] = Folder;
			_run = Process.Start(info);
			// Polls once a second. Send reports status 0 while nothing listens yet, so a slow
			// start just loops. The loop gives up with the log text if the script exits or ten
			// minutes pass.
			for (var started = DateTime.Now; Send("GET", Module + "stores/imagevaultcategorystore/").Status != HttpStatusCode.OK;)
			{
				if (_run.HasExited || DateTime.Now - started > TimeSpan.FromMinutes(10))
				{
					throw new InvalidOperationException("The example site did not start: " + File.ReadAllText(Folder + ".log"));
				}
				System.Threading.Thread.Sleep(1000);
			}
		}

		public string Folder { get; }

		/// <summary>
		/// A new client per call, with redirects not followed, so a post that redirects shows up as
		/// 302 Found. A user is sent as Basic auth with an empty password: "editor" is encoded as
		/// "editor:". If SendAsync fails, for example when the connection is refused or times out,
		/// the result is (0, null, null) rather than an exception.
		/// </summary>
		public (HttpStatusCode Status, HttpResponseMessage Response, string Body) Send(string method, string path, string user = null, IDictionary<string, string> form = null, string range = null, string language = null)
		{
			using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromMinutes(3) })
			{
				var request = new HttpRequestMessage(new HttpMethod(method), _url + path);
				if (user != null)
				{
					request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":")));
				}
				if (range != null)
				{
					request.Headers.TryAddWithoutValidation("Range", range);
				}
				if (language != null)
				{
					request.Headers.AcceptLanguage.ParseAdd(language);
				}
				if (form != null)
				{
					request.Content = new FormUrlEncodedContent(form);
				}
				try
				{
					var response = client.SendAsync(request).Result;
					return (response.StatusCode, response, response.Content.ReadAsStringAsync().Result);
				}
				catch (AggregateException)
				{
					return (0, null, null);
				}
			}
		}

		/// <summary>
		/// Fails the calling test unless the store answers 200, then parses the body as JSON.
		/// </summary>
		public JToken Json(string store)
		{
			var answer = Send("GET", Module + "stores/" + store);
			Assert.Equal(HttpStatusCode.OK, answer.Status);
			return JToken.Parse(answer.Body);
		}

		/// <summary>Posts the page's form back, with its hidden fields, as the browser does.</summary>
		public (HttpStatusCode Status, HttpResponseMessage Response, string Body) PostBack(string path, string page, string user, params string[] fields)
		{
			// Collects hidden inputs to resend, such as view state. The pattern only matches
			// inputs written with type first and then name. Duplicate names make ToDictionary
			// throw.
			var form = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\"").Cast<Match>()
				.ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
			// fields holds name/value pairs that override or add form entries. An odd count throws
			// IndexOutOfRangeException on the last name.
			for (var i = 0; i < fields.Length; i += 2)
			{
				form[fields[i]] = fields[i + 1];
			}
			return Send("POST", path, user, form);
		}

		public void Dispose()
		{
			// Sends TERM to the script's process (see the exec above), then waits up to ten
			// seconds for it to exit.
			Process.Start("kill", "-TERM " + _run.Id).WaitForExit();
			_run.WaitForExit(10000);
		}
	}

	/// <summary>
	/// xUnit creates one Site for all classes marked [Collection("site")] and disposes it after the
	/// last of them.
	/// </summary>
	[CollectionDefinition("site")]
	public class SiteCollection : ICollectionFixture<Site>
	{
	}
}
