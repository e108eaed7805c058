using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    public class TextureScaler
    {
        public static Texture2D Scaled(Texture2D src, int width, int height, FilterMode mode = FilterMode.Trilinear)
        {
            var r = new Rect(0, 0, width, height);

            // Leaves the scaled image in the active render target, which the ReadPixels calls
            // below read from.
            Gpu_scale(src, width, height, mode);

            //Get rendered data back to a new texture
            var result = new Texture2D(width, height, TextureFormat.ARGB32, true);
            result.Reinitialize(width, height);
            // Reads from the current render target, so no other rendering may happen between this
            // and Gpu_scale.
            result.ReadPixels(r, 0, 0, true);
            ReleaseActiveTarget();
            result.Apply(true);
            return result;
        }

        public static Texture2D Scale(Texture2D tex, int width, int height, FilterMode mode = FilterMode.Trilinear)
        {
            var r = new Rect(0, 0, width, height);
            Gpu_scale(tex, width, height, mode);

            // Update new texture
            tex.Reinitialize(width, height);
            tex.ReadPixels(r, 0, 0, true);
            ReleaseActiveTarget();
            tex.Apply(true);

            return tex;
        }

        // Internal unility that renders the source texture into the RTT - the scaling method itself.
        private static void Gpu_scale(Texture2D src, int width, int height, FilterMode fmode)
        {
            //We need the source texture in VRAM because we render with it
            src.filterMode = fmode;
            // Pushes pending pixel changes to the GPU so that drawing uses them.
            src.Apply(true);

            //Using RTT for best quality and performance.
            var rtt = RenderTexture.GetTemporary(width, height, 32);
            // A temporary render target is taken on every call and is released by the caller.
            Graphics.SetRenderTarget(rtt);

            //Setup 2D matrix in range 0..1, so nobody needs to care about sized
            GL.LoadPixelMatrix(0, 1, 1, 0);

            //Then clear & draw the texture to fill the entire RTT.
            GL.Clear(true, true, new Color(0, 0, 0, 0));
            Graphics.DrawTexture(new Rect(0, 0, 1, 1), src);
        }

        private static void ReleaseActiveTarget()
        {
            var rtt = RenderTexture.active;
            RenderTexture.active = null;
            if (rtt != null)
                RenderTexture.ReleaseTemporary(rtt);
        }
    }
}
