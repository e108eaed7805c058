/*
 * Popup that shows one sprite with its aspect ratio applied. When it is given an
 * ImageCollectionLoader and an index, it also offers previous and next buttons that wrap around.
 * SetImage stores the index and collection, shows the sprite or the loading indicator, and rewires
 * both buttons. Step computes the wrapped index, shows the loading state at once, then calls
 * SetImage again when that sprite arrives. The _collection/_index pair is shared state that lets a
 * late load callback tell whether it is still current.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
    /// <summary>
    /// A popup showing a picture (well photos); with a collection, buttons step through its images.
    /// </summary>
    public class ImagePreviewPopup : PopupPanel
    {
        [SerializeField] private Image _image;
        [SerializeField] private AspectRatioFitter _aspectRatioFitter;
        [SerializeField] private GameObject _loadingIndicator;
        [SerializeField] private Button _previousButton;
        [SerializeField] private Button _nextButton;

        private ImageCollectionLoader _collection;
        /// <summary>
        /// -1 means the image is not part of a collection; the single-image overload passes it and
        /// the step buttons stay hidden.
        /// </summary>
        private int _index = -1;

        /// <summary>
        /// Shows a single image; null shows the loading indicator until the image arrives.
        /// </summary>
        public void SetImage(Sprite sprite) => SetImage(sprite, -1, null);

        /// <summary>
        /// Shows the image at <paramref name="index"/> of the collection, with stepping buttons.
        /// </summary>
        public void SetImage(Sprite sprite, int index, ImageCollectionLoader collection)
        {
            BaseInit();
            _index = index;
            _collection = collection;

            if (_image != null)
            {
                _image.sprite = sprite;
                // The Image is disabled while the sprite is null, so the previous picture does not
                // stay visible behind the loading indicator.
                _image.enabled = sprite != null;
                // The height check avoids dividing by zero. The fitter keeps its old ratio when
                // there is no usable sprite.
                if (_aspectRatioFitter != null && sprite != null && sprite.rect.height > 0)
                {
                    _aspectRatioFitter.aspectRatio = sprite.rect.width / sprite.rect.height;
                }
            }
            if (_loadingIndicator != null)
            {
                _loadingIndicator.SetActive(sprite == null);
            }

            // Stepping needs a collection with more than one image and a non-negative index. A
            // one-image collection shows no buttons.
            var canStep = _collection != null && _collection.CollectionCount > 1 && _index >= 0;
            SetupStepButton(_previousButton, canStep, -1);
            SetupStepButton(_nextButton, canStep, 1);
        }

        private void SetupStepButton(Button button, bool active, int step)
        {
            if (button == null)
            {
                return;
            }
            button.gameObject.SetActive(active);
            // Listeners are cleared first because SetImage runs on every step; without this each
            // click would call Step several times.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => Step(step));
        }

        private void Step(int step)
        {
            if (_collection == null || _collection.CollectionCount == 0)
            {
                return;
            }
            var collection = _collection;
            // The double modulo wraps negative results. Example with a count of 4: index 0 and
            // step -1 give (-1 % 4 + 4) % 4 = 3, and index 3 and step +1 give 0.
            var index = ((_index + step) % collection.CollectionCount + collection.CollectionCount) % collection.CollectionCount;
            // If the collection has no entry at that index, nothing changes and the current image
            // stays.
            if (!collection.TryGetUrlSprite(index, out var urlSprite))
            {
                return;
            }
            // Showing null first moves _index to the new position at once. A second click during
            // loading therefore steps on from there, and the old picture is replaced by the
            // loading indicator.
            SetImage(null, index, collection);
            urlSprite.GetSprite(sprite =>
            {
                // A later step may have moved on while this image loaded.
                if (_collection == collection && _index == index)
                {
                    SetImage(sprite, index, collection);
                }
            });
        }

        /// <inheritdoc />
        protected override void SetTheme2(IUiStyle style)
        {
            // Both step buttons get the icon style whether or not they are currently shown.
            if (_previousButton != null) _previousButton.StyleButton(style, SelectableStyle.Icon);
            if (_nextButton != null) _nextButton.StyleButton(style, SelectableStyle.Icon);
        }
    }
}
