/*
 * Stores a slide overlay's background image reference id and its fit setting as the enum's name.
 * It rebuilds a SlideGraphicsOverlay with ParseEnum, passing Fit as the fallback.
 */
using System;
using Dorvorio.Core.Utils;
using Dorvorio.IO.Serialization;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.Presentations;

namespace Dorvorio.Models.Presentations
{
    public class SlideGraphicsOverlayJson : ISerializable<SlideGraphicsOverlay>
    {
        public Guid BackgroundImageReferenceId;
        public string BackgroundImageFit;

        public SlideGraphicsOverlayJson() { }
        public SlideGraphicsOverlayJson(ISlideGraphicsOverlay source)
        {
            // A null source stores Guid.Empty and an empty fit string.
            BackgroundImageReferenceId = source?.BackgroundImageReferenceId ?? Guid.Empty;
            BackgroundImageFit = source?.BackgroundImageFit.ToString() ?? string.Empty;
        }

        public SlideGraphicsOverlay ToNiceObject()
        {
            return new SlideGraphicsOverlay(new SlideGraphicsOverlay.State
            {
                BackgroundImageReferenceId = BackgroundImageReferenceId,
                BackgroundImageFit = BackgroundImageFit.ParseEnum(ImageFitSetting.Fit)
            });
        }
    }
}
