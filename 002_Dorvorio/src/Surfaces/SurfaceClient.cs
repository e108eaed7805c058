/*
 * Extends the shared surface model with Unity textures for a heightmap and a hillshade, plus
 * hillshade settings and a shapefile. The constructor passes the source surface's core values to
 * the base constructor, then assigns the remaining properties. The textures and the shapefile stay
 * null until a caller sets them.
 */
using EGIS.ShapeFileLib;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Surfaces;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Dorvorio.Surfaces
{
    public class SurfaceClient : Shared.Models.Surfaces.Surface
    {
        private Texture2D HeightmapTexture { get; set; }
        private Texture2D HillshadeTexture { get; set; }
        /// <summary>
        /// Starts as a default instance from the constructor; SetHillshadeSettings replaces it, so
        /// passing null makes GetHillshadeSettings return null.
        /// </summary>
        private HillShadeSettings HillShadeSettings { get; set; }
        /// <summary>
        /// The constructor never sets this.
        /// </summary>
        public ShapeFile ShapeFile { get; set; }

        /// <summary>
        /// Constructs a new instance of the SurfaceClient class using an existing surface object.
        /// </summary>
        /// <param name="surface">The ISurface object to use as a template for the client model.</param>
        public SurfaceClient(ISurface surface) : base(
            surface.Name,
            surface.ContentId,
            surface.ContentType,
            surface.DataType,
            surface.UtmZone,
            surface.GeodeticDatum,
            surface.GetMultiPolygon())
        {
            // Only the ISurface values in the base call and in these four assignments are carried
            // over.
            Domain = surface.Domain;
            UtmPosition = surface.UtmPosition;
            SurfaceProperty = surface.SurfaceProperty;
            SurfaceCoordinateUtilities = surface.SurfaceCoordinateUtilities;
            // Each client gets its own settings object, so clients share settings only when the
            // same instance is passed to SetHillshadeSettings.
            HillShadeSettings = new HillShadeSettings();
        }



        /// <summary>
        /// Stores the reference as given, so null clears the texture.
        /// </summary>
        public void SetHeightmapTexture(Texture2D heightmapTexture)
        {
            HeightmapTexture = heightmapTexture;
        }

        public void SetHillshadeTexture(Texture2D hillshadeTexture)
        {
            HillshadeTexture = hillshadeTexture;
        }

        public void SetHillshadeSettings(HillShadeSettings hillShadeSettings)
        {
            HillShadeSettings = hillShadeSettings;
        }

        public Texture2D GetHeightmapTexture() => HeightmapTexture;

        public Texture2D GetHillshadeTexture() => HillshadeTexture;

        public HillShadeSettings GetHillshadeSettings() => HillShadeSettings;
    }
}
