using System;
using System.IO;
using System.Linq;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;

namespace Dorvorio.Core.Managers.AppManagers
{
    /// <summary>
    /// Picks files to upload and saves downloaded images, remembering the folder used last.
    /// Callbacks get (cancelled, path).
    /// </summary>
    public class UploadManager : AbstractManager
    {
        private static readonly string[] ImageExtensions = { "png", "jpg", "jpeg" };
        private static readonly string[] CpiLogExtensions = { "las" };

        private static UploadManager _instance;
        public static UploadManager Instance => GetInstance(ref _instance);

        protected override void Init()
        {
        }

        public void FindImageToUpload(Action<bool, string> onDone) => Find("Select image", ImageExtensions, onDone);

        public void FindCpiLogToUpload(Action<bool, string> onDone) => Find("Select CPI log", CpiLogExtensions, onDone);

        /// <summary>Any file, or one with the given extensions (with or without the dot); null allows all.</summary>
        public void FindFileToUploadGeneric(Action<bool, string> onDone, string[] supportedFileTypes = null) =>
            Find("Select file", supportedFileTypes?.Select(e => e.TrimStart('.')).ToArray(), onDone);

        /// <summary>A file with one of the given extensions (with or without the dot).</summary>
        public void FindFileToUpload(string[] supportedFileTypes, Action<bool, string> onDone) =>
            Find("Select file", supportedFileTypes?.Select(e => e.TrimStart('.')).ToArray(), onDone);

        public void OpenFolderInFileBrowser(Action<bool, string> onDone)
        {
            FileBrowser.OpenFolderPanel("Select folder", GetLastUsedPath(), onDone);
        }

        private void Find(string title, string[] extensions, Action<bool, string> onDone)
        {
            FileBrowser.OpenFilePanel(title, GetLastUsedPath(), extensions, "Upload", (cancelled, path) =>
            {
                if (!cancelled)
                    SaveLastUsedPath(Path.GetDirectoryName(path));
                onDone?.Invoke(cancelled, path);
            });
        }

        /// <summary>The folder used last, or the user's documents folder.</summary>
        public string GetLastUsedPath()
        {
            var folder = LocalApplicationSettings.LocalUserSettings.LastUsedFolder;
            return string.IsNullOrEmpty(folder) || !Directory.Exists(folder)
                ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
                : folder;
        }

        /// <summary>Remembers a folder (or the folder of a file).</summary>
        public void SaveLastUsedPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return;
            var folder = File.Exists(path) ? Path.GetDirectoryName(path) : path;
            LocalApplicationSettings.LocalUserSettings.LastUsedFolder = folder;
        }

        /// <summary>
        /// The name, or the name with " (n)" before its extension when it is taken already,
        /// e.g. "log.las" becomes "log (1).las".
        /// </summary>
        public static string GetUniqueName(string fileName, string[] existingNames = null)
        {
            if (existingNames == null || !existingNames.Contains(fileName, StringComparer.OrdinalIgnoreCase))
                return fileName;

            var name = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            for (var i = 1; ; i++)
            {
                var candidate = $"{name} ({i}){extension}";
                if (!existingNames.Contains(candidate, StringComparer.OrdinalIgnoreCase))
                    return candidate;
            }
        }

        /// <summary>
        /// Downloads an image and asks where to save it, under the given name with the image's
        /// extension.
        /// </summary>
        public void SaveImageToDisk(string fileName, string url)
        {
            SessionManager.Instance.WebClient.GetContentFromUrl(url, (req, res) =>
            {
                if (res == null || !res.IsSuccess)
                {
                    PlatformSpecificCodeSwitcher.Log($"Failed downloading image {url}.");
                    return;
                }

                var extension = Path.GetExtension(new Uri(url, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(url).AbsolutePath : url);
                if (string.IsNullOrEmpty(extension)) extension = ".png";
                var data = res.Data;
                FileBrowser.SaveFilePanel("Save image", GetLastUsedPath(), fileName + extension, new[] { extension.TrimStart('.') }, (cancelled, path) =>
                {
                    if (cancelled) return;
                    File.WriteAllBytes(path, data);
                    SaveLastUsedPath(path);
                });
            });
        }
    }
}
