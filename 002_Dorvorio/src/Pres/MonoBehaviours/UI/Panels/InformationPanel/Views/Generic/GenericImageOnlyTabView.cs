/*
 * Single-image tab. When the view model has a URL, it waits for the loaded sprite or a load error
 * and applies the result to Img. Without a URL, it adds a text notice to the masked container
 * instead. The last loaded texture is kept so Dispose can destroy it along with the view model.
 */
using System;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views.Generic
{
    public class GenericImageOnlyTabView : ImageOnlyView<GenericImageOnlyTabViewModel>
    {
        private Texture2D _texture;

        public override string Name { get; }

        public GenericImageOnlyTabView(GenericImageOnlyTabViewModel viewModel) : base(viewModel)
        {
            Name = viewModel.Name;
        }

        public override RectTransform GetContent()
        {
            // A null or empty URL skips the event wiring entirely, so no image is applied for this
            // tab.
            if (!string.IsNullOrEmpty(ViewModel.Url))
            {
                ViewModel.InfoImageReady += (sprite, index) => SetImage(Img, sprite, index);
                ViewModel.ImageError += (error) => SetImage(Img, null, -1, true);
            }
            else
            {
                UiSetupProvider.NewTextObject("Logo", ContentList, "Logo-image not found");
            }

            return ContentList;
        }

        private void SetImage(Image imageComponent, Sprite sprite, int imageIndex, bool setFallbackImage = false)
        {
            if (setFallbackImage)
            {
                Debug.Log("image error, setting fallback");
                // On error the warning icon replaces the sprite, and _texture keeps its earlier
                // value.
                sprite = ApplicationSettings.Theme.UiStyle.UiIcons.Warning;
            }
            else
            {
                _texture = sprite.texture;
            }

            // If Img is null or destroyed, the sprite is not shown, but _texture has already been
            // recorded.
            if (!imageComponent) return;

            imageComponent.sprite = sprite;

        }

        public override void Dispose()
        {
            ViewModel?.Dispose();
            UnityEngine.Object.Destroy(_texture);
        }
    }
}
