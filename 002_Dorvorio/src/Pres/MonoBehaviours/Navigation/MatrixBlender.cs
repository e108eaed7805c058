/*
 * Blends a camera's projection matrix toward a target over a given duration, one interpolation
 * step per frame in a coroutine. Starting a new blend stops the previous one.
 */
using System.Collections;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Navigation {
    [RequireComponent(typeof(Camera))]
    public class MatrixBlender : MonoBehaviour
    {
        private Camera camera;
 
        public void Start () 
        {
            camera = GetComponent<Camera>();
        }
 
        /// <summary>
        /// Interpolates each of the 16 elements separately. Mathf.Lerp clamps t to 0..1, so t = 0.5
        /// between 0 and 2 gives 1.
        /// </summary>
        public static Matrix4x4 MatrixLerp (Matrix4x4 from, Matrix4x4 to, float time) 
        {
            Matrix4x4 ret = new Matrix4x4();
            for (int i = 0; i < 16; i++)
                ret [i] = Mathf.Lerp (from [i], to [i], time);
            return ret;
        }
 
        IEnumerator LerpFromTo (Matrix4x4 src, Matrix4x4 dest, float duration)
        {
            float startTime = Time.time;
            while (Time.time - startTime < duration)
            {
                camera.projectionMatrix = MatrixLerp (src, dest, (Time.time - startTime) / duration);
                yield return 1;
            }
            // Assigned after the loop so the blend ends exactly on dest; a duration of 0 or less
            // applies dest at once.
            camera.projectionMatrix = dest;
        }
 
        public Coroutine BlendToMatrix (Matrix4x4 targetMatrix, float duration)
        {
            StopAllCoroutines ();
            return StartCoroutine (LerpFromTo (camera.projectionMatrix, targetMatrix, duration));
        }
    }

}
