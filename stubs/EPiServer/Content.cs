// Plain stand-in of the EPiServer CMS 11 host: content, language branches and versions, kept in memory and read from the
// JSON file that the appSetting "ContentData" names. Properties are typed by their PropertyData class name.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using EPiServer.Core;
using EPiServer.Data.Dynamic;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EPiServer.Core
{
	public class ContentReference : IEquatable<ContentReference>
	{
		/// <summary>
		/// The IDs are fixed here. In EPiServer these start points are read from the site
		/// definition.
		/// </summary>
		public static readonly ContentReference RootPage = new ContentReference(1);
		public static readonly ContentReference WasteBasket = new ContentReference(2);
		public static readonly ContentReference GlobalBlockFolder = new ContentReference(3);

		public ContentReference(int id, int workId = 0)
		{
			ID = id;
			WorkID = workId;
		}

		/// <summary>From "5" or "5_12".</summary>
		public ContentReference(string complexReference)
		{
			// Only the ID and work ID parts are read. An EPiServer reference string can also carry
			// a provider name after a second underscore, and this stub does not parse it.
			var parts = complexReference.Split('_');
			ID = int.Parse(parts[0], CultureInfo.InvariantCulture);
			WorkID = parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 0;
		}

		public int ID { get; }
		public int WorkID { get; }

		public bool Equals(ContentReference other)
		{
			return other != null && other.ID == ID && other.WorkID == WorkID;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ContentReference);
		}

		public override int GetHashCode()
		{
			return ID * 31 + WorkID;
		}

		public override string ToString()
		{
			return WorkID == 0 ? ID.ToString(CultureInfo.InvariantCulture) : ID + "_" + WorkID;
		}
	}

	public interface IContentData
	{
		PropertyDataCollection Property { get; }
	}

	public interface IContent : IContentData
	{
		string Name { get; set; }
		ContentReference ContentLink { get; set; }
	}

	public interface ILocalizable
	{
		CultureInfo Language { get; }
	}

	public interface IChangeTrackable
	{
		DateTime Saved { get; }
		string ChangedBy { get; }
	}

	public abstract class ContentData : IContent, ILocalizable, IChangeTrackable
	{
		public PropertyDataCollection Property { get; } = new PropertyDataCollection();
		public string Name { get; set; }
		public ContentReference ContentLink { get; set; }
		public CultureInfo Language { get; set; }
		public DateTime Saved { get; set; }
		public string ChangedBy { get; set; }
	}

	public class PageData : ContentData
	{
		public bool IsPendingPublish { get; set; }
	}

	public class BlockData : ContentData
	{
	}

	public class PropertyDataCollection : List<PropertyData>
	{
	}

	public enum PropertyDataType
	{
		String,
		LongString,
		Block
	}

	public abstract class PropertyData
	{
		public string Name { get; set; }
		public virtual object Value { get; set; }
		public virtual PropertyDataType Type => PropertyDataType.String;
		public virtual Type PropertyValueType => typeof(object);

		public virtual void ParseToSelf(string value)
		{
			Value = value;
		}

		public virtual object CreatePropertyControl()
		{
			return null;
		}
	}

	public class PropertyLongString : PropertyData
	{
		public override PropertyDataType Type => PropertyDataType.LongString;
		public override Type PropertyValueType => typeof(string);
	}

	/// <summary>A block held in a property; its properties are the block's.</summary>
	public class PropertyBlock : PropertyData, IContentData
	{
		public override PropertyDataType Type => PropertyDataType.Block;
		public override Type PropertyValueType => Value?.GetType() ?? typeof(BlockData);
		public PropertyDataCollection Property => ((BlockData)Value).Property;
	}

	public interface IPropertyControlFactory
	{
		object CreatePropertyControl(PropertyData propertyData);
	}

	public enum VersionStatus
	{
		CheckedOut,
		CheckedIn,
		PreviouslyPublished,
		Published
	}

	public class ContentVersion
	{
		public ContentReference ContentLink { get; set; }
		public DateTime Saved { get; set; }
		public string SavedBy { get; set; }
		public VersionStatus Status { get; set; }
	}
}

namespace EPiServer.DataAbstraction
{
	public class LanguageBranch
	{
		public int ID { get; set; }
		public string Name { get; set; }
		public string LanguageID { get; set; }
		public CultureInfo Culture => CultureInfo.GetCultureInfo(LanguageID);
	}

	public interface ILanguageBranchRepository
	{
		IList<LanguageBranch> ListEnabled();
		LanguageBranch Load(int id);
		LanguageBranch Load(string languageId);
	}
}

namespace EPiServer
{
	public interface IContentRepository
	{
		T Get<T>(ContentReference contentLink) where T : IContentData;
		T Get<T>(ContentReference contentLink, CultureInfo language) where T : IContentData;
		IEnumerable<ContentReference> GetDescendents(ContentReference contentLink);
	}

	public interface IContentVersionRepository
	{
		ContentVersion Load(ContentReference contentLink);
		IEnumerable<ContentVersion> List(ContentReference contentLink, string languageBranch);
	}

	public static class UriSupport
	{
		/// <summary>A path under the CMS UI folder.</summary>
		public static string ResolveUrlFromUIBySettings(string path)
		{
			// The path is a fixed prefix here. EPiServer builds it from the configured CMS user
			// interface location.
			return "~/episerver/cms/" + path;
		}
	}

	/// <summary>The content store: one record per version of a content in a language.</summary>
	[ServiceConfiguration(typeof(IContentRepository))]
	[ServiceConfiguration(typeof(IContentVersionRepository))]
	[ServiceConfiguration(typeof(ILanguageBranchRepository))]
	[ServiceConfiguration(typeof(IPropertyControlFactory))]
	public class ContentStore : IContentRepository, IContentVersionRepository, ILanguageBranchRepository, IPropertyControlFactory
	{
		private readonly Data _data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(Web.InitializationModule.MapPath(ConfigurationManager.AppSettings["ContentData"] ?? "~/App_Data/content.json")));

		public T Get<T>(ContentReference contentLink) where T : IContentData
		{
			return Get<T>(contentLink, Globalization.ContentLanguage.PreferredCulture) ?? Get<T>(contentLink, _data.Languages.Select(l => l.Culture).FirstOrDefault(c => Find(contentLink, c.Name) != null));
		}

		/// <summary>The version that the reference names, else the published one, else the latest; null where the language has none.</summary>
		public T Get<T>(ContentReference contentLink, CultureInfo language) where T : IContentData
		{
			var record = language == null ? null : Find(contentLink, language.Name);
			// A missing content or language gives null (the default of T) here, whereas
			// EPiServer's repository throws ContentNotFoundException.
			return record == null ? default(T) : (T)(object)Create(record);
		}

		public IEnumerable<ContentReference> GetDescendents(ContentReference contentLink)
		{
			var children = _data.Content.Where(r => r.Parent == contentLink.ID).Select(r => r.ID).Distinct().ToList();
			return children.SelectMany(id => new[] { new ContentReference(id) }.Concat(GetDescendents(new ContentReference(id)))).ToList();
		}

		public ContentVersion Load(ContentReference contentLink)
		{
			var record = _data.Content.Where(r => r.ID == contentLink.ID && (r.WorkID == contentLink.WorkID || contentLink.WorkID == 0))
				.OrderByDescending(r => r.Status == VersionStatus.Published).FirstOrDefault();
			return record == null ? null : Version(record);
		}

		public IEnumerable<ContentVersion> List(ContentReference contentLink, string languageBranch)
		{
			return _data.Content.Where(r => r.ID == contentLink.ID && r.Language == languageBranch).Select(Version).ToList();
		}

		public IList<LanguageBranch> ListEnabled()
		{
			return _data.Languages.ToList();
		}

		public LanguageBranch Load(int id)
		{
			return _data.Languages.FirstOrDefault(l => l.ID == id);
		}

		public LanguageBranch Load(string languageId)
		{
			return _data.Languages.FirstOrDefault(l => string.Equals(l.LanguageID, languageId, StringComparison.OrdinalIgnoreCase));
		}

		public object CreatePropertyControl(PropertyData propertyData)
		{
			return propertyData.CreatePropertyControl();
		}

		private Record Find(ContentReference contentLink, string language)
		{
			return _data.Content.Where(r => r.ID == contentLink.ID && string.Equals(r.Language, language, StringComparison.OrdinalIgnoreCase) && (contentLink.WorkID == 0 || r.WorkID == contentLink.WorkID))
				.OrderByDescending(r => r.Status == VersionStatus.Published).ThenByDescending(r => r.Saved).FirstOrDefault();
		}

		private static ContentVersion Version(Record record)
		{
			return new ContentVersion { ContentLink = new ContentReference(record.ID, record.WorkID), Saved = record.Saved, SavedBy = record.SavedBy, Status = record.Status };
		}

		private static ContentData Create(Record record)
		{
			var content = CreateData(record.Type, record.Properties);
			content.Name = record.Name;
			content.ContentLink = new ContentReference(record.ID, record.WorkID);
			content.Language = CultureInfo.GetCultureInfo(record.Language);
			content.Saved = record.Saved;
			content.ChangedBy = record.SavedBy;
			if (content is PageData page)
			{
				page.IsPendingPublish = record.Status != VersionStatus.Published;
			}
			return content;
		}

		private static ContentData CreateData(string type, JObject properties)
		{
			var content = (ContentData)Activator.CreateInstance(TypeResolver.GetType(type));
			foreach (var property in properties ?? new JObject())
			{
				var data = (PropertyData)Activator.CreateInstance(TypeResolver.GetType((string)property.Value["Type"]));
				data.Name = property.Key;
				if (data is PropertyBlock)
				{
					data.Value = CreateData((string)property.Value["BlockType"], (JObject)property.Value["Properties"]);
				}
				else if (property.Value["Value"] != null)
				{
					var value = property.Value["Value"];
					data.ParseToSelf(value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None));
				}
				content.Property.Add(data);
			}
			return content;
		}

		private class Data
		{
			public List<LanguageBranch> Languages { get; set; }
			public List<Record> Content { get; set; }
		}

		private class Record
		{
			public int ID { get; set; }
			public int WorkID { get; set; }
			public int Parent { get; set; }
			public string Type { get; set; }
			public string Language { get; set; }
			public string Name { get; set; }
			public VersionStatus Status { get; set; }
			public DateTime Saved { get; set; }
			public string SavedBy { get; set; }
			public JObject Properties { get; set; }
		}
	}
}

namespace EPiServer.Editor
{
	public static class PageEditing
	{
		public static string GetEditUrlForLanguage(ContentReference contentLink, string language)
		{
			return $"/episerver/cms/#context=epi.cms.contentdata:///{contentLink}&viewsetting=viewlanguage:///{language}";
		}
	}
}
