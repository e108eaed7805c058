/*
 * Builds orthographic and perspective projection matrices from the screen aspect and lets the
 * camera switch between them. The switch is done either by assigning the orthographic matrix
 * directly or by blending through the required MatrixBlender with a time of 0.2. ToggleOrtho needs
 * Start or UpdateZoom to have fetched the blender first.
 */
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Navigation
{
    [RequireComponent(typeof(MatrixBlender))]
    public class PerspectiveSwitcher : MonoBehaviour
    {
        public Camera CameraToUse;

        public float fov = 60f;
        public float near = 0.3f;
        public float far = 1000f;
        public float orthographicSize = 50f;
        public Matrix4x4 ortho;
        public Matrix4x4 perspective;
        float aspect;

        MatrixBlender blender;
        public bool orthoOn;

        public void Start()
        {
            aspect = (float)Screen.width / (float)Screen.height;
            // For a 1920 by 1080 screen and size 50, x spans about ±88.9 and y spans ±50.
            ortho = Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, near, far);
            perspective = Matrix4x4.Perspective(fov, aspect, near, far);
            orthoOn = true;
            blender = GetComponent<MatrixBlender>();
        }

        public void UpdateZoom()
        {
            // Rebuilds the orthographic matrix from the current orthographicSize and screen aspect
            // and applies it at once, with no blend.
            aspect = (float)Screen.width / (float)Screen.height;
            ortho = Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, near, far);
            CameraToUse.projectionMatrix = ortho;
            orthoOn = true;
            blender = GetComponent<MatrixBlender>();
        }

        public void ToggleOrtho(bool value, Matrix4x4 matrix)
        {
            // False always targets the perspective matrix built in Start.
            Matrix4x4 newMatrix = value ? matrix : this.perspective;

            blender.BlendToMatrix(newMatrix, 0.2f);
        }

    }
}
