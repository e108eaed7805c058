// Stand-in for the Mapbox Unity SDK (maps and geo utilities), written from this project's calls.
using System;
using System.Collections;
using Mapbox.Geocoding;
using TMPro;
using UnityEngine;

namespace Mapbox.Examples
{
    /// <summary>
    /// The search box of Mapbox's geocoding example: each text the search field (on this object or
    /// its parent) ends editing with is sent to the geocoder, and its answer is raised a frame later,
    /// as a web answer arrives. Mapbox's web service can't be had here, so the geocoder knows no
    /// places: every answer is an empty response.
    /// </summary>
    public class ForwardGeocodeUserInput : MonoBehaviour
    {
        /// <summary>Raised with each geocoder answer.</summary>
        public event Action<ForwardGeocodeResponse> OnGeocoderResponse;

        private void Awake()
        {
            GetComponentInParent<TMP_InputField>(true)?.onEndEdit.AddListener(HandleUserInput);
        }

        private void HandleUserInput(string searchString)
        {
            if (!string.IsNullOrEmpty(searchString))
            {
                StartCoroutine(Answer(new ForwardGeocodeResponse()));
            }
        }

        private IEnumerator Answer(ForwardGeocodeResponse response)
        {
            yield return null;
            OnGeocoderResponse?.Invoke(response);
        }
    }
}
