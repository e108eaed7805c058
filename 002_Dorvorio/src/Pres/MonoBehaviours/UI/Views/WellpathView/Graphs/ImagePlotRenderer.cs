using System.Collections.Generic;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs
{
    /// <summary>
    /// Draws the images of an ImagePlotModel in a plot track: each image stretched over the part
    /// of the track its depth range covers within the visible depth range. Images are loaded when
    /// they first come into view.
    /// </summary>
    public class ImagePlotRenderer : MonoBehaviour
    {
        private readonly List<Image> _images = new List<Image>();
        private RectTransform _rectTr;
        private ImagePlotModel _model;

        /// <summary>Prepares the renderer; call once before use.</summary>
        public void BaseInit()
        {
            _rectTr = GetComponent<RectTransform>() ?? gameObject.AddComponent<RectTransform>();
        }

        /// <summary>Shows another model; its images are placed on the next Draw.</summary>
        public void UpdateModel(ImagePlotModel model)
        {
            _model = model;
            foreach (var image in _images)
            {
                image.sprite = null;
                image.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Places the images for the visible depth range (from the top of the track to its
        /// bottom). Images outside it are hidden.
        /// </summary>
        public void Draw(FloatRange visibleUtmDepthRange)
        {
            if (_model == null || _rectTr == null)
                return;

            var ranges = _model.DepthRanges;
            var toTrack = new FloatRange(1f, 0f);
            for (var i = 0; i < ranges.Length; i++)
            {
                var image = GetImage(i);
                var range = ranges[i];
                if (!visibleUtmDepthRange.Overlaps(range) || visibleUtmDepthRange.Range() == 0f)
                {
                    image.gameObject.SetActive(false);
                    continue;
                }

                var top = FloatRange.RemapValue(visibleUtmDepthRange, toTrack, range.From);
                var bottom = FloatRange.RemapValue(visibleUtmDepthRange, toTrack, range.To);
                var rectTr = image.rectTransform;
                rectTr.anchorMin = new Vector2(0f, Mathf.Min(top, bottom));
                rectTr.anchorMax = new Vector2(1f, Mathf.Max(top, bottom));
                rectTr.offsetMin = Vector2.zero;
                rectTr.offsetMax = Vector2.zero;

                if (image.sprite == null && _model.Images != null && i < _model.Images.CollectionCount)
                {
                    if (_model.Images.TryGetUrlSprite(i, out var urlSprite) && urlSprite.Sprite != null)
                        image.sprite = urlSprite.Sprite;
                    else
                        _model.Images.LoadSingle(i);
                }

                image.gameObject.SetActive(image.sprite != null);
            }

            for (var i = ranges.Length; i < _images.Count; i++)
            {
                _images[i].gameObject.SetActive(false);
            }
        }

        private Image GetImage(int index)
        {
            while (_images.Count <= index)
            {
                var go = new GameObject($"Image_{_images.Count}", typeof(RectTransform));
                go.transform.SetParent(_rectTr, false);
                var image = go.AddComponent<Image>();
                image.preserveAspect = false;
                go.SetActive(false);
                _images.Add(image);
            }

            return _images[index];
        }
    }
}
