/*
 * Image gallery tab that sizes its PhotoList to the number of URLs and fills slots as the view
 * model reports loaded sprites. The texture of each loaded sprite is recorded, so Dispose can
 * destroy it after disposing the view model. A load error puts the theme's warning icon in slot
 * -1.
 */
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views.Generic
{
    public class GenericImageGalleryTabView : ImageGalleryView<GenericImageGalleryViewModel>
    {
        private readonly List<Texture2D> _textures;

        public override string Name { get; }

        public GenericImageGalleryTabView(GenericImageGalleryViewModel viewModel) : base(viewModel)
        {
            _textures = new List<Texture2D>();
            Name = viewModel.Name;
        }

        public override RectTransform GetContent()
        {

            // The slot count equals the URL count; the images arrive later through InfoImageReady,
            // each with its index.
            ContentList.Init(ViewModel.Urls.Count, ViewModel.ImageLoader);

            ViewModel.InfoImageReady += (sprite, index) =>
            {
                SetImage(ContentList, sprite, index);
            };
            ViewModel.ImageError += error => SetImage(ContentList, null, -1, true);

            return ContentList.GetComponent<RectTransform>();
        }

        private void SetImage(PhotoList photoList, Sprite sprite, int imageIndex, bool setFallbackImage = false)
        {
            if (setFallbackImage)
            {
                Debug.Log("image error, setting fallback");
                sprite = ApplicationSettings.Theme.UiStyle.UiIcons.Warning;
            }
            else
            {
                _textures.Add(sprite.texture);
            }

            // Unity's overloaded bool test treats a destroyed PhotoList as false, so callbacks
            // that arrive after teardown set nothing, though the texture is still recorded.
            if (!photoList) return;

            photoList.SetImage(sprite, imageIndex);

        }

        public override void Dispose()
        {
            ViewModel?.Dispose();
            foreach (var v in _textures)
            {
                Object.Destroy(v);
            }
        }
    }
}
