// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;

namespace UnityEngine
{
    /// <summary>A screen resolution.</summary>
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => string.Format("{0} x {1} @ {2}Hz", width, height, refreshRate);
    }

    /// <summary>Full screen modes.</summary>
    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    /// <summary>The screen: size and resolutions, kept as the start and the program set them.</summary>
    public static class Screen
    {
        private static int s_Width = 1920;
        private static int s_Height = 1080;

        public static int width { get => s_Width; set => s_Width = value; }
        public static int height { get => s_Height; set => s_Height = value; }
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static int sleepTimeout { get; set; }
        /// <summary>
        /// The whole screen is always returned, unlike Unity, which leaves out areas such as
        /// notches on devices that have them.
        /// </summary>
        public static Rect safeArea => new Rect(0f, 0f, s_Width, s_Height);

        /// <summary>The resolutions the display offers (set by the start).</summary>
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }
        };

        /// <summary>
        /// This stub reports the window size at a fixed 60 Hz, unlike Unity, which reports the
        /// desktop's resolution when running in a window.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = s_Width, height = s_Height, refreshRate = 60 };

        /// <summary>Raised when the size changes.</summary>
        public static event Action<int, int> SizeChanged;

        /// <summary>
        /// The new size applies, and SizeChanged fires, at once, unlike Unity, which switches the
        /// resolution when the current frame is finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
            SizeChanged?.Invoke(width, height);
        }

        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            fullScreenMode = mode;
            SetResolution(width, height, mode != FullScreenMode.Windowed);
        }

        /// <summary>
        /// The preferred refresh rate is ignored in this stub, unlike Unity, which requests it from
        /// the display.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
    }

    /// <summary>A display.</summary>
    public class Display
    {
        public static Display main { get; } = new Display();
        public static Display[] displays { get; } = { main };

        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;
        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;
        public bool active => true;
        public void Activate() { }
    }
}
