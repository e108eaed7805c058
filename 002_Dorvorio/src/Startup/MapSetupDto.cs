using System;
using Dorvorio.Pres.Theme;
using UnityEngine;

namespace Dorvorio.Startup
{
    /// <summary>
    /// A map setup as stored in the cloud (content type MapSetup); the background colour is an
    /// HTML colour such as "#1A2B3C".
    /// </summary>
    public class MapSetupDto
    {
        public Guid ContentId;
        public string MapName;
        public string MapBackgroundColor;

        /// <summary>A colour that cannot be read becomes black.</summary>
        public MapSetup ToObject()
        {
            var color = !string.IsNullOrEmpty(MapBackgroundColor) && ColorUtility.TryParseHtmlString(MapBackgroundColor, out var parsed)
                ? parsed
                : Color.black;
            return new MapSetup(ContentId, MapName, color);
        }
    }
}
