/*
 * Lets the user choose how one slide's background image is fitted, showing Fit, Fill and Padding
 * as preview items that all display the slide's sprite. SetSlide binds the modal to a slide: it
 * moves the sprite and fit subscriptions off the previous slide, selects the slide's fit, and
 * writes later selections to WBackgroundImageFit. That property's OnChanged event then feeds
 * AssignImageFit. Closing the modal unbinds it by passing null. RefreshScreenSize sizes the
 * previews to the screen's aspect ratio whenever the modal is enabled or its rect changes.
 */
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Presentations;
using Dorvorio.Pres.Presentations;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ListSelectionInput = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public class SlideEditorModal : ModalBase
    {
        //-------------------------------------------------
        // Layout
        //-------------------------------------------------
        [SerializeField] private TMP_Text                   _slideNameLabel;
        [SerializeField] private SlideImageFitSelection     _fitSelectionLayout;
        
        //-------------------------------------------------
        // Backend fields
        //-------------------------------------------------
        private Slide                   _currentSlide;
        public override string      ModalHeader { get; } = "Image fit";
        public override Vector2     ModalSize { get; } = new Vector2(300, 400);
        /// <summary>
        /// A fixed part of the modal height. RefreshScreenSize adds three preview heights to it,
        /// one per fit option.
        /// </summary>
        private float               _modalBaseHeight = 160;
        
        //-------------------------------------------------
        // Init
        //-------------------------------------------------
        public override void Init()
        {
            _fitSelectionLayout.SetSelectionType(Components.ListSelectionInput.SelectionType.Single);
            _fitSelectionLayout.SetLayout(new[]
            {
                ImageFitSetting.Fit,
                ImageFitSetting.Fill,
                ImageFitSetting.Padding,
            });
            
            IsOpen.OnFalse += () =>
            {
                // Not ideal, but the slide modal cannot unsubscribe properly from the entity dataset in its remove operation.
                // This is due to the onRemove operation running in an async task which is possible to fully abort. 
                // In theory, this could lead to a memory leak, but should commonly keep the reference for 1 frame before collapsing.
                SetSlide(null);
            };
            
            // Resizing only happens while the modal is active. Otherwise OnEnable repeats this
            // once it is shown.
            RefreshScreenSize();
        }
        

        public override void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleTextKeepSize(_slideNameLabel);

            foreach (var item in _fitSelectionLayout.LayoutUiItems)
            {
                item.SetTheme(style);
            }
        }

        /// <summary>
        /// Passing null unbinds the modal. It then shows "No slide" in italics and selects Fit, and
        /// selection changes no longer reach any slide.
        /// </summary>
        public void SetSlide(Slide slide)
        {
            // Handlers are removed from the old slide first, so its sprite and fit changes stop
            // updating this modal.
            if (_currentSlide != null)
            {
                _currentSlide.GraphicsOverlay.BackgroundImage.OnSpriteUpdated -= AssignImage;
                _currentSlide.GraphicsOverlay.WBackgroundImageFit.OnChanged -= AssignImageFit;
            }
            _currentSlide = slide;
            bool exists = slide != null;
            if (exists)
            {
                slide.GraphicsOverlay.BackgroundImage.OnSpriteUpdated += AssignImage;
                slide.GraphicsOverlay.WBackgroundImageFit.OnChanged += AssignImageFit;
                slide.GraphicsOverlay.BackgroundImage.SetKeepSpriteLoaded(true);
            }
            
            
            _slideNameLabel.text = exists ? slide.Name : "No slide";
            _slideNameLabel.fontStyle = exists ? FontStyles.Normal : FontStyles.Italic;
            slide?.GraphicsOverlay.BackgroundImage.SetKeepSpriteLoaded(true);
            
            // Selects the slide's current fit.
            AssignImageFit(slide?.GraphicsOverlay.BackgroundImageFit ?? ImageFitSetting.Fit);

            // ClearEvents drops the handler that wrote to the previously bound slide. For null the
            // method returns without adding a new one.
            _fitSelectionLayout.ClearEvents();
            if (!exists) return;
            _fitSelectionLayout.OnSelectionChanged += selection =>
            {
                // For an empty selection, FirstOrDefault yields the enum's default value.
                ImageFitSetting fit = selection.FirstOrDefault();
                    
                // Change the instance fit setting. Rebuild needed for changing scale
                slide.GraphicsOverlay.WBackgroundImageFit.Value = fit;
            };
        }

        /// <summary>
        /// Example: a 1920x1080 screen and a layout width of 270 give heightPx = 270 / 1.777… =
        /// 151.875 and widthInCanvas = 0.140625. The padding offset is then 5.625, and the modal
        /// height is 160 + 3 × 151.875 = 615.625.
        /// </summary>
        private void RefreshScreenSize()
        {
            var screenSize = new Vector2(Screen.width, Screen.height);
            var screenWidth = _fitSelectionLayout.RectTr.Width();
            float heightPx = screenWidth / (screenSize.x / screenSize.y);
            float widthInCanvas = screenWidth / screenSize.x;
            
            foreach (var item in _fitSelectionLayout.LayoutUiItems)
            {
                item.Screen.sizeDelta = Vector2.up * heightPx;
            }

            // The 40-unit padding is scaled by the layout-to-screen width ratio, so the padding
            // preview shrinks along with the screen preview.
            float paddingOffset = 40 * widthInCanvas;
            if (_fitSelectionLayout.UiItems.TryGetValue(ImageFitSetting.Padding, out var paddingItem))
            {
                paddingItem.MarginContainer.SetOffset(paddingOffset);
            }

            if (isActiveAndEnabled)
            {
                // The layout is rebuilt before Resize so it reflects the new preview heights.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_fitSelectionLayout.RectTr);
                Resize(new Vector2(ModalSize.x, _modalBaseHeight + heightPx * 3));
            }
        }

        /// <summary>
        /// All three previews show the same sprite, so the options differ only in how each fits it.
        /// </summary>
        private void AssignImage(Sprite sprite)
        {
            foreach (var item in _fitSelectionLayout.LayoutUiItems)
            {
                item.Image.Sprite = sprite;
            }
        }

        private void AssignImageFit(ImageFitSetting fit)
        {
            _fitSelectionLayout.SetSelected(fit);
        }

        
        
        [UsedImplicitly]
        private void OnEnable() => RefreshScreenSize();
        [UsedImplicitly]
        private void OnRectTransformDimensionsChange() => RefreshScreenSize();
    }
    
    
}
