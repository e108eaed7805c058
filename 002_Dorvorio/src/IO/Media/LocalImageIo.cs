/*
 * Reads each file in a folder as an image and returns those that decode, each named after its
 * file; a missing or empty folder gives an empty list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Dorvorio.IO.Media
{
    public class LocalImageIo : IImageIo
    {
        public IList<Texture2D> Load(string source)
        {
            var textures = new List<Texture2D>();

            if (!Directory.Exists(source))
            {
                return textures;
            }

            if (!Directory.GetFiles(source).Any())
            {
                return textures;
            }

            foreach (var file in Directory.GetFiles(source))
            {
                var byteData = File.ReadAllBytes(file);

                // The 2x2 size is only a placeholder, since LoadImage resizes the texture to the
                // decoded image; files that fail to decode are not added.
                var texture2D = new Texture2D(2, 2);
                if (texture2D.LoadImage(byteData))
                {
                    texture2D.name = Path.GetFileName(file);
                    textures.Add(texture2D);
                }
            }

            return textures;
        }
    }
}
