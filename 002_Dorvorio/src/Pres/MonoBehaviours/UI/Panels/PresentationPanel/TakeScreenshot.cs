/*
 * Renders Camera into a small off-screen texture when KeypadEnter is pressed and shows the result
 * as a sprite on TargetImage. Update only starts the coroutine. The coroutine waits for the end of
 * the frame, renders into a RenderTexture, and copies the pixels into a Texture2D. It then builds
 * a sprite over the whole texture with its pivot at the bottom-left.
 */
using System.Collections;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Presentations;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.PresentationPanel
{
    public class TakeScreenshot : MonoBehaviour
    {
        public int ResWidth { get; set; } = 96; 
        public int ResHeight { get; set; } = 64; 
        
        public Camera Camera;
        public Image TargetImage;

        private Texture2D _screenShot;
        
        public void Update()
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                StartCoroutine(TakeScreenShot());
            }
        }

        private IEnumerator TakeScreenShot()
        {
            yield return new WaitForEndOfFrame();
            RenderTexture renderTex = new RenderTexture(ResWidth, ResHeight, 24);
            Camera.targetTexture = renderTex;
            _screenShot = new Texture2D(ResWidth, ResHeight, TextureFormat.RGB24, false);
            Camera.Render();
            RenderTexture.active = renderTex;
            // ReadPixels copies from RenderTexture.active, which is why renderTex is made active
            // just before. Apply then uploads the copied pixels.
            _screenShot.ReadPixels(new Rect(0, 0, ResWidth, ResHeight), 0, 0);
            _screenShot.Apply();
            // The camera target and the active render texture are reset before renderTex is
            // destroyed, so nothing refers to a destroyed texture and the camera draws to the
            // screen again.
            Camera.targetTexture = null;
            RenderTexture.active = null; //added to avoid errors 
            Destroy(renderTex);
            
            string filename = ScreenShotName(ResWidth, ResHeight);
            Debug.Log($"Took screenshot to: {filename}");

            Sprite sprite = Sprite.Create(_screenShot, new Rect(0, 0, ResWidth, ResHeight), new Vector2(0, 0));
            TargetImage.color = Color.white;
            TargetImage.sprite = sprite;
        }

        private string ScreenShotName(int resWidth, int resHeight)
        {
            return $"New screenshot with resolution of {resWidth} + {resHeight}";
        }
    }
}
