// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
using System;

namespace GeoJSON.Net.Geometry
{
    /// <summary>
    /// A position, equal to another with the same coordinates.
    /// </summary>
    public class Position : IPosition, IEquatable<Position>
    {
        /// <summary>
        /// Creates a position from latitude, longitude and an optional altitude.
        /// </summary>
        public Position(double lat, double lon, double? altitude = null)
        {
            Latitude = lat;
            Longitude = lon;
            Altitude = altitude;
        }

        /// <inheritdoc />
        public double Latitude { get; }

        /// <inheritdoc />
        public double Longitude { get; }

        /// <inheritdoc />
        public double? Altitude { get; }

        /// <summary>
        /// True when the other position has the same latitude, longitude and altitude.
        /// </summary>
        public bool Equals(Position other)
        {
            return other is not null
                   && Latitude.Equals(other.Latitude)
                   && Longitude.Equals(other.Longitude)
                   && Nullable.Equals(Altitude, other.Altitude);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as Position);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return HashCode.Combine(Latitude, Longitude, Altitude);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return Altitude == null
                ? $"Latitude: {Latitude}, Longitude: {Longitude}"
                : $"Latitude: {Latitude}, Longitude: {Longitude}, Altitude: {Altitude}";
        }
    }
}
