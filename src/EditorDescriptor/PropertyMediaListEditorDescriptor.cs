/*
 * Registers an editor for lists of MediaReference under its own UI hint, using a list selector
 * widget and a list overlay widget. Metadata building marks the property as a media drop target
 * and stores its joined property path for the editor and the overlay. When the topmost containing
 * content is found, it also stores that content's original type name and content link. Errors are
 * logged, and the descriptor is switched to the shared error widget with the exception text in
 * brackets.
 */
using EPiServer;
using EPiServer.Cms.Shell;
using EPiServer.Cms.Shell.Extensions;
using EPiServer.Core;
using EPiServer.Web;

using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;

using ImageVault.Common.Lib.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ImageVault.EPiServer.UI.EditorDescriptor
{
	//https://world.episerver.com/Documentation/items/Developers-Guide/EPiServer-CMS/9/Core-Layer/Property-Data/Dynamic-Properties/Editing-behavior---editor-descriptors/
	//https://world.episerver.com/Documentation/items/Developers-Guide/EPiServer-CMS/9/Core-Layer/Properties/Editing-behavior---editor-descriptors/

	[EditorDescriptorRegistration(TargetType = typeof(List<MediaReference>), UIHint = "ivpropertymedialist")]
	public class PropertyMediaListEditorDescriptor : global::EPiServer.Shell.ObjectEditing.EditorDescriptors.EditorDescriptor
	{
		/// <summary>
		/// Sets the list editor widget and overlay custom type; ModifyMetadata repeats the overlay
		/// type in each property's editor settings.
		/// </summary>
		public PropertyMediaListEditorDescriptor()
		{
			ClientEditingClass = "imagevault/editors/PropertyMediaListSelector";
			this.OverlayConfiguration.Add("customType", "imagevault/editors/PropertyMediaListOverlaySelector");
		}

		private static readonly ILog Log = LogManager.GetLogger(typeof(PropertyMediaEditorDescriptor));

		public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
		{
			try
			{
				// Each Add after this throws when its key is already present, which sends control
				// to the catch block and the error widget.
				base.ModifyMetadata(metadata, attributes);

				//  used when dragging media from select-modal
				metadata.AdditionalValues.Add("DropTargetType", "ImageVaultMedia");

				var treePath = new List<string>();
				// FindTopMostContentMetadata fills the empty treePath with property names; for
				// example, segments A and B become one fullName of A, the scope separator, then B.
				var parentContent = metadata.FindTopMostContentMetadata(treePath);

				// These 2 put in by ep-team for the overlay-boot that does a hittest to find drop-targets. It does a regexp to replace the offending chars into dots so we can just as well add ours (CMS-8223)
				metadata.EditorConfiguration.Add("fullName", String.Join(PropertyResolver.DefaultScopeNameSeparator.ToString(), treePath));
				metadata.OverlayConfiguration.Add("fullName", String.Join(PropertyResolver.DefaultScopeNameSeparator.ToString(), treePath));

				metadata.CustomEditorSettings["overlayType"] = "imagevault/editors/PropertyMediaListOverlaySelector";

				if (parentContent != null)
				{
					// Stores the content's original type name and its link so the client knows
					// what the list belongs to; a model that isn't IContent makes the cast throw
					// into the catch.
					var originalModelType = parentContent.Model.GetOriginalType();
					metadata.EditorConfiguration["context_parentType"] = originalModelType.FullName;
					metadata.EditorConfiguration["context_link"] = ((IContent)parentContent.Model).ContentLink;
				}
			}
			catch (Exception ex)
			{
				Log.Error("Failed creating metadata", ex);
				// This assignment changes the descriptor itself, so the list selector is replaced
				// by the error widget.
				ClientEditingClass = "imagevault/editors/PropertyMediaErrorWidget";
				var errorString = PropertyMediaControlBase<PropertyMedia>.GetExceptionErrorMessageString(ex);
				metadata.EditorConfiguration.Add("errorMessage", string.Format("[{0}]", errorString));
			}
		}
	}
}
