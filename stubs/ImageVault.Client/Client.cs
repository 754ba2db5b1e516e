// Replacement for ImageVault's client SDK and its Core server: the clients hand out an in-memory Core whose catalogue
// (vaults, categories, thumbnail formats, media items) is read from the JSON file that the appSetting
// "ImageVaultCatalogue" names. Conversion URLs are built from DefaultMediaUrlBase, the item and the format.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using ImageVault.Client.Configuration;
using ImageVault.Client.Descriptors.Effects;
using ImageVault.Common.Data;
using ImageVault.Common.Data.Query;
using ImageVault.Common.Data.Web;
using ImageVault.Common.Services;
using Newtonsoft.Json;

namespace ImageVault.Client
{
	public static class ClientFactory
	{
		public static string SdkPublishIdentifier => ClientConfigurationSection.Instance.Authentication.SdkIdentity.Key;

		/// <summary>
		/// Both factory methods return a client over the same shared catalogue, so no user identity
		/// or SDK credentials are checked. ImageVault's current-user client, by contrast, acts with
		/// that user's access rights.
		/// </summary>
		public static Client GetCurrentUserClient()
		{
			return new Client(Core.Instance);
		}

		public static Client GetSdkClient()
		{
			return new Client(Core.Instance);
		}
	}

	public class Client
	{
		private readonly Core _core;

		public Client(Core core)
		{
			_core = core;
		}

		/// <summary>
		/// Only IMediaService and ICategoryService work here. Any other service type makes this
		/// cast throw InvalidCastException, whereas ImageVault's client opens a channel for
		/// whichever service contract is asked for.
		/// </summary>
		public T CreateChannel<T>()
		{
			return (T)(object)_core;
		}

		public IQueryable<T> Query<T>() where T : MediaItem, new()
		{
			// Every catalogue item is materialized in memory first and then wrapped as a
			// queryable, so later filters run in-process. ImageVault instead sends the query to
			// its Core server.
			return _core.Items.Select(_core.Materialize<T>).AsQueryable();
		}

		public IQueryable<T> Load<T>(int id) where T : Vault, new()
		{
			return _core.Vaults.Where(v => v.Id == id).Select(v => new T { Id = v.Id, Name = v.Name }).AsQueryable();
		}
	}

	public class Core : IMediaService, ICategoryService
	{
		public const int OriginalFormatId = 1;
		public const int ImageFormatId = 2;
		public const int WebFormatId = 3;

		private static Core _instance;

		public static Core Instance => _instance ?? (_instance = Load(ClientConfigurationSection.MapPath(ConfigurationManager.AppSettings["ImageVaultCatalogue"] ?? "~/App_Data/imagevault.json")));

		public List<Vault> Vaults { get; set; } = new List<Vault>();
		public List<Category> Categories { get; set; } = new List<Category>();
		public List<ThumbnailFormat> Formats { get; set; } = new List<ThumbnailFormat>();
		public List<CatalogueItem> Items { get; set; } = new List<CatalogueItem>();

		public static Core Load(string path)
		{
			var core = JsonConvert.DeserializeObject<Core>(File.ReadAllText(path));
			foreach (var item in core.Items)
			{
				item.Categories = item.Categories.Select(c => core.Categories.Single(k => k.Id == c.Id)).ToList();
			}
			return core;
		}

		public List<Category> GetCategories()
		{
			return Categories.ToList();
		}

		public List<MediaItem> Find(MediaItemQuery query)
		{
			var ids = query.Filter.Url.Select(MediaUrl.IdFromUrl).ToList();
			return Items.Where(i => (!query.Filter.Id.Any() || query.Filter.Id.Contains(i.Id)) && (!query.Filter.Url.Any() || ids.Contains(i.Id)))
				.Select(i => new MediaItem
				{
					Id = i.Id,
					VaultId = i.VaultId,
					Name = i.Name,
					DateAdded = i.DateAdded,
					Categories = i.Categories,
					MediaConversions = query.Populate.MediaFormats.Select(f => Convert(i, f)).Where(m => m != null).ToList<Media>()
				}).ToList();
		}

		/// <summary>The Core's thumbnail format for these effects; new effects get a new id.</summary>
		public ThumbnailFormat GetFormat(List<ResizeEffect> effects)
		{
			var key = JsonConvert.SerializeObject(effects);
			lock (Formats)
			{
				var format = Formats.FirstOrDefault(f => JsonConvert.SerializeObject(f.Effects) == key);
				if (format == null)
				{
					format = new ThumbnailFormat { Id = Formats.Select(f => f.Id).DefaultIfEmpty(WebFormatId).Max() + 1, Effects = effects };
					Formats.Add(format);
				}
				return format;
			}
		}

		public bool Matches(int id, string text)
		{
			var item = Items.Single(i => i.Id == id);
			return string.IsNullOrEmpty(text) || new[] { item.Name }.Concat(item.Metadata.Select(m => m.Value))
				.Any(v => v != null && v.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
		}

		public T Materialize<T>(CatalogueItem item) where T : new()
		{
			var result = new T();
			foreach (var property in typeof(MediaItem).GetProperties().Where(p => p.Name != "Metadata" && p.Name != "MediaConversions"))
			{
				property.SetValue(result, property.GetValue(item));
			}
			foreach (var property in typeof(T).GetProperties().Where(p => typeof(Media).IsAssignableFrom(p.PropertyType) && p.CanWrite))
			{
				var ignore = property.GetCustomAttribute<IgnoreEffectsAttribute>()?.EffectTypes ?? EffectTypes.None;
				var effects = ignore.HasFlag(EffectTypes.Resize) ? new List<ResizeEffect>() : property.GetCustomAttributes<ResizeEffectAttribute>().OrderBy(a => a.Order)
					.Select(a => new ResizeEffect { Width = a.Width, Height = a.Height, ResizeMode = a.ResizeMode }).ToList();
				MediaFormat format = new OriginalFormat();
				if (property.PropertyType == typeof(WebMedia))
				{
					format = null;
				}
				else if (property.PropertyType == typeof(Thumbnail) || effects.Any())
				{
					format = GetFormat(effects);
				}
				var media = Convert(item, format);
				if (property.PropertyType.IsInstanceOfType(media))
				{
					property.SetValue(result, media);
				}
			}
			return (T)result;
		}

		/// <summary>Fills the member that the selector names from the catalogue, then keeps what the selector gives.</summary>
		public object Include(object target, LambdaExpression selector)
		{
			var body = selector.Body;
			while (!(body is MemberExpression) && body != null)
			{
				body = body is MethodCallExpression call ? call.Arguments.FirstOrDefault() ?? call.Object : (body as UnaryExpression)?.Operand;
			}
			var member = (PropertyInfo)((MemberExpression)body).Member;
			var id = (int)target.GetType().GetProperty("Id").GetValue(target);
			var source = target is Vault ? (object)Vaults.Single(v => v.Id == id) : Items.Single(i => i.Id == id);
			member.SetValue(target, member.GetValue(source));
			var value = selector.Compile().DynamicInvoke(target);
			if (value != null && !member.PropertyType.IsInstanceOfType(value))
			{
				value = Activator.CreateInstance(member.PropertyType, value);
			}
			member.SetValue(target, value);
			return target;
		}

		private Image Convert(CatalogueItem item, MediaFormat format)
		{
			Image Make(Image image, int formatId, string name, string contentType)
			{
				image.Url = MediaUrl.Build(item.Id, formatId, item.File);
				image.MediaFormatId = formatId;
				image.MediaFormatName = name;
				image.ContentType = contentType;
				return image;
			}
			switch (format)
			{
				case OriginalFormat _:
					return Make(new Image { FormatWidth = item.Width, FormatHeight = item.Height }, OriginalFormatId, "Original", item.ContentType);
				case ImageFormat _:
					return Make(new Image(), ImageFormatId, "Image", "image/jpeg");
				case null:
					return Make(new WebMedia(), WebFormatId, "WebMedia", "image/jpeg");
				case ThumbnailFormat thumbnail:
					var known = Formats.FirstOrDefault(f => f.Id == thumbnail.Id);
					var effect = known?.Effects.LastOrDefault();
					return known == null ? null : Make(new Thumbnail { FormatWidth = effect?.Width ?? 0, FormatHeight = effect?.Height ?? 0 }, known.Id, "Thumbnail" + known.Id, "image/jpeg");
			}
			return null;
		}
	}

	/// <summary>A media item of the catalogue, with its original file.</summary>
	public class CatalogueItem : MediaItem
	{
		public string File { get; set; }
		public string ContentType { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
	}
}

namespace ImageVault.Client.Query
{
	public static class QueryExtensions
	{
		public static IQueryable<T> Include<T, TMember>(this IQueryable<T> query, Expression<Func<T, TMember>> selector)
		{
			return query.AsEnumerable().Select(x => (T)Core.Instance.Include(x, selector)).AsQueryable();
		}

		public static IQueryable<T> SearchFor<T>(this IQueryable<T> query, string text) where T : MediaItem
		{
			return query.AsEnumerable().Where(x => Core.Instance.Matches(x.Id, text)).AsQueryable();
		}

		public static bool ContainsAll(this IEnumerable<Category> categories, IEnumerable<int> ids)
		{
			return ids.All(id => categories.Any(c => c.Id == id));
		}
	}
}

namespace ImageVault.Common.Data.Web
{
	/// <summary>Published media URLs: {DefaultMediaUrlBase}/{item id}/{format id}/{file name}.</summary>
	public static class MediaUrl
	{
		private static string BaseUrl => (ClientConfigurationSection.Instance.DefaultMediaUrlBase ?? "").TrimEnd('/');

		public static string Build(int itemId, int formatId, string fileName)
		{
			return $"{BaseUrl}/{itemId}/{formatId}/{Uri.EscapeDataString(fileName)}";
		}

		/// <summary>The item id in a published media URL, else -1.</summary>
		public static int IdFromUrl(string url)
		{
			var match = Regex.Match(url ?? "", "^" + Regex.Escape(BaseUrl) + @"/(\d+)/\d+/", RegexOptions.IgnoreCase);
			return match.Success ? int.Parse(match.Groups[1].Value) : -1;
		}
	}
}
