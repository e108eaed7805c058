using System;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;

namespace Dorvorio.Pres.Presentations
{
    /// <summary>
    /// The graphics overlay state of a slide: its background image reference and how the image fits.
    /// </summary>
    public interface ISlideGraphicsOverlay
    {
        Guid BackgroundImageReferenceId { get; }
        ImageFitSetting BackgroundImageFit { get; }
    }
}
