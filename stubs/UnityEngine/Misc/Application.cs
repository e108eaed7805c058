// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Platforms the engine runs on.</summary>
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    /// <summary>The running application: paths, platform, version, quit, logging events.</summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string s_DataPath;
        private static string s_PersistentDataPath;

        /// <summary>Raised on the main thread for every log message.</summary>
        public static event LogCallback logMessageReceived;
        /// <summary>Raised for every log message, from any thread.</summary>
        public static event LogCallback logMessageReceivedThreaded;
        /// <summary>Raised when the application quits.</summary>
        public static event Action quitting;
        /// <summary>Asked before quitting; any false cancels.</summary>
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;

        /// <summary>The running platform, from the OS.</summary>
        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>The program's version (Unity's bundle version; set by the start).</summary>
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Dorvorio";
        public static string companyName { get; set; } = "DefaultCompany";
        public static string identifier { get; set; } = "com.DefaultCompany.Dorvorio";
        public static string unityVersion => "2021.3.0f1";
        public static string buildGUID { get; set; } = string.Empty;
        public static bool isEditor { get; set; }
        public static bool isPlaying => true;
        public static bool isFocused { get; set; } = true;
        public static bool isBatchMode => true;
        public static bool isMobilePlatform => false;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Folder of the game data (set by the start; else the program's folder).</summary>
        public static string dataPath
        {
            get => s_DataPath ?? (s_DataPath = Path.Combine(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar), "Data"));
            set => s_DataPath = value;
        }

        /// <summary>Folder for files kept between runs (set by the start or the tests; else under the user's local data).</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (string.IsNullOrEmpty(baseDir)) baseDir = Path.GetTempPath();
                    s_PersistentDataPath = Path.Combine(baseDir, companyName, productName);
                }
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set => s_PersistentDataPath = value;
        }

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string temporaryCachePath
        {
            get
            {
                string p = Path.Combine(Path.GetTempPath(), companyName, productName);
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string consoleLogPath => Path.Combine(persistentDataPath, "Player.log");
        public static string absoluteURL => string.Empty;

        /// <summary>URLs the program asked to open (nothing is opened here).</summary>
        public static event Action<string> urlOpened;

        /// <summary>Opens a URL: raises urlOpened; a shell open only when OpenUrlsInShell is set.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
            urlOpened?.Invoke(url);
            if (OpenUrlsInShell)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
                catch (Exception e)
                {
                    Debug.LogWarning("OpenURL failed: " + e.Message);
                }
            }
        }

        /// <summary>Whether OpenURL starts the system's handler.</summary>
        public static bool OpenUrlsInShell { get; set; }

        /// <summary>Asks to quit: OnApplicationQuit and quitting run at the end of the frame; the loop then stops.</summary>
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList())
                    if (!f()) return;
            ExitCode = exitCode;
            PlayerLoop.RequestQuit();
        }

        /// <summary>The code passed to Quit.</summary>
        public static int ExitCode { get; private set; }

        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void RaiseFocus(bool focus) { isFocused = focus; focusChanged?.Invoke(focus); }

        internal static void RaiseLog(string condition, string stack, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stack, type);
            LogCallback main = logMessageReceived;
            if (main == null) return;
            PlayerLoop.RunOnMainThread(() => main(condition, stack, type));
        }

        public static bool CanStreamedLevelBeLoaded(string levelName) => false;
    }

}
