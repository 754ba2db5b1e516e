/*
 * Provides REST store support for the media property editor. The generic base's InitializeStore
 * finds the property object and its PropertyMediaSettings in one of two ways: from a model type
 * name, or, outside create mode, by loading the content item and walking a dotted property path
 * through nested content data. Missing results fall back to new defaults. Path walking records a
 * coded error in LastError when an intermediate property can't hold further properties. A separate
 * store answers GET requests with the localized strings and URLs the client editors need.
 */
using System;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.Data.Dynamic;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using ImageVault.EPiServer.EPiServerBugs;

namespace ImageVault.EPiServer.UI.Stores
{
	// ReSharper disable once StyleCop.SA1649
	// typelimitation (T:PropertyData,new()) in https://msdn.microsoft.com/en-us/library/d5x73970.aspx
	public class ImageVaultPropertyDataStoreBase<T> : RestControllerBase where T : PropertyData, new()
	{
		/// <summary>
		/// These fields are filled by InitializeStore, which derived stores must call before
		/// reading them; afterwards IvProperty and PropertySettings are non-null.
		/// </summary>
		protected IContent Parent;
		protected IContentData ParentContentData;
		protected T IvProperty;
		protected object LastError;
		protected PropertyMediaSettings PropertySettings;

		protected void InitializeStore(string contextId, string propertyName, string mode, string modelType)
		{
			if (propertyName == null)
			{
				throw new ArgumentNullException("propertyName");
			}

			// With a model type name, settings come from the type alone and no content is loaded,
			// so Parent stays unset and IvProperty gets the default below.
			if (!string.IsNullOrEmpty(modelType))
			{
				var model = TypeResolver.GetType(modelType);

				if (model == null)
				{
					throw new ArgumentException(string.Format("Cannot resolve type {0}", modelType), "modelType");
				}

				PropertySettings = model.GetPropertySettings<PropertyMediaSettings>(propertyName);
			}
			else if (mode != "create")
			{
				var loader = ServiceLocator.Current.GetInstance<IContentRepository>();
				var contentReference = new ContentReference(contextId);
				Parent = loader.Get<IContent>(contentReference);

				var refProperty = propertyName;
				string blockReferenceName = null;
				// The last period separates the container path from the property name:
				// "MainBlock.Image" gives container MainBlock and property Image, and "A.B.C"
				// gives container A.B and property C; a period at index 0 causes no split.
				var indexOfLastPeriod = refProperty.LastIndexOf(".", StringComparison.Ordinal);
				if (indexOfLastPeriod > 0)
				{
					blockReferenceName = refProperty.Substring(0, indexOfLastPeriod);
					refProperty = refProperty.Substring(indexOfLastPeriod + 1);
				}

				ParentContentData = Parent;
				if (blockReferenceName != null)
				{
					// The container path is walked from the loaded content, and the property is
					// then looked up inside that container.
					ParentContentData = (IContentData)FindProperty(Parent, blockReferenceName);
				}

				IvProperty = (T)FindProperty(ParentContentData, refProperty);

				PropertySettings = ParentContentData.GetPropertySettingsFixed<PropertyMediaSettings>(refProperty);
			}

			if (IvProperty == null)
			{
				IvProperty = new T();
			}

			if (PropertySettings == null)
			{
				PropertySettings = new PropertyMediaSettings();
			}
		}

		/// <summary>
		/// Returns an anonymous object with ErrorCode and ErrorMessage, shaped for serialization to
		/// the client.
		/// </summary>
		protected object CreateErrorResult(int errorCode, string message)
		{
			return new
			{
				ErrorCode = errorCode,
				ErrorMessage = message
			};
		}

		private PropertyData FindProperty(IContentData collection, string propertyPath)
		{
			if (propertyPath == null)
			{
				throw new ArgumentNullException("propertyPath");
			}

			// Splits at the first period only, so "A.B.C" gives name A and remainder B.C, and each
			// recursive call consumes one segment.
			var segments = propertyPath.Split(new[] { '.' }, 2, StringSplitOptions.RemoveEmptyEntries);
			var refName = segments[0];
			string remaining = null;
			if (segments.Length > 1)
			{
				remaining = segments[1];
			}

			// Names match case-insensitively and the first match wins; with no remainder, the
			// match or null is returned directly.
			var property = collection.Property.FirstOrDefault(x => string.Equals(x.Name, refName, StringComparison.InvariantCultureIgnoreCase));
			if (remaining == null)
			{
				return property;
			}

			if (property == null)
			{
				return null;
			}

			var propertyContentData = property as IContentData;
			if (propertyContentData == null)
			{
				// Error code 101 is kept for the caller to report, while the lookup itself just
				// returns null.
				LastError = CreateErrorResult(101, "Intermediate property was not implementing IContentData.");
				return null;
			}

			return FindProperty(propertyContentData, remaining);
		}
	}

	[RestStore("imagevaultpropertymediacommonsettingsstore")]
	public class PropertyMediaCommonSettingsStore : RestControllerBase
	{
		/// <summary>
		/// MVC's JsonResult rejects GET requests by default, which is why the result below sets
		/// AllowGet.
		/// </summary>
		[System.Web.Mvc.HttpGet]
		public System.Web.Mvc.JsonResult Get()
		{
			var scriptHelper = new Common.ScriptHelper();

			// The dialog URL uses the two-letter code of the current UI culture, and UiAuthUrl is
			// sent as null when the helper has no URL.
			var result = new
			{
				ImageVaultDialogUrl = scriptHelper.GetImageVaultUiInsertUrl(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName),
				ClearConfirmText = global::EPiServer.Framework.Localization.LocalizationService.Current.GetString("/imagevaultepiservercms/propertymedia/clearconfirm"),
				MediaIconSource = scriptHelper.DefaultIconUrl,
				EditorUrl = scriptHelper.EditorUrl,
				ImageVaultCoreProxyUrl = scriptHelper.ImageVaultCoreProxyUrl.ToString(),
				DefaultClientConfigurationDocumentType = Client.Configuration.ClientConfigurationSection.Instance.DefaultMediaUrlBase,
				UiAuthUrl = scriptHelper.ImageVaultUiAuthUrl == null ? null : scriptHelper.ImageVaultUiAuthUrl.ToString(),
				ClientPublishIdentifier = Client.ClientFactory.SdkPublishIdentifier,
				EditorFancyBoxType = "FancyBox",
				EditorSettings = new
				{
					OriginalFormatNotSupported = global::EPiServer.Framework.Localization.LocalizationService.Current.GetString("/imagevaultepiservercms/propertymediaeditor/editorDisabledOriginalFormatNotSupported"),
					OriginalToSmall = global::EPiServer.Framework.Localization.LocalizationService.Current.GetString("/imagevaultepiservercms/propertymediaeditor/editorDisabledOriginalToSmall"),
					NoAccessToMedia = global::EPiServer.Framework.Localization.LocalizationService.Current.GetString("/imagevaultepiservercms/propertymediaeditor/editorDisabledNoAccessToMedia"),
					EditorWidthInputLabel = global::EPiServer.Framework.Localization.LocalizationService.Current.GetString("/imagevaultepiservercms/editorpopup/editorWidthInputLabel"),
					EditorHeightInputLabel = global::EPiServer.Framework.Localization.LocalizationService.Current.GetString("/imagevaultepiservercms/editorpopup/editorHeightInputLabel"),
					EditorOkButtonText = global::EPiServer.Framework.Localization.LocalizationService.Current.GetString("/imagevaultepiservercms/editorpopup/editorOkButtonText"),
					EditorCancelButtonText = global::EPiServer.Framework.Localization.LocalizationService.Current.GetString("/imagevaultepiservercms/editorpopup/editorCancelButtonText"),
					EditorWarningIconText = global::EPiServer.Framework.Localization.LocalizationService.Current.GetString("/imagevaultepiservercms/editorpopup/editorWarningIconText"),
					EditorReloadButtonText = global::EPiServer.Framework.Localization.LocalizationService.Current.GetString("/imagevaultepiservercms/editorpopup/editorReloadButtonText"),
					EditorTitle = global::EPiServer.Framework.Localization.LocalizationService.Current.GetString("/imagevaultepiservercms/editorpopup/title"),
					EditorLoadErrorText = global::EPiServer.Framework.Localization.LocalizationService.Current.GetString("/imagevaultepiservercms/editorpopup/editorLoadErrorText")
				}
			};

			return new System.Web.Mvc.JsonResult { Data = result, JsonRequestBehavior = System.Web.Mvc.JsonRequestBehavior.AllowGet };
		}
	}

}
