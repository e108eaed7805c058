namespace Dorvorio.Core.Import
{
    /// <summary>
    /// The kind of file picked for an import; Unknown until the file checks out.
    /// </summary>
    public enum ImportFileType
    {
        Unknown,
        ShapeFile,
        Json,
        GeoJson,
        Surface,
        Attachment,
        ProductionProfile,
        Las
    }
}
