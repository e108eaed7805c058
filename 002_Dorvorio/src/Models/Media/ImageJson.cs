using Dorvorio.IO.Serialization;
using UnityEngine;

namespace Dorvorio.Models.Media
{
    /// <summary>
    /// A texture in stored form: its PNG bytes (base64 in JSON). A null texture stores no bytes.
    /// </summary>
    public class ImageJson : ISerializable<Texture2D>
    {
        public byte[] ImageBytes;

        /// <summary>True when bytes are stored.</summary>
        public bool HasData => ImageBytes != null && ImageBytes.Length > 0;

        public ImageJson() { }

        public ImageJson(Texture2D source)
        {
            ImageBytes = source != null ? source.EncodeToPNG() : null;
        }

        /// <summary>
        /// Decodes the stored bytes into a new texture, or returns null when there are none or they
        /// do not decode.
        /// </summary>
        public Texture2D ToNiceObject()
        {
            if (!HasData)
            {
                return null;
            }
            var texture = new Texture2D(2, 2);
            return texture.LoadImage(ImageBytes) ? texture : null;
        }
    }
}
