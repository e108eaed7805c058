using System;
using System.IO;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Theme;
using Dorvorio.Startup;
using Dorvorio.Tests.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Dorvorio.Tests.Import
{
    /// <summary>
    /// Signs the program's SessionManager in against this class's API stand-in, and reads what the
    /// stand-in stored. The session's API client keeps the base URL it was made with, so a session
    /// left by another test class (another server) is replaced first, and the one made here is
    /// removed again at the end.
    /// </summary>
    public sealed class SignedInSession : IDisposable
    {
        private readonly ApiServerFixture _server;

        public SignedInSession(ApiServerFixture server)
        {
            _server = server;
            if (GameObject.Find("Managers") == null)
            {
                new GameObject("Managers");
            }

            // The start activates a theme before anything runs a frame; the input handler's
            // end-of-frame queue (which data sources use to write themselves back) reads it.
            if (ApplicationSettings.Theme == null)
            {
                ApplicationSettings.ActivateTheme(new ThemeFromScriptableObject(ScriptableObject.CreateInstance<ScriptableTheme>(), 0));
            }

            RemoveSession();
            var session = SessionManager.Instance;
            var signedIn = false;
            session.OnSignInFinished += () => signedIn = true;
            session.SetCurrentUserEmail(ApiServerFixture.Email);
            string error = null;
            session.WebClient.OnLoginError += e => error = e;
            session.TryLogin(ApiServerFixture.Password);
            Assert.True(ApiServerFixture.RunFramesUntil(() => signedIn && session.CurrentUserInfo != null), "sign-in failed: " + error);
        }

        /// <summary>The document-store items the stand-in keeps under a content id (a file it is still writing is left out).</summary>
        public JObject[] StoredItems(Guid contentId)
        {
            var folder = Path.Combine(_server.DataFolder, "store", "cosmos", contentId.ToString());
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.json").Select(ReadItem).Where(i => i != null).ToArray()
                : new JObject[0];
        }

        private static JObject ReadItem(string file)
        {
            try
            {
                return JObject.Parse(File.ReadAllText(file));
            }
            catch (Exception e) when (e is IOException || e is JsonReaderException)
            {
                return null;
            }
        }

        /// <summary>True when the stand-in has a content record with this id.</summary>
        public bool ContentExists(Guid contentId) =>
            File.Exists(Path.Combine(_server.DataFolder, "store", "content", contentId + ".json"));

        public void Dispose() => RemoveSession();

        private static void RemoveSession()
        {
            foreach (var session in UnityEngine.Object.FindObjectsOfType<SessionManager>())
            {
                UnityEngine.Object.DestroyImmediate(session.gameObject);
            }
        }
    }
}
