/*
 * Checks for, downloads and launches application updates, and uploads builds and changelogs to
 * blob storage. Awake builds the storage client and the server address from ConfigFile into static
 * fields, so an instance must have woken before the static CheckChangelogOnServer runs. A
 * successful check keeps the parsed changelog. StartUpdateNew later reads its installer address,
 * saves the installer to the updater settings folder and reports the path through
 * NewVersionDownloaded. CloseApplicationAndStartUpdate then runs the installer and quits. Outcomes
 * are reported only through the static events and log messages.
 */
using System;
using System.Diagnostics;
using System.Linq;
using BestHTTP;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.IO.ApplicationSettings;
using Dorvorio.Updater.Scripts.Serializable;
using TormeNia.Updater.Scripts.ScriptableObjects;
using Newtonsoft.Json;
using UnityEngine;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;
using Directory = System.IO.Directory;
using File = System.IO.File;
using ThreadPriority = System.Threading.ThreadPriority;

namespace Dorvorio.Updater.Scripts.Core
{
    public class UpdaterController : MonoBehaviour
    {
        /// <summary>
        /// Set once a newer version has been seen and never reset here.
        /// </summary>
        public static bool HaveNewVersionAvailable;
        public static event Action<bool, ChangeLog> OnGotUpdateAvailable;
        public static event Action<ChangeLog> ChangeLogUpdateable;
        public static event Action<string> NewVersionDownloaded;
        public static event Action NewVersionDownloadFailed;
        public UpdaterConfig ConfigFile;
        private static Azure.StorageServices.StorageServiceClient _client;
        private static Azure.StorageServices.BlobService _blobService;

        /// <summary>
        /// Holds the last changelog from the server check; StartUpdateNew reads its installer
        /// address, so it needs a successful check first.
        /// </summary>
        private static ChangeLogJson _json;
        private string _exePath;
        private static string _serverUri;


        public void Awake()
        {
            Init();
        }

        private void Init()
        {
            // Missing credentials are logged as an error; setup continues afterwards with the
            // configured values.
            if (string.IsNullOrEmpty(ConfigFile.StorageAccount) || string.IsNullOrEmpty(ConfigFile.AccessKey))
            {
                Debug.LogError($"Storage account and access key are required. Enter storage account and access key in Unity Editor");
            }
            _client = Azure.StorageServices.StorageServiceClient.Create(ConfigFile.StorageAccount, ConfigFile.AccessKey, "2017-04-17");
            _blobService = _client.GetBlobService();

            // The base URL followed by the dev container name, with no separator added between
            // them.
            _serverUri = GetServerUri();
        }

        public static void CheckChangelogOnServer()
        {
            var req = new HTTPRequest(new Uri(_serverUri + "/changelog.json"), OnGotChangeLog);
            req.Send();
        }

        /// <summary>
        /// Listeners get one OnGotUpdateAvailable call per response: true with the parsed log for a
        /// newer version, otherwise false with null, including when the request fails.
        /// </summary>
        private static void OnGotChangeLog(HTTPRequest req, HTTPResponse res)
        {
            if (res.IsNonNullAndSuccess())
            {
                _json = JsonConvert.DeserializeObject<ChangeLogJson>(res.DataAsText);

                var currentVersion = new Utils.VersionNumber(Application.version);
                var availableVersion = new Utils.VersionNumber(_json.CurrentVersion);
                // Compares the server's declared current version with Application.version; only a
                // version that IsHigherVersion reports as higher counts as an update.
                if (availableVersion.IsHigherVersion(currentVersion))
                {
                    var log = new ChangeLog(_json);
                    OnGotUpdateAvailable?.Invoke(true, log);
                    HaveNewVersionAvailable = true;
                    return;
                }
                OnGotUpdateAvailable?.Invoke(false, null);
            }
            else
            {
                OnGotUpdateAvailable?.Invoke(false, null);
            }
        }

        public void GetChangeLog()
        {
            // Reads the changelog through the blob service instead of the public address,
            // rebuilding the client first, and hands the result to ChangeLogUpdateable.
            var path = ConfigFile.ContainerDev + "/changelog.json";
            _client = Azure.StorageServices.StorageServiceClient.Create(ConfigFile.StorageAccount, ConfigFile.AccessKey, "2017-04-17");
            _blobService = _client.GetBlobService();
            StartCoroutine(_blobService.GetJsonBlob<ChangeLogJson>(OnJsonLoadComplete, path));
        }

        public string GetServerUri()
        {
            return ConfigFile.BaseUrl + ConfigFile.ContainerDev;
        }

        public void StartUpdateNew()
        {
            SessionManager.Instance.WebClient.GetContentFromUrl(_json.InstallerUrl, (_, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    var resposeAsBytes = res.Data;
                    var folderPath = ManageSettings.UpdaterSettingsPath;

                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }

                    // The installer is named after the last path segment of its address, without
                    // any query string, and is saved in the updater settings folder, replacing any
                    // earlier file of that name.
                    var filename = System.IO.Path.GetFileName(new Uri(_json.InstallerUrl).AbsolutePath);

                    var path = System.IO.Path.Combine(folderPath, filename);
                    var tempPath = path + ".partial";
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                    }
                    File.WriteAllBytes(path, resposeAsBytes);

                    NewVersionDownloaded?.Invoke(path);
                }
                else
                {
                    NewVersionDownloadFailed?.Invoke();
                }
            });
        }

        public void CloseApplicationAndStartUpdate(string targetPath)
        {
            // The installer starts through the shell with the /passive argument, and the app quits
            // right after launching it without waiting for it.
            Process.Start(new ProcessStartInfo()
            {
                FileName = targetPath,
                UseShellExecute = true,
                Arguments = "/passive",
                Verb = "runas" //This makes it launch in elevated mode, which will show UAC prompt
            });

            Application.Quit();
        }

        public void UploadChangeLog(ChangeLog log)
        {
            var installerName = "";

            // The changelog is serialized with the log's highest version as current and every
            // history entry, dates written in short date form, which ChangeLogItem later reads
            // back with DateTime.TryParse.
            var json = JsonConvert.SerializeObject(new ChangeLogJson(log.CurrentVersion.ToString(), installerName,
                log.History.Select((x) => new ChangeLogItemJson(x.Version.ToString(), x.Comment, x.Date.ToShortDateString()))
                    .ToArray()));

            StartCoroutine(_blobService.PutTextBlob(OnJsonUploadComplete, json, ConfigFile.ContainerDev, "changelog.json", "application/json"));
        }

        public void UploadBuild(byte[] buildAsBytes, string fileName)
        {
            var path = ConfigFile.ContainerDev;
            Debug.Log("Build Upload Started.");
            // The upload runs as a coroutine on this component; OnBuildUploadComplete only logs
            // its result.
            StartCoroutine(_blobService.PutBlob(OnBuildUploadComplete, buildAsBytes, path, fileName, contentType: "application/zip"));
        }

        private void OnBuildUploadComplete(RESTClient.RestResponse response)
        {
            if (response.IsError)
            {
                Debug.LogError($"Build upload failed with code: {response.StatusCode} and message: {response.ErrorMessage}.");
                return;
            }

            Debug.Log($"Build upload succeeded with code: {response.StatusCode}");
        }

        private void OnJsonLoadComplete(RESTClient.IRestResponse<ChangeLogJson> response)
        {
            if (response.IsError)
            {
                Debug.LogError($"Get ChangeLog json failed with code: {response.StatusCode} and message: {response.ErrorMessage}.");
                return;
            }

            var log = new ChangeLog(JsonConvert.DeserializeObject<ChangeLogJson>(response.Content));
            ChangeLogUpdateable?.Invoke(log);
        }

        private void OnJsonUploadComplete(RESTClient.RestResponse response)
        {
            if (response.IsError)
            {
                Debug.LogError($"Json upload failed with code: {response.StatusCode} and message: {response.ErrorMessage}.");
                return;
            }

            Debug.Log($"Json upload succeeded with code: {response.StatusCode}.");
        }

    }
}
