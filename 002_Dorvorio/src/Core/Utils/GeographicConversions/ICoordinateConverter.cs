/*
 * Contract for moving positions between latitude/longitude and UTM. The way back needs the zone
 * explicitly, and GetUtmZone derives a zone from a latitude and longitude.
 */
using GeoJSON.Net.Geometry;

namespace Dorvorio.Core.Utils.GeographicConversions
{
    /// <summary>
    /// Converts positions between latitude/longitude and UTM.
    /// </summary>
    public interface ICoordinateConverter
    {
        IPosition LatLonToUtm(IPosition point);

        IPosition[] LatLonToUtm(IPosition[] points);

        IPosition UtmToLatLon(IPosition point, int zone);

        IPosition[] UtmToLatLon(IPosition[] points, int zone);

        int GetUtmZone(double latitude, double longitude);
    }
}
