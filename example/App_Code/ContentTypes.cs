// The example site's content types: the settings of their media properties, as the edit UI asks for them.
using EPiServer.Core;
using ImageVault.Client.Descriptors.Effects;
using ImageVault.EPiServer;

public class ArticlePage : PageData
{
	[PropertyMediaSettings(Width = 200, Height = 150)]
	public virtual MediaReference Image { get; set; }

	[PropertyMediaSettings(Width = 80, Height = 80, ResizeMode = ResizeMode.ScaleToFill)]
	public virtual MediaReferenceList<MediaReference> Gallery { get; set; }

	public virtual TeaserBlock Teaser { get; set; }
}

public class TeaserBlock : BlockData
{
	[PropertyMediaSettings(Width = 120, Height = 90)]
	public virtual MediaReference Image { get; set; }
}
