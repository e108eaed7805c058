/*
 * Sets the canvas scaler's scale factor from the screen size relative to a 1920x1080 reference,
 * recomputing whenever Update sees the width or height change. The width and height ratios are
 * blended as an equally weighted geometric mean and clamped to 0.5..1.5.
 */
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    [RequireComponent(typeof(CanvasScaler))]
    public class ScaleCanvasByResolution : MonoBehaviour
    {
        /// <summary>
        /// Unclamped scale from the last resize, serialized so it can be inspected; the scaler
        /// itself receives the clamped value.
        /// </summary>
        [SerializeField]
        private float _scaleFactor;

        private CanvasScaler _canvasScaler;
        private int _screenWidth;
        private int _screenHeight;
        private Vector2 _scalerReferenceResolution;

        private FloatRange _scaleRange;

        [UsedImplicitly]
        public void Start()
        {
            _canvasScaler = GetComponent<CanvasScaler>();
            _screenWidth = Screen.width;
            _screenHeight = Screen.height;
            _scaleRange = new FloatRange(0.5f, 1.5f);
            _scalerReferenceResolution = new Vector2(1920f, 1080f);
            ScaleCanvas();
        }

        [UsedImplicitly]
        public void Update()
        {
            if (ResolutionHasChanged()) ScaleCanvas();
        }

        private void ScaleCanvas()
        {
            _screenWidth = Screen.width;
            _screenHeight = Screen.height;
            _scaleFactor = GetScale(_screenWidth, _screenHeight, _scalerReferenceResolution, 0.5f);
            _canvasScaler.scaleFactor = _scaleRange.Clamp(_scaleFactor);
        }

        private float GetScale(int width, int height, Vector2 scalerReferenceResolution, float scalerMatchWidthOrHeight)
        {
            // Weighted geometric mean of the two ratios; with weight 0.5, 3840x2160 gives 2
            // (clamped to 1.5) and 1280x720 gives about 0.667.
            return Mathf.Pow(width / scalerReferenceResolution.x, 1 - scalerMatchWidthOrHeight) * Mathf.Pow(height / scalerReferenceResolution.y, scalerMatchWidthOrHeight);
        }

        private bool ResolutionHasChanged()
        {
            // Compares against the size stored at the last scaling, which ScaleCanvas refreshes
            // before rescaling.
            return _screenWidth != Screen.width || _screenHeight != Screen.height;
        }
    }
}
