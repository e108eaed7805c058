using System;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Surfaces;
using GeoJSON.Net.Feature;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects
{
    /// <summary>
    /// A geological surface on the map: its outline polygons, drawn by the surface visualizer with
    /// the surface's height map. Its display state is the SurfaceObject2D that the surface manager
    /// keeps under the same content id; the delegates below are how that state and the settings
    /// popup reach the visualizer.
    /// </summary>
    public class GeologicalSurface : AbstractPolygonMapObject
    {
        public override DataType DataType { get; } = DataType.Surface;

        /// <summary>Raised when a display setting changed, so the material is rebuilt.</summary>
        public Action OnSurfacesSettingsChange { get; set; }

        /// <summary>
        /// Asks for contours: whether to generate them, the loading bar to show meanwhile (may be
        /// null) and the surface they are for.
        /// </summary>
        public Action<bool, GameObject, GeologicalSurface> GenerateContours { get; set; }

        /// <summary>Shows or hides contours already drawn.</summary>
        public Action<bool> EnableContours { get; set; }

        /// <summary>The surface's display state; null until the surface manager has loaded it.</summary>
        public SurfaceObject2D SurfaceObject2D => DataManagerFactory.GetSurfaceManager().GetSurface(ContentId);

        public GeologicalSurface(Feature f, SubLayer layer) : base(f, layer) { }
    }
}
