// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
namespace GeoJSON.Net.CoordinateReferenceSystem
{
    /// <summary>
    /// How a coordinate reference system is given: not at all, by name, or by link.
    /// </summary>
    public enum CRSType
    {
        Unspecified,
        Name,
        Link
    }
}
