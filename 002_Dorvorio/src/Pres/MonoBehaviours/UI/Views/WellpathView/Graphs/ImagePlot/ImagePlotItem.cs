/*
 * Shows one image on a plot, using a sprite loaded at medium resolution from a UrlSprite. BaseInit
 * sets the fitter mode, Init starts the load and applies the theme, and Clear detaches the item
 * from the sprite's updates.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Startup;
using UnityEngine;
using Resolution = Dorvorio.Pres.MonoBehaviours.UI.Popups.Resolution;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs.ImagePlot {
    public class ImagePlotItem : MonoBehaviour {
        private RectTransform _rectTr;

        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

        [SerializeField]
        private ImageFitter _image;

        private UrlSprite _urlSprite;


        /// <summary>
        /// EnvelopeParent keeps the image's aspect ratio while covering the whole parent rect, so
        /// overflowing parts fall outside it.
        /// </summary>
        public ImagePlotItem BaseInit() {
            _image.AspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;

            return this;
        }

        public void Init(UrlSprite urlSprite) {
            _urlSprite = urlSprite;
            urlSprite.GetSprite(SetSprite, Resolution.Medium);

            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public void SetTheme(IUiStyle style) {
        }

        private void SetSprite(Sprite sprite) {
            _image.Sprite = sprite;
        }

        /// <summary>
        /// This needs Init to have run first, because _urlSprite stays null until then.
        /// </summary>
        public void Clear() {
            _urlSprite.OnUpdated -= SetSprite;
        }
    }
}
