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
        Surface,
        Attachment,
        ProductionProfile,
        Las,
        /// <summary>
        /// The same kind as Json: the file check gives .json and .geojson files Json, and the
        /// attribute mapping of the shape import asks for GeoJson.
        /// </summary>
        GeoJson = Json
    }
}
