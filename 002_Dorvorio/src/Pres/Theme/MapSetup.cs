using System;
using Dorvorio.Startup;
using UnityEngine;

namespace Dorvorio.Pres.Theme
{
    /// <summary>
    /// A look of the 2D map: its name and the background colour shown behind and around the
    /// tiles. Setups come from the scene (ScriptableMapSetup), the theme and the cloud.
    /// </summary>
    public class MapSetup
    {
        public Guid ContentId { get; }
        public string MapName { get; }
        public Color MapBackgroundColor { get; }

        public MapSetup(Guid contentId, string mapName, Color mapBackgroundColor)
        {
            ContentId = contentId;
            MapName = mapName;
            MapBackgroundColor = mapBackgroundColor;
        }

        /// <summary>A setup from the scene; a missing or malformed id gives a new one.</summary>
        public MapSetup(ScriptableMapSetup setup)
            : this(Guid.TryParse(setup.ContentId, out var id) ? id : Guid.NewGuid(), setup.MapName, setup.MapBackgroundColor)
        {
        }

        public override string ToString() => MapName;
    }
}
