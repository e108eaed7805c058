/*
 * Attachment sections: documents, data files, images and production profiles.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments
{
    public enum FileSection
    {
        Document,
        DataFile,
        Image,
        ProductionProfile
    }
}
