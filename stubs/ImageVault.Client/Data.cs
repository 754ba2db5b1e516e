// Replacement for ImageVault's client SDK: the data, query and service contracts of ImageVault Core that the add-on uses.
using System;
using System.Collections.Generic;

namespace ImageVault.Common.Data
{
	public class MediaItem
	{
		public int Id { get; set; }
		public int VaultId { get; set; }
		public string Name { get; set; }
		public DateTime DateAdded { get; set; }
		public List<Category> Categories { get; set; } = new List<Category>();
		public List<Metadata> Metadata { get; set; } = new List<Metadata>();
		public List<Media> MediaConversions { get; set; } = new List<Media>();
	}

	public class Metadata
	{
		public string Name { get; set; }
		public string Value { get; set; }
		public int DefinitionType { get; set; }
	}

	public class Category
	{
		public int Id { get; set; }
		public string Name { get; set; }
	}

	public class Vault
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string CurrentUserRole { get; set; }
	}

	public class Media
	{
		public string Url { get; set; }
		public string ContentType { get; set; }
		public int MediaFormatId { get; set; }
		public string MediaFormatName { get; set; }
	}

	public class Image : Media
	{
		public int FormatWidth { get; set; }
		public int FormatHeight { get; set; }
	}

	public class Thumbnail : Image
	{
	}

	public class WebMedia : Image
	{
	}

	public abstract class MediaFormat
	{
		public int Id { get; set; }
	}

	public class ImageFormat : MediaFormat
	{
	}

	public class OriginalFormat : MediaFormat
	{
	}

	public class ThumbnailFormat : MediaFormat
	{
		public List<ResizeEffect> Effects { get; set; } = new List<ResizeEffect>();
	}

	public class ResizeEffect
	{
		public int Width { get; set; }
		public int Height { get; set; }
		public Client.Descriptors.Effects.ResizeMode ResizeMode { get; set; }
	}
}

namespace ImageVault.Common.Data.Query
{
	public class MediaItemQuery
	{
		public MediaItemFilter Filter { get; set; } = new MediaItemFilter();
		public MediaItemPopulate Populate { get; set; } = new MediaItemPopulate();
	}

	public class MediaItemFilter
	{
		public List<int> Id { get; set; } = new List<int>();
		public List<string> Url { get; set; } = new List<string>();
	}

	public class MediaItemPopulate
	{
		public List<MediaFormat> MediaFormats { get; set; } = new List<MediaFormat>();
		public bool StorageInformation { get; set; }
	}
}

namespace ImageVault.Common.Services
{
	public interface IMediaService
	{
		List<Data.MediaItem> Find(Data.Query.MediaItemQuery query);
	}

	public interface ICategoryService
	{
		List<Data.Category> GetCategories();
	}
}

namespace ImageVault.Client.Descriptors.Effects
{
	[Flags]
	public enum EffectTypes
	{
		None = 0,
		Resize = 1,
		Crop = 2
	}

	public enum ResizeMode
	{
		ScaleToFit = 0,
		ScaleToFill = 1
	}

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class ResizeEffectAttribute : Attribute
	{
		public ResizeEffectAttribute(int order)
		{
			Order = order;
		}

		public int Order { get; }
		public int Width { get; set; }
		public int Height { get; set; }
		public ResizeMode ResizeMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class IgnoreEffectsAttribute : Attribute
	{
		public IgnoreEffectsAttribute(EffectTypes effectTypes)
		{
			EffectTypes = effectTypes;
		}

		public EffectTypes EffectTypes { get; }
	}
}
