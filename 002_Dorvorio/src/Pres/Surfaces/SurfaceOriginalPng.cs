/*
 * Holds a surface's original image as Base64 PNG text plus its GDAL metadata, filled by Json.NET
 * through the attributed constructor, while the other constructors build id-only or error
 * instances. GetOriginalImagePngTexture decodes the stored text into a Texture2D.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using Dorvorio.Shared.Models.Surfaces;

namespace Dorvorio.Pres.Surfaces
{
    /// <summary>
    /// Surface Original Model
    /// </summary>
    public class SurfaceOriginalPng: SurfaceCloudServices
    {
        private bool IsDepthValueCorrect { get; }
        public GdalMetaData Metadata { get; set; }
        public string OriginalPngImage { get; set; }

        [JsonConstructor]
        public SurfaceOriginalPng(string isDepthValueCorrect,
            GdalMetaData metadata, string originalPngImage)
        {
            // bool.TryParse accepts only "true" or "false" in any letter case; null or any other
            // text leaves the flag false.
            bool.TryParse(isDepthValueCorrect, out var isDepthValueCorrectBool);
            IsDepthValueCorrect = isDepthValueCorrectBool;
            Metadata = metadata;
            OriginalPngImage = originalPngImage;
        }

        public SurfaceOriginalPng(Guid contentId)
        {
            ContentId = contentId;
        }
        
        public SurfaceOriginalPng() {}

        public SurfaceOriginalPng(string errorMessage, Guid contentId)
        {
            ErrorMessage = errorMessage;
            ContentId = contentId;
        }

        /// <summary>
        /// Convert.FromBase64String throws when OriginalPngImage is null, as it is after the
        /// id-only, parameterless or error constructors.
        /// </summary>
        public Texture2D GetOriginalImagePngTexture()
        {
            return LoadTextureFromBase64(OriginalPngImage);
        }
    }
}
