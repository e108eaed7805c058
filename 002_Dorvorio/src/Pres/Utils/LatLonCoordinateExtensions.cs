using Mapbox.Utils;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Conversions of LatLonCoordinate to the map's types.
    /// </summary>
    public static class LatLonCoordinateExtensions
    {
        /// <summary>
        /// The map's geographic vector, in (latitude, longitude) order.
        /// </summary>
        public static Vector2d ToVector2D(this LatLonCoordinate coordinate)
        {
            return new Vector2d(coordinate.Latitude, coordinate.Longitude);
        }
    }
}
