/*
 * Enumerates how an image fits its frame: fit, fill or padding.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public enum ImageFitSetting
    {
        Fit,
        Fill,
        Padding,
    }
}
