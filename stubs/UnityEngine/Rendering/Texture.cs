// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;

namespace UnityEngine
{
    /// <summary>Texture pixel formats.</summary>
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        R8 = 63
    }

    /// <summary>Texture filtering.</summary>
    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    /// <summary>Texture wrapping.</summary>
    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    /// <summary>Base of textures: size and sampling settings.</summary>
    public class Texture : Object
    {
        [SerializeField] protected int m_Width;
        [SerializeField] protected int m_Height;

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        /// <summary>
        /// U and V share one wrap mode here, so setting either sets both; Unity keeps them
        /// separate.
        /// </summary>
        public TextureWrapMode wrapModeU { get => wrapMode; set => wrapMode = value; }
        public TextureWrapMode wrapModeV { get => wrapMode; set => wrapMode = value; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        /// <summary>
        /// This is always 1 here, even for textures made with a mip chain.
        /// </summary>
        public int mipmapCount => 1;
        public Vector2 texelSize => new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f);
        /// <summary>
        /// This always returns a null pointer here, because there is no GPU texture.
        /// </summary>
        public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
    }

    /// <summary>A texture whose pixels live in memory; PNG/JPEG read and written with ImageSharp.</summary>
    public class Texture2D : Texture
    {
        [SerializeField] private Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Resize(width, height);
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color32(205, 205, 205, 205);
        }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, mipCount > 1, linear) { }

        internal Texture2D() : this(2, 2) { }

        /// <summary>
        /// The format is only recorded. Pixels are always stored as Color32, whatever format is
        /// given.
        /// </summary>
        public TextureFormat format { get; private set; }
        /// <summary>
        /// This is always true here. Apply(…, true) and LoadImage(…, true) do not make the texture
        /// unreadable, as they do in Unity.
        /// </summary>
        public bool isReadable => true;

        public bool Resize(int width, int height)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            m_Pixels = new Color32[m_Width * m_Height];
            return true;
        }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.format = format;
            return Resize(width, height);
        }
        public bool Reinitialize(int width, int height) => Resize(width, height);
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) => Resize(width, height, format, hasMipMap);

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            x = Wrap(x, m_Width);
            y = Wrap(y, m_Height);
            return m_Pixels[y * m_Width + x];
        }
        public Color GetPixel(int x, int y, int mipLevel) => GetPixel(x, y);

        private int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat) return ((v % size) + size) % size;
            return Mathf.Clamp(v, 0, size - 1);
        }

        /// <summary>Bilinear sample at normalized coordinates.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(a, b, fy);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }
        public void SetPixel(int x, int y, Color color, int mipLevel) => SetPixel(x, y, color);

        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);
        /// <summary>
        /// The mip level is ignored here, because the stub keeps only one level.
        /// </summary>
        public Color[] GetPixels(int mipLevel) => GetPixels();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
        public Color32[] GetPixels32(int mipLevel) => GetPixels32();

        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
        public void SetPixels(Color[] colors, int mipLevel) => SetPixels(colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int mipLevel) => SetPixels(x, y, blockWidth, blockHeight, colors);
        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_Pixels, colors.Length);
        }
        public void SetPixels32(Color32[] colors, int mipLevel) => SetPixels32(colors);
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        /// <summary>Raw RGBA32 bytes, bottom row first.</summary>
        public byte[] GetRawTextureData()
        {
            // The bytes are always four per pixel in RGBA order, whatever the format is. Unity
            // returns the data in the texture's own format.
            byte[] b = new byte[m_Pixels.Length * 4];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                b[i * 4] = m_Pixels[i].r;
                b[i * 4 + 1] = m_Pixels[i].g;
                b[i * 4 + 2] = m_Pixels[i].b;
                b[i * 4 + 3] = m_Pixels[i].a;
            }
            return b;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int n = Math.Min(m_Pixels.Length, data.Length / 4);
            for (int i = 0; i < n; i++) m_Pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
        }

        /// <summary>Uploads to the GPU in Unity; nothing to do here.</summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        /// <summary>
        /// This does nothing here, so the format and pixels stay unchanged.
        /// </summary>
        public void Compress(bool highQuality) { }

        /// <summary>Decodes PNG/JPEG (and the other formats ImageSharp reads) into the texture, resizing it.</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// The format keeps whatever value it had before, and markNonReadable has no effect. In
        /// Unity, loading an image also sets the texture's format.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            try
            {
                using (Image<Rgba32> img = Image.Load<Rgba32>(data))
                {
                    Resize(img.Width, img.Height);
                    img.ProcessPixelRows(acc =>
                    {
                        for (int y = 0; y < acc.Height; y++)
                        {
                            Span<Rgba32> row = acc.GetRowSpan(y);
                            int ty = m_Height - 1 - y;
                            for (int x = 0; x < row.Length; x++)
                                m_Pixels[ty * m_Width + x] = new Color32(row[x].R, row[x].G, row[x].B, row[x].A);
                        }
                    });
                }
                return true;
            }
            catch (Exception)
            {
                // Unity shows a red-on-white "?" texture of 8x8 on failure.
                Resize(8, 8);
                for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color32(255, 0, 0, 255);
                return false;
            }
        }

        private Image<Rgba32> ToImage()
        {
            Image<Rgba32> img = new Image<Rgba32>(Math.Max(1, m_Width), Math.Max(1, m_Height));
            img.ProcessPixelRows(acc =>
            {
                for (int y = 0; y < m_Height; y++)
                {
                    Span<Rgba32> row = acc.GetRowSpan(y);
                    int ty = m_Height - 1 - y;
                    for (int x = 0; x < m_Width; x++)
                    {
                        Color32 c = m_Pixels[ty * m_Width + x];
                        row[x] = new Rgba32(c.r, c.g, c.b, c.a);
                    }
                }
            });
            return img;
        }

        /// <summary>Encodes the pixels as PNG.</summary>
        public byte[] EncodeToPNG()
        {
            using (Image<Rgba32> img = ToImage())
            using (MemoryStream ms = new MemoryStream())
            {
                img.SaveAsPng(ms);
                return ms.ToArray();
            }
        }

        /// <summary>Encodes the pixels as JPEG.</summary>
        public byte[] EncodeToJPG() => EncodeToJPG(75);
        public byte[] EncodeToJPG(int quality)
        {
            using (Image<Rgba32> img = ToImage())
            using (MemoryStream ms = new MemoryStream())
            {
                img.SaveAsJpeg(ms, new JpegEncoder { Quality = Mathf.Clamp(quality, 1, 100) });
                return ms.ToArray();
            }
        }

        /// <summary>Reads pixels from the active render texture (all transparent here: nothing is drawn).</summary>
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, false);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, rt != null ? rt.BackgroundAt((int)source.x + x, (int)source.y + y) : Color.clear);
        }
    }

    /// <summary>A render target: size and the colour it is cleared to (nothing is drawn).</summary>
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
        }

        /// <summary>A render texture to hand back with ReleaseTemporary (a new one here: there is no pool).</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
        /// <summary>
        /// This does nothing here, because GetTemporary never reuses textures.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { }

        /// <summary>The render texture that ReadPixels reads.</summary>
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool enableRandomWrite { get; set; }
        /// <summary>
        /// Both this and Create always return true here, because no GPU resource exists. Release
        /// and DiscardContents do nothing.
        /// </summary>
        public bool IsCreated() => true;
        public bool Create() => true;
        public void Release() { }
        public void DiscardContents() { }

        /// <summary>The colour a camera that rendered into it cleared it to.</summary>
        internal Color ClearColor = Color.clear;
        /// <summary>
        /// The coordinates are ignored here, so every pixel reads as the last clear colour.
        /// </summary>
        internal Color BackgroundAt(int x, int y) => ClearColor;
    }

    /// <summary>A part of a texture with a pivot, as UI images and sprite renderers show.</summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds(new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
        public Texture2D associatedAlphaSplitTexture => null;
        public bool packed => false;

        /// <summary>A sprite of a texture's area; pivot in normalized coordinates.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, Vector4.zero);
        /// <summary>
        /// The extrude value is ignored here, and no mesh is generated for the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, Vector4 border)
        {
            if (texture == null) return null;
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                border = border,
                name = texture.name
            };
        }
    }

}
