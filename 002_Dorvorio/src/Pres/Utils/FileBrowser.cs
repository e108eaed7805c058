/*
 * Shows file dialogs by starting the zenity command-line tool with arguments built from the
 * request, then reading the chosen paths from its standard output. All four public methods go
 * through Run. Run returns an empty array on a cancel, on failure, or when the tool cannot start,
 * and each public method reports cancelled whenever no path came back. The calls block until the
 * dialog closes, and the callback runs synchronously on the calling thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Debug = UnityEngine.Debug;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// The system's file dialogs (open, save, pick folder), shown through the desktop's dialog
    /// tool (zenity). Where no dialog can be shown the pick counts as cancelled. Callbacks get
    /// (cancelled, path).
    /// </summary>
    public static class FileBrowser
    {
        /// <summary>Asks for one existing file with one of the extensions (none: any file).</summary>
        public static void OpenFilePanel(string title, string directory, string[] extensions, string buttonText, Action<bool, string> onDone)
        {
            var paths = Run(title, directory, null, extensions, false, false, false);
            // An empty result makes cancelled true and FirstOrDefault yields null, so the callback
            // receives (true, null).
            onDone?.Invoke(paths.Length == 0, paths.FirstOrDefault());
        }

        /// <summary>Asks for one or more existing files.</summary>
        public static void OpenFilesPanel(string title, string directory, string[] extensions, Action<bool, string[]> onDone)
        {
            var paths = Run(title, directory, null, extensions, true, false, false);
            onDone?.Invoke(paths.Length == 0, paths);
        }

        /// <summary>Asks where to save a file, suggesting a name.</summary>
        public static void SaveFilePanel(string title, string directory, string defaultName, string[] extensions, Action<bool, string> onDone)
        {
            var paths = Run(title, directory, defaultName, extensions, false, true, false);
            onDone?.Invoke(paths.Length == 0, paths.FirstOrDefault());
        }

        /// <summary>Asks for a folder.</summary>
        public static void OpenFolderPanel(string title, string directory, Action<bool, string> onDone)
        {
            var paths = Run(title, directory, null, null, false, false, true);
            onDone?.Invoke(paths.Length == 0, paths.FirstOrDefault());
        }

        private static string[] Run(string title, string directory, string fileName, string[] extensions, bool multiple, bool save, bool folder)
        {
            var args = "--file-selection --title=" + Quote(title ?? "Select");
            // When several files are picked, zenity returns them joined by "|", and the split
            // below relies on that separator.
            if (multiple) args += " --multiple --separator=\"|\"";
            if (save) args += " --save --confirm-overwrite";
            if (folder) args += " --directory";

            // Zenity preselects whatever --filename names. A trailing separator makes it open
            // inside the folder, so "/home/u/data" becomes "/home/u/data/". A joined file name
            // instead prefills the name to save.
            var start = string.IsNullOrEmpty(directory) ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) : directory;
            if (!string.IsNullOrEmpty(fileName)) start = Path.Combine(start, fileName);
            else if (!start.EndsWith(Path.DirectorySeparatorChar.ToString())) start += Path.DirectorySeparatorChar;
            args += " --filename=" + Quote(start);

            // Each extension becomes a glob: "csv", ".csv" and "*.csv" all turn into "*.csv".
            // Blank entries are dropped, and if none remain no filter is added, so every file is
            // shown.
            var patterns = extensions?.Where(e => !string.IsNullOrWhiteSpace(e)).Select(e => "*." + e.TrimStart('*', '.')).ToArray();
            if (patterns != null && patterns.Length > 0)
                args += " --file-filter=" + Quote(string.Join(" ", patterns));

            try
            {
                using var process = Process.Start(new ProcessStartInfo("zenity", args)
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                });
                // Process.Start can return null, and that case is treated the same as a cancel.
                if (process == null) return Array.Empty<string>();
                // The output is read to its end before waiting for exit, so a full output pipe
                // cannot keep the dialog process from finishing.
                var output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                // A non-zero exit code or empty output counts as no selection.
                if (process.ExitCode != 0 || output.Length == 0) return Array.Empty<string>();
                return output.Split('|').Where(p => p.Length > 0).ToArray();
            }
            catch (Exception e)
            {
                // The exception is caught when the tool cannot be started, for example when zenity
                // is not installed. The warning is logged and the pick behaves as cancelled.
                Debug.LogWarning("No file dialog available: " + e.Message);
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Wraps the text in double quotes and escapes inner quotes with a backslash, so My "A"
        /// becomes "My \"A\"".
        /// </summary>
        private static string Quote(string s) => "\"" + s.Replace("\"", "\\\"") + "\"";
    }
}
