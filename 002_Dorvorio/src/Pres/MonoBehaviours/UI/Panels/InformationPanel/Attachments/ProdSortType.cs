/*
 * Sort keys for production profile lists, from profile set name through year range and update date
 * to file name and source.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments
{
    public enum ProdSortType
    {
        ProfileSetName,
        ProfileName,
        ResourceClassName,
        SheetNumber,
        Owner,
        YearRange,
        DateUpdated,
        FileName,
        Source,
    }
}
