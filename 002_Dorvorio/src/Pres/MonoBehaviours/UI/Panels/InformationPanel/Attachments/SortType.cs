/*
 * Attachment sort keys: file name, source, tag or file type.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments
{
    public enum SortType
    {
        FileName,
        Source,
        Tag,
        FileType,
    }
}
