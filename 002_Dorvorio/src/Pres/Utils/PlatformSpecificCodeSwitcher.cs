/*
 * Gives the rest of the client one place for dialog, link, quit and logging calls. Each import
 * method opens FileBrowser with a fixed title and extension list, starting in the folder that
 * UploadManager last recorded. Remember wraps a callback so that the chosen file's folder is
 * stored back in UploadManager before the caller's callback runs, which makes the next dialog open
 * there. The multi-file and folder pickers skip this step. The save helpers add an extension, and
 * the JSON helper also writes the file and logs the outcome.
 */
using System;
using System.IO;
using Dorvorio.Core.Managers.AppManagers;
using Newtonsoft.Json;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// What differs between the platforms the client runs on: file dialogs for importing and
    /// exporting, opening links, quitting and logging. Dialog callbacks get (cancelled, path).
    /// </summary>
    public static class PlatformSpecificCodeSwitcher
    {
        /// <summary>
        /// Extensions are listed without dots, and FileBrowser turns each one into a pattern such
        /// as "*.png".
        /// </summary>
        private static readonly string[] ImageExtensions = { "png", "jpg", "jpeg" };
        private static readonly string[] ExcelExtensions = { "xlsx", "xlsm", "xls" };
        private static readonly string[] PolygonExtensions = { "shp", "json", "geojson" };
        private static readonly string[] SurfaceExtensions = { "xyz", "txt", "dat", "zmap", "grd", "json", "tif", "tiff" };
        private static readonly string[] DataFileExtensions = { "las", "csv" };

        /// <summary>
        /// This is null when UploadManager has no instance, and FileBrowser then starts in the
        /// user's home folder.
        /// </summary>
        private static string LastFolder => UploadManager.Instance != null ? UploadManager.Instance.GetLastUsedPath() : null;

        /// <summary>
        /// Only a real pick is remembered, and what gets stored is the folder, not the file. For
        /// "/data/a.xyz" the stored value is "/data".
        /// </summary>
        private static Action<bool, string> Remember(Action<bool, string> onDone) => (cancelled, path) =>
        {
            if (!cancelled && !string.IsNullOrEmpty(path) && UploadManager.Instance != null)
                UploadManager.Instance.SaveLastUsedPath(Path.GetDirectoryName(path));
            onDone?.Invoke(cancelled, path);
        };

        public static void ImportImage(Action<bool, string> onDone) =>
            FileBrowser.OpenFilePanel("Import image", LastFolder, ImageExtensions, "Import", Remember(onDone));

        public static void ImportExcelFile(Action<bool, string> onDone) =>
            FileBrowser.OpenFilePanel("Import Excel file", LastFolder, ExcelExtensions, "Import", Remember(onDone));

        public static void ImportPolygon(Action<bool, string> onDone) =>
            FileBrowser.OpenFilePanel("Import shape", LastFolder, PolygonExtensions, "Import", Remember(onDone));

        public static void ImportSurface(Action<bool, string> onDone) =>
            FileBrowser.OpenFilePanel("Import surface", LastFolder, SurfaceExtensions, "Import", Remember(onDone));

        public static void ImportDataFile(Action<bool, string> onDone) =>
            FileBrowser.OpenFilePanel("Import data file", LastFolder, DataFileExtensions, "Import", Remember(onDone));

        /// <summary>Any file, or one with the given extensions.</summary>
        public static void ImportDocumentGeneric(Action<bool, string> onDone, params string[] extensions) =>
            FileBrowser.OpenFilePanel("Select file", LastFolder, extensions, "Select", Remember(onDone));

        /// <summary>
        /// onDone is passed straight through without Remember, so a multi-file pick does not update
        /// the remembered folder.
        /// </summary>
        public static void ImportMultipleDocumentGeneric(Action<bool, string[]> onDone, string[] extensions = null) =>
            FileBrowser.OpenFilesPanel("Select files", LastFolder, extensions, onDone);

        /// <summary>Asks where to save an Excel file; the path gets the .xlsx extension.</summary>
        public static void ExportExcelFile(string defaultName, Action<bool, string> onDone)
        {
            // Appends .xlsx unless the name already ends with it in any letter case. "Report"
            // becomes "Report.xlsx", while "Report.XLSX" stays as it is.
            var name = defaultName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) ? defaultName : defaultName + ".xlsx";
            // Remember runs first and stores the folder of the path as picked, and the extension
            // is then added by the inner callback. Adding the extension does not change the
            // folder.
            FileBrowser.SaveFilePanel("Export Excel file", LastFolder, name, new[] { "xlsx" }, Remember((cancelled, path) =>
            {
                // The dialog can return a name without the extension, so it is added here. The
                // cancelled check comes first because path is null after a cancel.
                if (!cancelled && !path.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
                    path += ".xlsx";
                onDone?.Invoke(cancelled, path);
            }));
        }

        /// <summary>Asks where to save, then writes the object as JSON there.</summary>
        public static void SaveJsonFileToDisk(string fileName, object data)
        {
            // The filter comes from the suggested name's extension, so "layout.json" gives "json".
            // A name with no extension gives an empty entry, which FileBrowser drops, so every
            // file is then shown.
            FileBrowser.SaveFilePanel("Save file", LastFolder, fileName, new[] { Path.GetExtension(fileName).TrimStart('.') }, Remember((cancelled, path) =>
            {
                // A cancel writes nothing and logs nothing.
                if (cancelled) return;
                try
                {
                    // The file is replaced if it exists; the dialog has already asked the user to
                    // confirm overwriting it.
                    File.WriteAllText(path, JsonConvert.SerializeObject(data));
                    Log($"Saved {path}", false);
                }
                catch (Exception e)
                {
                    // A write failure is only logged as an error, and the caller receives no
                    // result either way.
                    Log($"Failed saving {path}: {e.Message}");
                }
            }));
        }

        /// <summary>Asks for a folder, starting from the given one.</summary>
        public static void OpenFileWindow(string startFolder, Action<bool, string> onDone) =>
            FileBrowser.OpenFolderPanel("Select folder", string.IsNullOrEmpty(startFolder) ? LastFolder : startFolder, onDone);

        /// <summary>The user's downloads folder.</summary>
        public static string GetDownloadsPath()
        {
            // The path is built from the home folder and is not checked to exist.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        public static void OpenUrl(string url)
        {
            Application.OpenURL(url);
        }

        public static void QuitApplication()
        {
            // Application.Quit has no effect inside the Unity editor.
            Application.Quit();
        }

        /// <summary>Writes to the log, as an error unless isError is false.</summary>
        public static void Log(string message, bool isError = true)
        {
            // Messages are logged as errors by default, and callers pass false to log them as
            // plain messages.
            if (isError)
                Debug.LogError(message);
            else
                Debug.Log(message);
        }
    }
}
