// Stand-in for the Mapbox Unity SDK (maps and geo utilities), written from this project's calls.
using System;
using Mapbox.Geocoding;
using UnityEngine;

namespace Mapbox.Examples
{
    /// <summary>
    /// The search box of Mapbox's geocoding example. Geocoding needs Mapbox's web service, which
    /// this build does not call, so no response is ever raised.
    /// </summary>
    public class ForwardGeocodeUserInput : MonoBehaviour
    {
        /// <summary>Raised with each geocoder answer.</summary>
        public event Action<ForwardGeocodeResponse> OnGeocoderResponse;
    }
}
