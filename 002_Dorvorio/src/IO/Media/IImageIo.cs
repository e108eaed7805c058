using System.Collections.Generic;
using UnityEngine;

namespace Dorvorio.IO.Media
{
    /// <summary>
    /// Loads images as textures.
    /// </summary>
    public interface IImageIo
    {
        /// <summary>
        /// Loads the images found at source.
        /// </summary>
        IList<Texture2D> Load(string source);
    }
}
