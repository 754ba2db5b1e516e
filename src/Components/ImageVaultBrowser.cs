/*
 * Registers an empty marker type as a CMS assets-panel component, with its client widget, language
 * path and title given in the attribute.
 */
using EPiServer.Shell.ViewComposition;

namespace ImageVault.EPiServer.UI.Components
{
  [Component(
      PlugInAreas = "/episerver/cms/assets",
      Categories = "cms",
      WidgetType = "imagevault/components/ImageVaultBrowser",
      LanguagePath = "/imagevault/imagevaultbrowser",
      Title = "ImageVault browser",
      Description = "Used to search and select media from ImageVault"
  )]
  public class ImageVaultBrowser
  {
  }
}
