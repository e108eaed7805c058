/*
 * Checks that UpdaterController fetches the change log file from blob storage and hands it out
 * through its static ChangeLogUpdateable event. The test writes changelog.json into the server
 * fixture's data folder and points the storage client's blob endpoint at the fixture. It then
 * configures the controller on an inactive GameObject, requests the log and pumps frames until the
 * event delivers it.
 */
using System;
using System.IO;
using System.Linq;
using Azure.StorageServices;
using Dorvorio.Tests.Api;
using Dorvorio.Updater.Scripts.Core;
using TormeNia.Updater.Scripts.ScriptableObjects;
using UnityEngine;
using Xunit;

namespace Dorvorio.Tests.Updater
{
    /// <summary>
    /// What's new: the updater reads the change log blob of its storage account, here the API stand-in's.
    /// </summary>
    [Collection(SignedInSession.Name)]
    public class ChangeLogTests
    {
        private readonly ApiServerFixture _server;

        public ChangeLogTests(ApiServerFixture server) => _server = server;

        [Fact]
        public void GetChangeLogReadsTheContainersChangeLogBlob()
        {
            File.WriteAllText(Path.Combine(_server.DataFolder, "changelog.json"), @"{""CurrentVersion"":""2.1.0"",""InstallerUrl"":"""",""History"":[
                {""version"":""2.1.0"",""comments"":""Theme kept"",""date"":""2026-03-01""},{""version"":""2.0.0"",""comments"":""News feed"",""date"":""2026-02-01""}]}");
            // BlobEndpointFormat is static, so this redirect stays in place for every later
            // storage call in the process.
            StorageServiceClient.BlobEndpointFormat = _server.BaseUrl + "blob/{0}/";
            var go = new GameObject("UpdaterController");
            // Kept inactive while the config is filled in, so the component's startup runs only
            // after ConfigFile is set.
            go.SetActive(false);
            var updater = go.AddComponent<UpdaterController>();
            updater.ConfigFile = ScriptableObject.CreateInstance<UpdaterConfig>();
            updater.ConfigFile.StorageAccount = "dorvoriotest";
            updater.ConfigFile.AccessKey = Convert.ToBase64String(new byte[32]);
            updater.ConfigFile.ContainerDev = "dev";
            go.SetActive(true);

            ChangeLog log = null;
            Action<ChangeLog> got = l => log = l;
            UpdaterController.ChangeLogUpdateable += got;
            updater.GetChangeLog();
            Assert.True(ApiServerFixture.RunFramesUntil(() => log != null));
            UpdaterController.ChangeLogUpdateable -= got;
            // Unsubscribed and destroyed before the assertions, so a failing assertion leaves no
            // handler or object behind.
            UnityEngine.Object.DestroyImmediate(go);

            // Versions are sorted as strings before comparing, so their order in the file does not
            // matter.
            Assert.Equal(new[] { "2.0.0", "2.1.0" }, log.History.Select(h => h.Version.ToString()).OrderBy(v => v));
            // The history entry matching CurrentVersion must carry its comment, which ties the
            // top-level version to the list.
            Assert.Equal("Theme kept", log.History.Single(h => h.Version == log.CurrentVersion).Comment);
        }
    }
}
