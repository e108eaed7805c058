using System;
using UnityEngine;

namespace Dorvorio.Pres.Theme
{
    /// <summary>
    /// A setup of the 2D map the user can pick in the preferences: its name and background colour.
    /// Made from a scene asset or from a cloud item.
    /// </summary>
    public class MapSetup
    {
        /// <summary>Id of the setup; the user preferences keep the chosen one.</summary>
        public Guid ContentId { get; }

        /// <summary>Display name.</summary>
        public string MapName { get; }

        /// <summary>Background colour of the map camera.</summary>
        public Color MapBackgroundColor { get; }

        /// <summary>
        /// A setup with the given values.
        /// </summary>
        public MapSetup(Guid contentId, string mapName, Color mapBackgroundColor)
        {
            ContentId = contentId;
            MapName = mapName;
            MapBackgroundColor = mapBackgroundColor;
        }

        /// <summary>
        /// A copy of the asset's values, so later changes to the asset do not reach it.
        /// </summary>
        public MapSetup(ScriptableMapSetup setup)
            : this(setup.ContentId, setup.MapName, setup.MapBackgroundColor)
        {
        }
    }

    /// <summary>
    /// A map setup as the cloud stores it (content type "MapSetup").
    /// </summary>
    [Serializable]
    public class MapSetupDto
    {
        /// <summary>Id of the cloud item.</summary>
        public Guid ContentId { get; set; }

        /// <summary>Display name.</summary>
        public string MapName { get; set; }

        /// <summary>Background colour as an HTML colour string ("#RRGGBB" or "#RRGGBBAA").</summary>
        public string MapBackgroundColor { get; set; }

        /// <summary>
        /// The setup; an unreadable colour gives black.
        /// </summary>
        public MapSetup ToObject()
        {
            if (!ColorUtility.TryParseHtmlString(MapBackgroundColor ?? string.Empty, out var color))
            {
                color = Color.black;
            }
            return new MapSetup(ContentId, MapName, color);
        }
    }
}
