/*
 * Base for single-image tabs. It builds a masking container in the theme's medium UI colour and
 * can place one sprite inside it, sized by an aspect ratio fitter.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views
{
    public abstract class ImageOnlyView<TViewModel> : View<TViewModel>, ITabView
    {
        protected RectTransform ContentList;
        public Image Img { get; set; }

        protected ImageOnlyView(TViewModel viewModel) : base(viewModel)
        {
            var style = ApplicationSettings.Theme.UiStyle;
            ContentList = UiSetupProvider.NewImageObject("Image_mask", null, style.UiMedium).rectTransform;
            ContentList.gameObject.AddComponent<Mask>();
        }

        public void SetContent(Sprite image)
        {
            // The ratio is width over height, so an 800 by 600 sprite gives about 1.33.
            // EnvelopeParent scales the child to cover the container, and the Mask clips whatever
            // extends past it.
            UiSetupProvider.NewImageObject("Image", ContentList, Color.white, image, true, AspectRatioFitter.AspectMode.EnvelopeParent, image.rect.width / image.rect.height);
            Img = ContentList.GetComponent<Image>();
        }

        public abstract string Name { get; }
        public abstract RectTransform GetContent();
        public abstract void Dispose();
    }
}
