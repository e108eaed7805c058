// Stand-in for OpenCV for Unity (image processing), written from this project's calls.
using OpenCVForUnity.CoreModule;
using UnityEngine;

namespace OpenCVForUnity.UnityUtils
{
    /// <summary>
    /// Copies between Unity textures and matrices. Textures start at the bottom row and matrices
    /// at the top, so rows are flipped both ways. Channels are RGBA, RGB or gray.
    /// </summary>
    public static class Utils
    {
        /// <summary>Copies the texture's pixels into the matrix (resized to the texture if needed).</summary>
        public static void texture2DToMat(Texture2D texture2D, Mat mat)
        {
            int w = texture2D.width, h = texture2D.height;
            int type = mat.empty() ? CvType.CV_8UC4 : mat.type();
            mat.Create(h, w, type);
            int c = mat.channels();
            var pixels = texture2D.GetPixels32();
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    var p = pixels[(h - 1 - y) * w + x];
                    int o = (y * w + x) * c;
                    if (c == 1)
                    {
                        mat.Data[o] = System.Math.Round(0.299 * p.r + 0.587 * p.g + 0.114 * p.b);
                        continue;
                    }
                    mat.Data[o] = p.r;
                    mat.Data[o + 1] = p.g;
                    mat.Data[o + 2] = p.b;
                    if (c == 4)
                    {
                        mat.Data[o + 3] = p.a;
                    }
                }
            }
        }

        /// <summary>Copies the matrix into the texture's pixels (the texture must have the matrix's size).</summary>
        public static void matToTexture2D(Mat mat, Texture2D texture2D)
        {
            int w = mat.cols(), h = mat.rows(), c = mat.channels();
            if (texture2D.width != w || texture2D.height != h)
            {
                throw new System.ArgumentException("The Texture2D object has to be of the same size as the Mat.");
            }
            var pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int o = (y * w + x) * c;
                    byte r = (byte)mat.Data[o];
                    pixels[(h - 1 - y) * w + x] = c == 1
                        ? new Color32(r, r, r, 255)
                        : new Color32(r, (byte)mat.Data[o + 1], (byte)mat.Data[o + 2], c == 4 ? (byte)mat.Data[o + 3] : (byte)255);
                }
            }
            texture2D.SetPixels32(pixels);
            texture2D.Apply();
        }
    }
}
