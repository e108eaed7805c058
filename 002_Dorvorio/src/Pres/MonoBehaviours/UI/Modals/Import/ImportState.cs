namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Import
{
    /// <summary>
    /// Named points in an import's progress (BaseImportUi.State).
    /// </summary>
    public static class ImportState
    {
        /// <summary>From here on the import has been sent: the upload is running or done.</summary>
        public const BaseImportUi.State PostImport = BaseImportUi.State.Uploading;
    }
}
