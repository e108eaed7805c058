/*
 * Builds settings folder paths under Unity's persistentDataPath and deletes stored settings from
 * disk. All deletion goes through DeleteFile, which accepts either a folder or a file path. For a
 * folder it deletes the files directly inside it and, if asked, the folder itself. For a file it
 * deletes that file. When the path is neither, it logs a warning. Each deletion is logged.
 */
using System.IO;
using UnityEngine;

namespace Dorvorio.IO.ApplicationSettings
{
    public static class ManageSettings
    {
        public static string DataSettingsPath => Application.persistentDataPath + "/DataSettings/";
        public static string UserSettingsPath => Application.persistentDataPath + "/UserSettings/";
        public static string UpdaterSettingsPath => Application.persistentDataPath + "/Updater/";

        public static void DeleteDataSettings()
        {
            // These are file paths, so DeleteFile takes its file branch for each one. A name that
            // is not on disk only produces a warning.
            string[] dataPaths = {
                Application.persistentDataPath + "/DataSettings/mapObjectTags.json",
                Application.persistentDataPath + "/DataSettings/polyToolSettings.json",
                Application.persistentDataPath + "/DataSettings/rulerToolSettings.json",
                Application.persistentDataPath + "/DataSettings/searchHistory.json",
                Application.persistentDataPath + "/DataSettings/lastUsedDataHistory.json"
            };
            foreach (var dataPath in dataPaths)
            {
                DeleteFile(dataPath);
            }
        }

        public static void DeleteUserSettings()
        {
            DeleteFile(UserSettingsPath);
        }

        public static void DeleteAllLocallyStoredSettings()
        {
            // Passing false keeps both folders and removes only the files directly inside them.
            DeleteFile(UserSettingsPath, false);
            DeleteFile(DataSettingsPath, false);
        }

        /// <summary>
        /// Directory.GetFiles lists only top-level files, and the non-recursive Directory.Delete
        /// throws IOException if subfolders remain. Returns true when a folder was processed or a
        /// file was deleted.
        /// </summary>
        private static bool DeleteFile(string path, bool deleteRoot=true)
        {
            var fileDeleted=false;
            if (Directory.Exists(path))
            {
                foreach (var file in Directory.GetFiles(path))
                {
                    File.Delete(file);
                    Debug.Log("File " + path + " deleted.");
                }
                if (deleteRoot)
                {
                    Directory.Delete(path);
                    Debug.Log("Directory " + path + " deleted.");
                }
                fileDeleted = true;
            }

            // After a folder was handled, File.Exists on that folder path is false, and the
            // warning is skipped because fileDeleted is already true.
            var fileExists = File.Exists(path);
            if (fileExists)
            {
                File.Delete(path);
                Debug.Log("File "+path+" deleted.");
                fileDeleted = true;
            }
            else if(!fileDeleted)
            {
                Debug.LogWarning("Path "+path+" doesn't exist.");
            }
            return fileDeleted;
        }
    }
}
