namespace Dorvorio.Pres.Temp.WebGLTest
{
    using Dorvorio.IO.API;
    using Dorvorio.Startup;

    using System.Runtime.InteropServices;
    using TMPro;
    using UnityEngine;

    /// <summary>
    /// Calls browser functions through the WebGL plugin interface. The DllImport entries only link
    /// in a WebGL build with a matching jslib, so this breaks in the editor and on other platforms.
    /// </summary>
    public class WebGlManager : MonoBehaviour
    {
        [DllImport("__Internal", EntryPoint = "LogToConsole")]
        private static extern void LogToConsole(string message);

        [DllImport("__Internal", EntryPoint = "Alert")]
        private static extern void Alert(string message);

        public TMP_Text messageText; // Assign the text component in the inspector.
        public IDorvorioApiClient WebClient;

        private void Start()
        {
            LogToConsole("Unity application started successfully.");
            // WebClient is null until Start runs. Calls from the page before then throw.
            WebClient = new DorvorioApiClient(DorvorioConstants.ProdBaseUrl);
        }

        /// <summary>
        /// Meant to be called from page script, for example through SendMessage, before any content
        /// request. SendMessage passes one argument, so only the tenant id is taken; requests carry
        /// the id alone.
        /// </summary>
        public void SetTenantId(string tenantId)
        {
            WebClient.SetTenantId(tenantId, null);
        }

        public void SetToken(string token)
        {
            WebClient.SetAuthToken(token);
        }

        public void GetContentOfType(string contentType)
        {
            // The callback runs on the Unity main thread, so it can set the text component
            // directly.
            WebClient.GetAllContentOfType(contentType, (req, res) =>
            {
                if (res.IsSuccess)
                {
                    messageText.text = res.DataAsText;
                    LogToConsole(res.DataAsText);
                }
                else
                {
                    messageText.text = res.Message;
                }
            });
        }
    }
}
