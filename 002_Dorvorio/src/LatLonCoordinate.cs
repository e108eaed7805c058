using System;

namespace Dorvorio
{
    /// <summary>
    /// A geographic position in degrees. Values out of range (latitude beyond ±90, longitude beyond
    /// ±180) are only logged, so data with swapped axes still passes through.
    /// </summary>
    public readonly struct LatLonCoordinate : IEquatable<LatLonCoordinate>
    {
        public double Latitude { get; }

        public double Longitude { get; }

        public LatLonCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;

            if (latitude < -90 || latitude > 90 || longitude < -180 || longitude > 180)
            {
                UnityEngine.Debug.LogWarning($"Coordinate out of range: latitude {latitude}, longitude {longitude}");
            }
        }

        /// <summary>
        /// Splits the coordinate into latitude and longitude, in the constructor's order.
        /// </summary>
        public void Deconstruct(out double latitude, out double longitude)
        {
            latitude = Latitude;
            longitude = Longitude;
        }

        public bool Equals(LatLonCoordinate other)
        {
            return Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);
        }

        public override bool Equals(object obj)
        {
            return obj is LatLonCoordinate other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Latitude, Longitude);
        }

        public override string ToString()
        {
            return $"({Latitude}, {Longitude})";
        }
    }
}
