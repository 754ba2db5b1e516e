// Replacement for ImageVault's EPiServer library: media references, the media properties with their settings and
// thumbnail controls, and the helpers the add-on calls. Thumbnails and formats come from the ImageVault Core replacement.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using HtmlAgilityPack;
using ImageVault.Client;
using ImageVault.Client.Configuration;
using ImageVault.Client.Descriptors.Effects;
using ImageVault.Common.Data;
using ImageVault.Common.Data.Query;
using ImageVault.Common.Lib.Web;
using ImageVault.Common.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ImageVault.EPiServer
{
	public abstract class MediaReferenceBase
	{
		public int Id { get; set; }

		/// <summary>Reads a reference from JSON; throws on what is no media reference.</summary>
		public static T Parse<T>(JToken token) where T : MediaReferenceBase
		{
			if (!(token is JObject item) || item["Id"]?.Type != JTokenType.Integer)
			{
				throw new FormatException("Not a media reference: " + token);
			}
			return item.ToObject<T>();
		}

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}

	public class MediaReference : MediaReferenceBase
	{
	}

	public class MediaReferenceList<T> : List<T> where T : MediaReferenceBase
	{
		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}

	public class PropertyMedia : PropertyData
	{
		public MediaReference MediaReference => Value as MediaReference;
		public override Type PropertyValueType => typeof(MediaReference);

		public override void ParseToSelf(string value)
		{
			Value = MediaReferenceBase.Parse<MediaReference>(JToken.Parse(value));
		}

		public override object CreatePropertyControl()
		{
			return new PropertyMediaControl<MediaReference>();
		}
	}

	public class PropertyMediaList : PropertyData
	{
		public MediaReferenceList<MediaReference> MediaReferenceList => Value as MediaReferenceList<MediaReference>;
		public override Type PropertyValueType => typeof(MediaReferenceList<MediaReference>);

		public override void ParseToSelf(string value)
		{
			var list = new MediaReferenceList<MediaReference>();
			list.AddRange(JArray.Parse(value).Select(MediaReferenceBase.Parse<MediaReference>));
			Value = list;
		}

		public override object CreatePropertyControl()
		{
			return new PropertyMediaListControl<MediaReference>();
		}
	}

	/// <summary>The thumbnail size of a media property in the editor, declared on the content type's property.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class PropertyMediaSettings : Attribute
	{
		public int Width { get; set; } = 100;
		public int Height { get; set; } = 100;
		public ResizeMode ResizeMode { get; set; }

		[JsonIgnore]
		public override object TypeId => base.TypeId;
	}

	public class ThumbnailFormatUtil
	{
		public ThumbnailFormat GetThumbnailFormat(PropertyMediaSettings settings)
		{
			return new ThumbnailFormat { Effects = { new ResizeEffect { Width = settings.Width, Height = settings.Height, ResizeMode = settings.ResizeMode } } };
		}
	}

	public static class MediaFormatUtil
	{
		public static ThumbnailFormat GetThumbnailFormatWithEffects(List<ResizeEffect> effects)
		{
			return Core.Instance.GetFormat(effects);
		}
	}

	public class PropertyMediaControlBase<T>
	{
		public PropertyMediaSettings CurrentSettings { get; set; }
		public ThumbnailFormatUtil ThumbnailFormatUtil { get; } = new ThumbnailFormatUtil();

		public static string GetExceptionErrorMessageString(Exception exception)
		{
			var messages = new List<string>();
			for (var e = exception; e != null; e = e.InnerException)
			{
				messages.Add(e.Message);
			}
			return string.Join(" ", messages);
		}

		public string GetDefaultThumbnailUrl(string commonPath)
		{
			return commonPath.TrimEnd('/') + "/Images/defaultthumbnail.png";
		}

		/// <summary>The thumbnail URLs of the referenced media that the Core has, in the current settings' format.</summary>
		protected List<string> ThumbnailUrls(IEnumerable<int> ids)
		{
			var format = MediaFormatUtil.GetThumbnailFormatWithEffects(ThumbnailFormatUtil.GetThumbnailFormat(CurrentSettings ?? new PropertyMediaSettings()).Effects);
			var query = new MediaItemQuery { Populate = { MediaFormats = { format } } };
			query.Filter.Id.AddRange(ids);
			var found = ClientFactory.GetSdkClient().CreateChannel<IMediaService>().Find(query);
			return query.Filter.Id.Select(id => found.FirstOrDefault(m => m.Id == id)?.MediaConversions.FirstOrDefault()?.Url).ToList();
		}
	}

	public class PropertyMediaControl<T> : PropertyMediaControlBase<T> where T : MediaReferenceBase
	{
		/// <summary>The thumbnail URL; the default thumbnail, and no reference, where the media is not found.</summary>
		public string RenderThumbnails(ref T data, string commonPath)
		{
			var url = data == null ? null : ThumbnailUrls(new[] { data.Id }).Single();
			if (url == null)
			{
				data = null;
			}
			return url ?? GetDefaultThumbnailUrl(commonPath);
		}
	}

	public class PropertyMediaListControl<T> : PropertyMediaControlBase<T> where T : MediaReferenceBase
	{
		/// <summary>The thumbnail URLs of the media found; references to media not found are dropped.</summary>
		public List<string> RenderThumbnails(ref MediaReferenceList<T> data, string commonPath)
		{
			if (data == null)
			{
				return new List<string>();
			}
			var urls = ThumbnailUrls(data.Select(r => r.Id));
			var found = new MediaReferenceList<T>();
			found.AddRange(data.Where((r, i) => urls[i] != null));
			data = found;
			return urls.Where(u => u != null).ToList();
		}
	}

	public class MediaCacheItem
	{
		public MediaCacheItem(int id, int vaultId, Media media, Image image, string originalContentType, string originalUrl)
		{
			Id = id;
			VaultId = vaultId;
			Media = media;
			Image = image;
			OriginalContentType = originalContentType;
			OriginalUrl = originalUrl;
		}

		public int Id { get; }
		public int VaultId { get; }
		public Media Media { get; }
		public Image Image { get; }
		public string OriginalContentType { get; }
		public string OriginalUrl { get; }
		public string VaultRole { get; set; }
	}
}

namespace ImageVault.EPiServer.EPiServerBugs
{
	public static class PropertySettingsExtensions
	{
		/// <summary>The settings declared on that property of the content type, or null.</summary>
		public static T GetPropertySettings<T>(this Type contentType, string propertyName) where T : Attribute
		{
			var property = contentType.GetProperty(propertyName);
			return property == null ? null : (T)Attribute.GetCustomAttribute(property, typeof(T));
		}

		/// <summary>As GetPropertySettings, for content and for a block held in a property.</summary>
		public static T GetPropertySettingsFixed<T>(this IContentData content, string propertyName) where T : Attribute
		{
			var type = content is PropertyData property ? property.Value.GetType() : content.GetType();
			return type.GetPropertySettings<T>(propertyName);
		}
	}
}

namespace ImageVault.EPiServer.Common
{
	public class ImageVaultReference
	{
		public HtmlAttribute Attribute { get; set; }
	}

	public static class ImageVaultReferenceUtil
	{
		/// <summary>Calls back for each attribute in the HTML whose value is a published ImageVault media URL.</summary>
		public static void IterateAllImageVaultReferencesInHtml(string html, Func<ImageVaultReference, bool> callback)
		{
			var document = new HtmlDocument();
			document.LoadHtml(html);
			var mediaUrlBase = ClientConfigurationSection.Instance.DefaultMediaUrlBase;
			foreach (var attribute in document.DocumentNode.Descendants().SelectMany(n => n.Attributes).ToList())
			{
				if (!string.IsNullOrEmpty(mediaUrlBase) && attribute.Value.StartsWith(mediaUrlBase, StringComparison.OrdinalIgnoreCase))
				{
					callback(new ImageVaultReference { Attribute = attribute });
				}
			}
		}
	}
}

namespace ImageVault.EPiServer.Common.Helpers
{
	public interface IEPiServerSettings
	{
		Uri SiteUrl { get; }
	}

	/// <summary>URLs from the client settings and the site URL, and script tags for paths under the module.</summary>
	public abstract class ScriptHelperBase
	{
		private readonly IEPiServerSettings _settings;

		protected ScriptHelperBase(IEPiServerSettings settings, IHttpContextBaseFactory httpContextBaseFactory)
		{
			_settings = settings;
		}

		public abstract string EPiServerCommonPath { get; }

		public Uri ImageVaultUrl => new Uri(ClientConfigurationSection.Instance.ImageVaultUiUrl);

		public Uri ImageVaultUiAuthUrl => string.IsNullOrEmpty(ClientConfigurationSection.Instance.ImageVaultUiUrl) ? null : GetImageVaultUiUrl("auth");

		public Uri ImageVaultCoreProxyUrl => new Uri(_settings.SiteUrl, "imagevault/coreproxy/");

		public string DefaultMediaUrlBase => ClientConfigurationSection.Instance.DefaultMediaUrlBase;

		public string DefaultIconUrl => EPiServerCommonPath + "/Images/imagevault.png";

		public string EditorUrl => GetImageVaultUiUrl("editor").ToString();

		protected abstract string Translate(string key);

		public string GenerateScriptForSource(string path)
		{
			return $"<script type=\"text/javascript\" src=\"{EPiServerCommonPath}/{path}\"></script>\n";
		}

		public Uri GetImageVaultUiUrl(string path)
		{
			return new Uri(ImageVaultUrl, path);
		}

		public string GetImageVaultUiInsertUrl(string language)
		{
			return GetImageVaultUiUrl("?uiLang=" + Uri.EscapeDataString(language) + "&publishingSource=" + Uri.EscapeDataString(ClientFactory.SdkPublishIdentifier ?? "")).ToString();
		}
	}
}
