/*
 * In-process tests of what the add-on registers on the initialized host. They cover the MVC view
 * engine, the TinyMCE settings, the editor descriptors for page and block properties and their
 * error path, the menu item's availability by role, an SDK query of DisplayMediaItem, and the JSON
 * converters for media references. They read the example site's data and client settings, as Host
 * loads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Web.Mvc;
using EPiServer;
using EPiServer.Cms.TinyMce.Core;
using EPiServer.Core;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Navigation;
using EPiServer.Shell.ObjectEditing;
using ImageVault.Client;
using ImageVault.EPiServer.UI.EditorDescriptor;
using Newtonsoft.Json;
using Xunit;

namespace ImageVault.EPiServer.UI.Tests
{
	public class ModuleTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so this call repeats; Host's static
		/// constructor still runs only once.
		/// </summary>
		public ModuleTests()
		{
			Host.Start();
		}

		[Fact]
		public void AddOnModuleAddsTheViewEngineOfTheModuleFolder()
		{
			var engine = ViewEngines.Engines.OfType<ImageVaultModuleViewEngine>().Single();

			// Views are looked up only in the module's Views/Shared folder, and partial views use
			// the same single location.
			Assert.Equal(new[] { "~/modules/_protected/ImageVault.EPiServer.UI/Views/Shared/{0}.cshtml" }, engine.ViewLocationFormats);
			Assert.Equal(engine.ViewLocationFormats, engine.PartialViewLocationFormats);
		}

		[Fact]
		public void TinyMceModuleAddsThePluginAndTheClientSettings()
		{
			var settings = ServiceLocator.Current.GetInstance<TinyMceConfiguration>().Default().Settings;

			Assert.Equal("/util/editor/tinymce/plugins/imagevault/imagevault-tinymce.js", ((Dictionary<string, string>)settings["external_plugins"])["imagevault"]);
			Assert.Contains("media", (List<string>)settings["plugins"]);
			// These three values match what the admin page shows for the example site's client
			// settings. The UI URL, the media URL base and the SDK key (used as the publishing
			// source) reach the editor through the TinyMCE settings.
			Assert.Equal("http://127.0.0.1:8080/imagevault/", settings["imageVaultBaseUrl"]);
			Assert.Equal("http://127.0.0.1:8080/publishedmedia", settings["defaultMediaUrlBase"]);
			Assert.Equal("example-site", settings["ensurePublishingSource"]);
			Assert.Equal(true, settings["useIframeProxy"]);
			Assert.Equal(630, settings["width"]);
			Assert.Contains("imagevault-insert-media imagevault-edit-media", ((string[])settings["toolbar"]).Single());
		}

		[Fact]
		public void EditorDescriptorsSetTheMetadataOfMediaPropertiesInPagesAndBlocks()
		{
			// Content 5 is an ArticlePage in the example data, as the context_parentType assertion
			// shows.
			var page = ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(new ContentReference(5));

			var metadata = ExtendedMetadata.Create(page);

			var image = metadata.Properties.Single(p => p.PropertyName == "Image");
			Assert.Equal("imagevault/editors/PropertyMediaSelector", image.ClientEditingClass);
			Assert.Equal("ImageVaultMedia", image.AdditionalValues["DropTargetType"]);
			Assert.Equal("Image", image.EditorConfiguration["fullName"]);
			Assert.Equal("Image", image.OverlayConfiguration["fullName"]);
			Assert.Equal("imagevault/editors/PropertyMediaOverlaySelector", image.OverlayConfiguration["customType"]);
			Assert.Equal("imagevault/editors/PropertyMediaOverlaySelector", image.CustomEditorSettings["overlayType"]);
			Assert.Equal("ArticlePage", image.EditorConfiguration["context_parentType"]);
			Assert.Equal(page.ContentLink, image.EditorConfiguration["context_link"]);
			// The Teaser block's only property is Image. Its fullName is prefixed with the block
			// property's name, while context_link still points at the page that holds the block.
			var blockImage = metadata.Properties.Single(p => p.PropertyName == "Teaser").Properties.Single();
			Assert.Equal("Teaser.Image", blockImage.EditorConfiguration["fullName"]);
			Assert.Equal(page.ContentLink, blockImage.EditorConfiguration["context_link"]);
			var gallery = metadata.Properties.Single(p => p.PropertyName == "Gallery");
			Assert.Equal("imagevault/editors/PropertyMediaListSelector", gallery.ClientEditingClass);
			Assert.Equal("imagevault/editors/PropertyMediaListOverlaySelector", gallery.CustomEditorSettings["overlayType"]);
			Assert.Equal("Gallery", gallery.EditorConfiguration["fullName"]);
		}

		[Fact]
		public void EditorDescriptorsShowTheErrorWidgetWhereTheMetadataFails()
		{
			var descriptors = new global::EPiServer.Shell.ObjectEditing.EditorDescriptors.EditorDescriptor[] { new PropertyMediaEditorDescriptor(), new PropertyMediaListEditorDescriptor() };
			foreach (var descriptor in descriptors)
			{
				// Metadata with no model or container. DropTargetType is already set, so the test
				// expects the descriptor's own add of that key to fail with the dictionary's
				// duplicate-key exception. The descriptor must then switch to the error widget and
				// put that exception's message in errorMessage.
				var metadata = new ExtendedMetadata(null, null, "Image");
				metadata.AdditionalValues.Add("DropTargetType", "Other");

				descriptor.ModifyMetadata(metadata, Enumerable.Empty<Attribute>());

				Assert.Equal("imagevault/editors/PropertyMediaErrorWidget", descriptor.ClientEditingClass);
				Assert.StartsWith("[An item with the same key", (string)metadata.EditorConfiguration["errorMessage"]);
			}
		}

		[Fact]
		public void MenuProviderGivesTheImageVaultPageToEditorsOnly()
		{
			// Finds the one scanned type marked with MenuProviderAttribute; Single throws if there
			// are none or several.
			var provider = (IMenuProvider)Activator.CreateInstance(InitializationEngine.Types.Single(t => t.IsDefined(typeof(MenuProviderAttribute), false)));
			var item = provider.GetMenuItems().Single();
			// The principal is swapped below and restored in finally, so later tests on this
			// thread see the original user.
			var principal = Thread.CurrentPrincipal;
			try
			{
				Assert.Equal("ImageVault", item.Text);
				Assert.Equal("/modules/_protected/ImageVault.EPiServer.UI/OnlineCenterMenu.aspx", item.Url);
				Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("editor"), new[] { "WebEditors" });
				Assert.True(item.IsAvailable(null));
				// An anonymous identity with no roles must not see the item, while the WebEditors
				// role above must.
				Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(""), new string[0]);
				Assert.False(item.IsAvailable(null));
			}
			finally
			{
				Thread.CurrentPrincipal = principal;
			}
		}

		[Fact]
		public void DisplayMediaItemIsQueriedWithWebMediaThumbnailAndOriginal()
		{
			// Runs the query through the SDK client configured for the example site and picks
			// media item 3.
			var item = ClientFactory.GetSdkClient().Query<DisplayMediaItem>().ToList().Single(i => i.Id == 3);

			Assert.Equal("http://127.0.0.1:8080/publishedmedia/3/3/sunset.jpg", item.WebMedia.Url);
			Assert.Equal("http://127.0.0.1:8080/publishedmedia/3/1/sunset.jpg", item.Original.Url);
			Assert.Equal("Original", item.Original.MediaFormatName);
			Assert.NotNull(item.Thumbnail.Url);
		}

		[Fact]
		public void JsonMediaReferenceConverterReadsReferencesAndListsAndWritesTheirText()
		{
			var settings = new JsonSerializerSettings { Converters = ServiceLocator.Current.GetAllInstances<JsonConverter>().ToList() };

			Assert.Equal(3, JsonConvert.DeserializeObject<MediaReference>("{\"Id\":3}", settings).Id);
			Assert.Equal(new[] { 3, 5 }, JsonConvert.DeserializeObject<MediaReferenceList<MediaReference>>("[{\"Id\":3},{\"Id\":5}]", settings).Select(r => r.Id));
			// A reference serializes to a JSON string holding its JSON text, not to an object: {
			// Id = 3 } becomes the string {"Id":3}.
			Assert.Equal("\"{\\\"Id\\\":3}\"", JsonConvert.SerializeObject(new MediaReference { Id = 3 }, settings));
			// An object without an integer Id gives null rather than an exception. A list with any
			// element that is not a reference, such as 7, is null as a whole.
			Assert.Null(JsonConvert.DeserializeObject<MediaReference>("{\"Name\":3}", settings));
			Assert.Null(JsonConvert.DeserializeObject<MediaReferenceList<MediaReference>>("[{\"Id\":3},7]", settings));
		}
	}
}
