/*
 * Image resolution levels ordered from Thumbnail (0) up to High (3).
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
    public enum Resolution
    {
        Thumbnail,
        Low,
        Medium,
        High
    }
}
