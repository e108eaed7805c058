using UnityEngine;

namespace Dorvorio.Surfaces
{
    /// <summary>
    /// The three textures a surface's material is built from, as the surface's settings want
    /// them: the height map, the hillshade (plain white while hillshading is off) and the outline
    /// of the area that has data (fully transparent while the outline is off).
    /// </summary>
    public class SurfaceHeightMap
    {
        private readonly SurfaceObject2D _surface;
        private Texture2D _outlineSource;
        private Texture2D _outline;
        private static Texture2D _white;
        private static Texture2D _clear;

        public SurfaceHeightMap(SurfaceObject2D surface)
        {
            _surface = surface;
        }

        /// <summary>The surface's height map; null when it has none.</summary>
        public Texture2D GetHeightMapTexture2D() => _surface.SurfaceClient.GetHeightmapTexture();

        /// <summary>The hillshade while hillshading is on (null when the surface has none), else white.</summary>
        public Texture2D GetHillshadeTexture2D() => _surface.SurfacePopupUserSettings.HillShadeToggle
            ? _surface.SurfaceClient.GetHillshadeTexture()
            : _white ??= Plain(Color.white);

        /// <summary>
        /// While the outline is on, a texture of the height map's size with the edge pixels of the
        /// data area opaque white (null without a height map); else transparent.
        /// </summary>
        public Texture2D GetOutLneMapTexture2D()
        {
            if (!_surface.ShowOutline)
                return _clear ??= Plain(Color.clear);

            var heightMap = GetHeightMapTexture2D();
            if (heightMap == null)
                return null;
            // Rebuilt only when the height map is replaced.
            if (_outline == null || _outlineSource != heightMap)
            {
                _outline = Outline(heightMap);
                _outlineSource = heightMap;
            }
            return _outline;
        }

        /// <summary>
        /// A pixel with data (alpha above 0) is an edge when it lies on the border or one of its
        /// four neighbours has no data.
        /// </summary>
        private static Texture2D Outline(Texture2D heightMap)
        {
            int width = heightMap.width, height = heightMap.height;
            var source = heightMap.GetPixels32();
            var result = new Color32[source.Length];
            bool HasData(int x, int y) => x >= 0 && y >= 0 && x < width && y < height && source[y * width + x].a > 0;

            for (var y = 0; y < height; y++)
            for (var x = 0; x < width; x++)
            {
                var edge = HasData(x, y) &&
                           !(HasData(x - 1, y) && HasData(x + 1, y) && HasData(x, y - 1) && HasData(x, y + 1));
                result[y * width + x] = edge ? new Color32(255, 255, 255, 255) : new Color32(0, 0, 0, 0);
            }

            var outline = new Texture2D(width, height) { filterMode = FilterMode.Point };
            outline.SetPixels32(result);
            outline.Apply();
            return outline;
        }

        private static Texture2D Plain(Color color)
        {
            var texture = new Texture2D(1, 1);
            texture.SetPixels(new[] { color });
            texture.Apply();
            return texture;
        }
    }
}
