// Stand-in for BestHTTP (the Unity HTTP client, v2 API), written from this project's calls.
using UnityEngine;

namespace BestHTTP
{
    public partial class HTTPResponse
    {
        private Texture2D _texture;

        /// <summary>
        /// The body decoded as an image (PNG or JPEG) into a texture, made once; null when the
        /// body is not an image.
        /// </summary>
        public Texture2D DataAsTexture2D
        {
            get
            {
                if (_texture == null && Data.Length > 0)
                {
                    var texture = new Texture2D(2, 2);
                    _texture = texture.LoadImage(Data) ? texture : null;
                }

                return _texture;
            }
        }
    }
}
