/*
 * Media item shape that carries a web-sized media, a thumbnail and the original media, with the
 * attribute's effect types ignored on the original.
 */
using ImageVault.Client.Descriptors.Effects;
using ImageVault.Common.Data;
using ImageVault.Common.Lib.Logging;

namespace ImageVault.EPiServer.UI
{
    public class DisplayMediaItem : MediaItem
    {
        public static ILog Log = LogManager.GetLogger(typeof(DisplayMediaItem));
        public WebMedia WebMedia { get; set; }
        public Thumbnail Thumbnail { get; set; }

        [IgnoreEffects((EffectTypes)3)]
        public Media Original { get; set; }
    }
}
