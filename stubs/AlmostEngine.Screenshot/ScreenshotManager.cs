// Stand-in for AlmostEngine Ultimate Screenshot Creator (AlmostEngine.Screenshot), written from this project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AlmostEngine.Screenshot
{
    /// <summary>One capture size.</summary>
    [Serializable]
    public class ScreenshotResolution
    {
        /// <summary>Whether this resolution is captured.</summary>
        public bool m_Active = true;

        /// <summary>Display name.</summary>
        public string m_ResolutionName = "";

        /// <summary>Width in pixels.</summary>
        public int m_Width;

        /// <summary>Height in pixels.</summary>
        public int m_Height;

        /// <summary>Aspect ratio label, e.g. "16:9".</summary>
        public string m_Ratio;
    }

    /// <summary>An overlay (e.g. a watermark) put on the captures while active.</summary>
    [Serializable]
    public class ScreenshotOverlay
    {
        /// <summary>Whether the overlay is shown on captures.</summary>
        public bool m_Active = true;
    }

    /// <summary>Where captures go, the file name and the resolutions and overlays.</summary>
    [Serializable]
    public class ScreenshotConfig
    {
        /// <summary>Base folder kind.</summary>
        public ScreenshotNameParser.DestinationFolder m_DestinationFolder = ScreenshotNameParser.DestinationFolder.PICTURES_FOLDER;

        /// <summary>Folder used with CUSTOM_FOLDER.</summary>
        public string m_RootedPath = "";

        /// <summary>Sub-folder of the base folder.</summary>
        public string m_RelativePath = "Screenshots";

        /// <summary>File name pattern; {width}, {height}, {date} and {time} are replaced.</summary>
        public string m_FileName = "{width}x{height}-{date}-{time}";

        /// <summary>Resolutions captured (the active ones).</summary>
        public List<ScreenshotResolution> m_Resolutions = new List<ScreenshotResolution>();

        /// <summary>Overlays put on the captures.</summary>
        public List<ScreenshotOverlay> m_Overlays = new List<ScreenshotOverlay>();
    }

    /// <summary>Builds capture folders and file names.</summary>
    public static class ScreenshotNameParser
    {
        /// <summary>Base folder kinds.</summary>
        public enum DestinationFolder
        {
            CUSTOM_FOLDER,
            DATA_PATH,
            PERSISTENT_DATA_PATH,
            PICTURES_FOLDER
        }

        /// <summary>The folder for a destination kind and a relative path (for CUSTOM_FOLDER the path itself).</summary>
        public static string ParsePath(DestinationFolder destinationFolder, string path)
        {
            path = path ?? "";
            switch (destinationFolder)
            {
                case DestinationFolder.DATA_PATH:
                    return Path.Combine(Application.dataPath, path);
                case DestinationFolder.PERSISTENT_DATA_PATH:
                    return Path.Combine(Application.persistentDataPath, path);
                case DestinationFolder.PICTURES_FOLDER:
                    // Machines without a pictures folder fall back to the persistent data folder.
                    var pictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    return Path.Combine(string.IsNullOrEmpty(pictures) ? Application.persistentDataPath : pictures, path);
                default:
                    return path;
            }
        }

        /// <summary>The file name for a resolution, with the pattern's tokens replaced and ".png" added.</summary>
        public static string ParseFileName(string pattern, ScreenshotResolution resolution, DateTime time)
        {
            string name = (pattern ?? "screenshot")
                .Replace("{width}", resolution.m_Width.ToString())
                .Replace("{height}", resolution.m_Height.ToString())
                .Replace("{date}", time.ToString("yyyy-MM-dd"))
                .Replace("{time}", time.ToString("HH-mm-ss"));
            return name + ".png";
        }
    }

    /// <summary>
    /// Captures the screen at each active resolution into PNG files in the configured folder.
    /// The engine draws nothing, so each capture is the size of its resolution and holds the
    /// main camera's background colour.
    /// </summary>
    public class ScreenshotManager : MonoBehaviour
    {
        /// <summary>Folder, file name, resolutions and overlays.</summary>
        public ScreenshotConfig m_Config = new ScreenshotConfig();

        private string _lastExportPath;

        /// <summary>Captures every active resolution (the screen size when none is active) to files.</summary>
        public void Capture()
        {
            var folder = GetExportFolder();
            Directory.CreateDirectory(folder);
            var resolutions = m_Config.m_Resolutions.FindAll(r => r.m_Active);
            if (resolutions.Count == 0)
            {
                resolutions.Add(new ScreenshotResolution { m_Width = Screen.width, m_Height = Screen.height, m_ResolutionName = "Screen" });
            }
            var now = DateTime.Now;
            foreach (var resolution in resolutions)
            {
                var file = Path.Combine(folder, ScreenshotNameParser.ParseFileName(m_Config.m_FileName, resolution, now));
                File.WriteAllBytes(file, Render(resolution));
                _lastExportPath = file;
            }
        }

        /// <summary>The file of the last capture, or the export folder before any capture.</summary>
        public string GetExportPath()
        {
            return _lastExportPath ?? GetExportFolder();
        }

        private string GetExportFolder()
        {
            return string.IsNullOrEmpty(m_Config.m_RootedPath)
                ? ScreenshotNameParser.ParsePath(m_Config.m_DestinationFolder, m_Config.m_RelativePath)
                : m_Config.m_RootedPath;
        }

        private static byte[] Render(ScreenshotResolution resolution)
        {
            int width = Math.Max(1, resolution.m_Width);
            int height = Math.Max(1, resolution.m_Height);
            var camera = Camera.main;
            var background = camera != null ? camera.backgroundColor : Color.black;
            var texture = new Texture2D(width, height);
            var pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = background;
            texture.SetPixels(pixels);
            texture.Apply();
            return texture.EncodeToPNG();
        }
    }
}
