/*
 * Creates, loads, saves and rotates Unity textures for thumbnails, screenshots and images.
 * Screenshots run as a coroutine hosted by the input handler: after the frame ends, the active
 * camera renders into a temporary render texture, whose pixels are read back into a new texture
 * and handed to a callback. File loaders fall back to the theme's warning icon when the path does
 * not exist. Byte loaders either decode PNG/JPEG data or copy raw RGB24 pixels of a known size.
 * Saving always writes PNG-encoded bytes.
 */
using System;
using System.Collections;
using System.IO;
using BestHTTP;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Startup;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    public static class ImageUtils
    {
        public static readonly int ThumbnailWidth = 96;
        public static readonly int ThumbnailHeight = 64;

        /// <summary>
        /// Any texture of exactly 8 × 8 pixels counts, whatever its content.
        /// </summary>
        public static bool IsErrorTexture(this Texture2D tex) => tex.width == 8 && tex.height == 8;

        /// <summary>
        /// Take a screenshot of the active camera.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="onFinished"></param>
        public static void TakeScreenshot(int width, int height, Action<Texture2D> onFinished)
        {
            // Returns at once; onFinished runs later from the coroutine, with a new texture that
            // the caller then owns.
            InputHandler.Instance.StartCoroutine(ScreenshotTimer(width, height, onFinished));
        }

        private static IEnumerator ScreenshotTimer(int width, int height, Action<Texture2D> onFinished)
        {
            // The camera is re-rendered into the texture only after the current frame has
            // finished.
            yield return new WaitForEndOfFrame();
            var camera = CameraManager.Instance.ActiveCamera.Camera;
            // A new RenderTexture is made on every call and is released once the pixels are read.
            var renderTexture = new RenderTexture(width, height, 24);
            camera.targetTexture = renderTexture;
            var bytes = new Texture2D(width, height, TextureFormat.RGB24, false);
            camera.Render();
            // ReadPixels copies from the active render texture, so it must be set after Render and
            // before the read; the camera target and active texture are then cleared so the camera
            // draws to the screen again.
            RenderTexture.active = renderTexture;
            bytes.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            bytes.Apply();
            camera.targetTexture = null;
            RenderTexture.active = null;
            renderTexture.DiscardContents();
            renderTexture.Release();
            UnityEngine.Object.Destroy(renderTexture);
            onFinished.Invoke(bytes);
        }
        public static Texture2D LoadThumbnailFromFile(string path)
        {
            if (File.Exists(path))
            {
                return LoadThumbnailFromBytes(File.ReadAllBytes(path));
            }
            // A missing file returns the theme's shared warning icon texture, not a new texture.
            return ApplicationSettings.Theme.UiStyle.UiIcons.Warning.texture;
        }

        public static Texture2D LoadThumbnailFromBytes(byte[] bytes)
        {

            // LoadRawTextureData copies bytes straight into the pixel buffer without decoding, so
            // the data must be raw RGB24 of 96 × 64 × 3 = 18432 bytes; too little data throws.
            var tex = new Texture2D(ThumbnailWidth, ThumbnailHeight, TextureFormat.RGB24, false);
            tex.LoadRawTextureData(bytes);
            tex.Apply();

            return tex;
        }

        public static Texture2D LoadTextureFromPath(string path)
        {
            if (File.Exists(path))
            {
                return LoadTextureFromBytes(File.ReadAllBytes(path));
            }
            return ApplicationSettings.Theme.UiStyle.UiIcons.Warning.texture;
        }

        /// <summary>
        /// The 2 × 2 size is only a placeholder, because LoadImage resizes the texture to the
        /// decoded image.
        /// </summary>
        public static Texture2D LoadTextureFromBytes(this byte[] imageBytes) => LoadTextureFromBytes(imageBytes, 2, 2);

        public static Texture2D LoadTextureFromBytes(this byte[] imageBytes, int width, int height)
        {
            var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
            tex.LoadImage(imageBytes);
            tex.Apply(false);
            return tex;
        }

        public static Texture2D LoadTextureFromBytesRaw(byte[] imageBytes, int width, int height)
        {
            var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
            // Raw data must hold width × height × 3 bytes, with no header.
            tex.LoadRawTextureData(imageBytes);
            tex.Apply();
            return tex;
        }

        private static ImageType TryGetImageType(string fileName)
        {
            // Matching uses Contains on the lower-cased name, not the ending, and tests JPEG
            // before PNG, so "a.jpg.png" counts as Jpg.
            var format = fileName.ToLower();
            if (format.Contains(".jpg") || format.Contains(".jpeg"))
            {
                return ImageType.Jpg;
            }

            if (format.Contains(".png"))
            {
                return ImageType.Png;
            }

            return ImageType.Unknown;
        }

        public static bool TryLoadTextureFromBytes(byte[] data, string fileName, out Texture2D tex)
        {
            return TryLoadTextureFromBytes(data, TryGetImageType(fileName), out tex);
        }

        public static bool TryLoadTextureFromBytes(byte[] data, ImageType fileType, out Texture2D tex)
        {
            Texture2D GetTexture()
            {
                switch (fileType)
                {
                    // JPEG decodes into RGB24 without alpha and PNG into ARGB32, which keeps
                    // transparency; Unknown yields null, so the method returns false with tex
                    // null.
                    case ImageType.Unknown:
                        return null;
                    case ImageType.Jpg:
                        var texJpg = new Texture2D(0, 0, TextureFormat.RGB24, false);
                        texJpg.LoadImage(data);
                        return texJpg;
                    case ImageType.Png:
                        var texPng = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                        texPng.LoadImage(data);
                        return texPng;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(fileType), fileType, null);
                }
            }

            tex = GetTexture();
            return tex != null;
        }

        public static void SaveToDisk(Texture2D image,string path, string fileName)
        {
            // Joins path and name with '/' and appends ".png", which the next overload then keeps.
            SaveToDisk(image, path + "/" + fileName + ".png");
        }

        public static void SaveToDisk(Texture2D texture, string path)
        {
            var bytes = texture.EncodeToPNG();
            // The bytes are PNG whatever the ending; the case-sensitive check only decides whether
            // ".png" is appended, so "shot.PNG" becomes "shot.PNG.png".
            if (!path.EndsWith(".png") && !path.EndsWith(".jpg") && !path.EndsWith(".jpeg"))
            {
                path = path + ".png";
            }

            File.WriteAllBytes(path, bytes);
        }

        public static void SaveToDisk(string url,string path)
        {
            // The download is asynchronous: the file appears only once the callback runs, and
            // nothing is written for an unsuccessful response.
            AppManagers.SessionManager.Instance.WebClient.GetContentFromUrl(url, (originalRequest, response) =>
            {
                if (response.IsSuccess)
                {
                    SaveToDisk(response.DataAsTexture2D, path);
                }
            });
        }

        public static string[] SupportedImageExtensions = new[] { ".jpg", ".jpeg", ".png" };

        public static bool IsImage(string fileName)
        {
            // The name is lower-cased and compared by its ending, so "A.PNG" counts as an image.
            var formatFileName = fileName.ToLower();
            foreach (var extension in SupportedImageExtensions)
            {
                if (formatFileName.EndsWith(extension))
                    return true;
            }
            return false;
        }

        public static Texture2D RotateTexture(this Texture2D originTexture, double angle)
        {
            Texture2D newTexture = new Texture2D(originTexture.width, originTexture.height);
            Color32[] resultPixels = newTexture.GetPixels32();
            Color32[] originPixels = originTexture.GetPixels32();
            int width = originTexture.width;
            int height = originTexture.height;
            int offset_x = 0; // Changing start point of original image
            int offset_y = 0; // Changing start point of original image
            // Degrees are converted to radians for RotateSquare. The result has the source's size,
            // so the centring offsets in the index below are zero and each rotated pixel lands at
            // j + i × width.
            var rotatedOrigin = RotateSquare(originPixels, (2 * Math.PI * angle) / 360, originTexture);
            for (var i = 0; i < height; i++)
            {
                for (var j = 0; j < width; j++)
                {
                    resultPixels[(newTexture.width / 2) - (width / 2) + offset_x + j + ((newTexture.width * ((newTexture.height / 2) - (height / 2) + offset_y + i))) + 0] = rotatedOrigin[j + (i * width)];
                }
            }
            newTexture.SetPixels32(resultPixels);
            newTexture.Apply();
            return newTexture;
        }
        static Color32[] RotateSquare(Color32[] arr, double phi, Texture2D originTexture)
        {
            int x, y, i, j;
            double sn = Math.Sin(phi);
            double cs = Math.Cos(phi);
            // arr2 is a fresh pixel copy used as the output buffer, so arr is only read.
            Color32[] arr2 = originTexture.GetPixels32();
            int w = originTexture.width;
            int h = originTexture.height;
            int xc = w / 2;
            int yc = h / 2;

            for (j = 0; j < h; j++)
            {
                for (i = 0; i < w; i++)
                {
                    // Each destination pixel's offset from the centre is rotated back to find its
                    // source pixel, truncated to whole pixels; sources outside the image leave it
                    // transparent, so corners cut off by the rotation are lost. At 90° (sin 1, cos
                    // 0), destination (i, j) reads source (j − yc + xc, xc − i + yc).
                    arr2[j * w + i] = new Color32(0, 0, 0, 0);

                    x = (int)(cs * (i - xc) + sn * (j - yc) + xc);
                    y = (int)(-sn * (i - xc) + cs * (j - yc) + yc);
                    if ((x > -1) && (x < w) && (y > -1) && (y < h))
                    {
                        arr2[j * w + i] = arr[y * w + x];
                    }
                }
            }

            return arr2;
        }
    }
}
