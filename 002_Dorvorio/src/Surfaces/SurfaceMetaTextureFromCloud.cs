using System;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Surfaces;
using UnityEngine;

namespace Dorvorio.Surfaces
{
    /// <summary>
    /// The images stored with a surface in the cloud (base64 PNG text) and its GDAL metadata; the
    /// surface manager caches one per surface.
    /// </summary>
    public class SurfaceMetaTextureFromCloud
    {
        /// <summary>
        /// The surface the images belong to.
        /// </summary>
        public Guid ContentId { get; set; }

        /// <summary>
        /// Empty images, for filling in by property (as the JSON reader does).
        /// </summary>
        public SurfaceMetaTextureFromCloud()
        {
        }

        /// <summary>
        /// Empty images of the given surface.
        /// </summary>
        public SurfaceMetaTextureFromCloud(Guid contentId)
        {
            ContentId = contentId;
        }

        public GdalMetaData Metadata { get; set; }

        /// <summary>
        /// The height map image, base64 encoded.
        /// </summary>
        public string HeightMap { get; set; }

        /// <summary>
        /// The hill shade image, base64 encoded.
        /// </summary>
        public string HillShade { get; set; }

        /// <summary>
        /// The surface as first uploaded, base64 encoded; null when the cloud did not keep it.
        /// </summary>
        public string OriginalSurfaceImage { get; set; }

        /// <summary>
        /// The height map decoded into a texture; null when there is none.
        /// </summary>
        public Texture2D GetHeightMapTexture()
        {
            return Decode(HeightMap);
        }

        /// <summary>
        /// The hill shade decoded into a texture; null when there is none.
        /// </summary>
        public Texture2D GetHillShadeTexture()
        {
            return Decode(HillShade);
        }

        private static Texture2D Decode(string base64)
        {
            return string.IsNullOrEmpty(base64) ? null : ImageUtils.LoadTextureFromBytes(Convert.FromBase64String(base64));
        }
    }
}
