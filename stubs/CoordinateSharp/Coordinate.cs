// Stand-in for CoordinateSharp (geographic coordinates and UTM conversion), written from this project's calls.
namespace CoordinateSharp
{
    /// <summary>
    /// A WGS84 latitude/longitude point with its UTM form.
    /// </summary>
    public class Coordinate
    {
        private UniversalTransverseMercator _utm;

        /// <summary>Creates a coordinate from decimal degrees.</summary>
        public Coordinate(double latitude, double longitude)
        {
            Latitude = new CoordinatePart(latitude);
            Longitude = new CoordinatePart(longitude);
        }

        /// <summary>Latitude in degrees (north positive).</summary>
        public CoordinatePart Latitude { get; }

        /// <summary>Longitude in degrees (east positive).</summary>
        public CoordinatePart Longitude { get; }

        /// <summary>The UTM form of this point, in the zone that holds it.</summary>
        public UniversalTransverseMercator UTM => _utm ?? (_utm = UniversalTransverseMercator.FromLatLong(Latitude.DecimalDegree, Longitude.DecimalDegree));

        /// <inheritdoc />
        public override string ToString() => Latitude + " " + Longitude;
    }

    /// <summary>
    /// One part (latitude or longitude) of a coordinate.
    /// </summary>
    public class CoordinatePart
    {
        /// <summary>Creates the part from decimal degrees.</summary>
        public CoordinatePart(double decimalDegree)
        {
            DecimalDegree = decimalDegree;
        }

        /// <summary>The value in decimal degrees.</summary>
        public double DecimalDegree { get; }

        /// <inheritdoc />
        public override string ToString() => DecimalDegree.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
