// Stand-in for the Mapbox Unity SDK (maps and geo utilities), written from this project's calls.
using System.Collections.Generic;
using Mapbox.Utils;

namespace Mapbox.Geocoding
{
    /// <summary>The answer of a forward geocoding request: the places found.</summary>
    public class ForwardGeocodeResponse
    {
        /// <summary>The places found, best first.</summary>
        public List<Feature> Features { get; set; } = new List<Feature>();
    }

    /// <summary>One place found by the geocoder.</summary>
    public class Feature
    {
        /// <summary>Full place name.</summary>
        public string PlaceName { get; set; }

        /// <summary>Centre (x = latitude, y = longitude).</summary>
        public Vector2d Center { get; set; }

        /// <summary>Bounds of the place, if the geocoder gave them.</summary>
        public Vector2dBounds? Bbox { get; set; }
    }
}
