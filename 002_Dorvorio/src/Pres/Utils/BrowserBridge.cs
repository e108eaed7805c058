using System;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Receives files the user picked in the browser (WebGL build): first the number of files,
    /// then each file's bytes and name. The page's script calls ReceiveNumberOfFiles and
    /// ReceiveFile by name.
    /// </summary>
    public class BrowserBridge : MonoBehaviour
    {
        public event Action<int> OnGotNumberOfFiles;
        public event Action<byte[], string> OnFileImported;

        private string _pendingFileName;

        /// <summary>Called by the page with the number of files picked.</summary>
        public void ReceiveNumberOfFiles(string count)
        {
            if (int.TryParse(count, out var n))
                OnGotNumberOfFiles?.Invoke(n);
        }

        /// <summary>Called by the page with the next file's name, before its data.</summary>
        public void ReceiveFileName(string fileName)
        {
            _pendingFileName = fileName;
        }

        /// <summary>Called by the page with a file's data as base64.</summary>
        public void ReceiveFile(string base64Data)
        {
            byte[] data;
            try
            {
                data = Convert.FromBase64String(base64Data);
            }
            catch (FormatException e)
            {
                Debug.LogError("BrowserBridge: file data is not base64. " + e.Message);
                return;
            }

            OnFileImported?.Invoke(data, _pendingFileName);
            _pendingFileName = null;
        }
    }
}
