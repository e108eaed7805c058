/*
 * Presentation sort keys: name, edit date, creation date or author.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Presentations
{
    public enum PresentationSortType
    {
        Name,
        DateEdited,
        DateCreated,
        Author
    }
}
