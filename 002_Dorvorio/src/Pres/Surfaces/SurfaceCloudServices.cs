using System;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json;
using UnityEngine;

namespace Dorvorio.Pres.Surfaces
{
    /// <summary>
    /// Base for surface records fetched from storage; ContentType is always "Surface".
    /// </summary>
    public abstract class SurfaceCloudServices : IContentModel
    {
        public string ContentType { get; }
        public Guid ContentId { get; set; }
        public string ErrorMessage { get; set; }
        public SurfaceCloudServices()
        {
            ContentType = "Surface";
        }
        protected Texture2D LoadTextureFromBase64(string base64)
        {
            // Convert the Base64 string back to a byte array
            var bytes = Convert.FromBase64String(base64);

            // Create a new Texture2D and load the image data into it
            var texture = new Texture2D(2,2);
            texture.LoadImage(bytes);

            return texture;
        }
    }
}
