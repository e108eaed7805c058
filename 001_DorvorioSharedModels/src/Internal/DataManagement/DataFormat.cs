namespace Dorvorio.Shared.Models.Internal.DataManagement
{
    /// <summary>
    /// Enum describing the format of the internal data object.
    /// </summary>
    public enum DataFormat
    {
        /// <summary>
        /// Members have implicit values, so adding a format anywhere but the end changes the stored
        /// integers.
        /// </summary>
        Csv,
        Json,
        Shapefile,
        Xyz,
        Binary,
        Dev
    }
}
