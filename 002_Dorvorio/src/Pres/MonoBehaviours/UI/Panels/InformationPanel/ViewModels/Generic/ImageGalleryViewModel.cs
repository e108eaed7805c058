/*
 * Base for gallery view models: the constructor creates an empty sprite list, subclasses fill it
 * in SetContent, and GetContent returns that same list rather than a copy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    public abstract class ImageGalleryViewModel
    {
        protected List<Sprite> Content;

        protected ImageGalleryViewModel()
        {
            Content = new List<Sprite>();
        }


        protected abstract void SetContent();


        public IList<Sprite> GetContent()
        {
            return Content;
        }
    }
}
