// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using UnityEngine.Networking;

namespace UnityEngine
{
    /// <summary>
    /// Unity's old web download: starts a GET of the url at once (through UnityWebRequest); yield
    /// it in a coroutine to wait until it has finished or failed.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly UnityWebRequest m_Request;

        public WWW(string url)
        {
            m_Request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET, new DownloadHandlerBuffer(), null);
            m_Request.SendWebRequest();
        }

        public override bool keepWaiting => !m_Request.isDone;
        public bool isDone => m_Request.isDone;

        /// <summary>Null while downloading and after a successful download.</summary>
        public string error => m_Request.isDone ? m_Request.error : null;

        public byte[] bytes => m_Request.downloadHandler.data ?? new byte[0];

        private Texture2D m_Texture;

        /// <summary>The downloaded image as a texture, decoded once it is done (the 8x8 error texture if it is not an image).</summary>
        public Texture2D texture
        {
            get
            {
                if (m_Texture != null) return m_Texture;
                Texture2D tex = new Texture2D(2, 2);
                LoadImageIntoTexture(tex);
                if (m_Request.isDone) m_Texture = tex;
                return tex;
            }
        }

        /// <summary>Replaces the texture's contents (and size) with the downloaded image.</summary>
        public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImage(bytes);

        /// <summary>Stops a download still running and frees it.</summary>
        public void Dispose()
        {
            if (!m_Request.isDone) m_Request.Abort();
            m_Request.Dispose();
        }
    }
}
