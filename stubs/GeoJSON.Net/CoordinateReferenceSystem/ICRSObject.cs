// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
namespace GeoJSON.Net.CoordinateReferenceSystem
{
    /// <summary>
    /// A coordinate reference system ("crs" member).
    /// </summary>
    public interface ICRSObject
    {
        /// <summary>How the system is given.</summary>
        CRSType Type { get; }
    }
}
