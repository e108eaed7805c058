/*
 * Shows images full screen one at a time, from either a fixed Sprite array or an
 * ImageCollectionLoader that fills images in asynchronously. LoadAsync picks the source by whether
 * a loader is set. Each SetSlideshow overload calls Clear, applies the fit setting, shows or hides
 * the previous and next buttons, opens the modal and displays an index through SetImageIndex.
 * While the lightbox is open, Update handles Escape and the arrow keys and drives a one-second
 * timer that fades the slide controllers out when the pointer stops moving. Clear also runs
 * whenever IsOpen turns false, detaching the loader and discarding high-resolution sprites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Resolution = Dorvorio.Pres.MonoBehaviours.UI.Popups.Resolution;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public class LightboxModal : ModalBase
    {
        // Preferences
        public const float BaseImagePadding = 40;
        
        // Children
        [SerializeField] private RectTransform _imageContainer;
        [SerializeField] private ImageFitter _imageFitter;
        [SerializeField] private Button _saveImageButton;
        [Header("Slide controllers")] 
        [SerializeField] private RectTransform _slideControllers;
        [SerializeField] private FadeableElement _controllersFader;
        [SerializeField] private Button _previousButton;
        [SerializeField] private Button _nextButton;
        [SerializeField] private Button _closeButton;

        // Buttons
        private readonly Dictionary<Button, bool> _buttonsHovered = new Dictionary<Button, bool>();
        /// <summary>
        /// Inset of the close button, to which SetTaskbarRelatedLayout adds the taskbar height
        /// vertically.
        /// </summary>
        private float _buttonsPadding = 20;

        // Internal logic
        private bool _isNonDrag;
        /// <summary>
        /// The running fade-out coroutine, kept so StopHideTimer can cancel it.
        /// </summary>
        private Coroutine _hideTimer;
        private ImageFitSetting _imageFitSetting;
        private Sprite[] _images;
        private ImageCollectionLoader _imageCollection;
        /// <summary>
        /// Taken from the array length or the loader's CollectionCount; SetImageIndex clamps
        /// indices to it.
        /// </summary>
        private int _slideshowLength;
        private int _currentImageIndex;
        /// <summary>
        /// Set only by SetOpen; Update does nothing while it is false.
        /// </summary>
        private bool _isActive;
        /// <summary>
        /// Static mirror of IsOpen, updated by the handler set in Init, so other code can check it
        /// without holding the modal.
        /// </summary>
        public static bool IsLightboxOpen { get; private set; }

        public override string ModalHeader => "Lightbox";
        public override Vector2 ModalSize => Vector2.zero;
        public override BackgroundSetting Background => BackgroundSetting.SolidBlack;
        public override TaskbarSettings Taskbar => TaskbarSettings.OverlayOnMouseMove;
        private Image Image => _imageFitter.Image;
        private Sprite CurrentImage => Image.sprite;
        /// <summary>
        /// With a loader, slots that have not loaded yet may still hold null.
        /// </summary>
        private Sprite[] Images => LoadAsync ? _imageCollection.Images : _images;
        private bool LoadAsync => _imageCollection != null;
        private OEInput _input => InputHandler.Input;

        public override void Init()
        {
            _closeButton.onClick.AddListener(Close);
            
            // Image
            Image.EnsureComponent<EventTrigger>().SetTriggerEvent(EventTriggerType.PointerUp, () => StepImages(1));
            
            // Slide controllers
            _previousButton.onClick.AddListener(() => StepImages(-1));
            _nextButton.onClick.AddListener(() => StepImages(1));

            _saveImageButton.onClick.AddListener(SaveImage);
            // Events
            SetTaskbarRelatedLayout(MainCanvas.MainTaskbar.TotalTaskbarHeight);
            // Repositions the close button whenever the taskbar height changes; the call just
            // above sets its first position.
            MainCanvas.MainTaskbar.TotalTaskbarHeight.OnChanged += SetTaskbarRelatedLayout;
            InputHandler.Instance.MouseMoveGraphicsVisible.OnValueChanged += RefreshButtonsVisible;
            
            var hoverButtons = new[] { _saveImageButton, _closeButton, _previousButton, _nextButton };
            foreach (var button in hoverButtons)
            {
                // Every button starts unhovered. The hover handler flips its entry, and
                // RefreshButtonsVisible keeps the controllers shown while any entry is true.
                _buttonsHovered.Add(button, false);
                button.EnsureComponent<EventTrigger>().SetHoverEvents(hovered =>
                {
                    _buttonsHovered[button] = hovered;
                    RefreshButtonsVisible();
                });
            }

            IsOpen.OnFalse += Clear;
            IsOpen.OnChanged += (isOpen) => IsLightboxOpen = isOpen;
        }

        public override void SetTheme(IUiStyle style)
        {
            var buttons = new[] { _previousButton, _nextButton, _closeButton, _saveImageButton };
            foreach (var button in buttons)
            {
                button.StyleSelectable(style, DropdownStyle.Regular);
            }
        }

        private void Clear()
        {
            if (_imageCollection != null)
            {
                _imageCollection.OnImageLoaded -= TryRefreshImage;
                _imageCollection = null;
                
                UrlSprite.DiscardHighResSprites();
            }
        }

        /// <summary>
        /// Opens LightBox modal containing the passed Sprites
        /// </summary>
        public void SetSlideshow(params Sprite[] images) => SetSlideshow(true, ImageFitSetting.Padding, images);
        
        /// <summary>
        /// Opens LightBox modal containing the passed Sprites
        /// </summary>
        public void SetSlideshow(Sprite[] images, ImageFitSetting imageFit) => SetSlideshow(true, imageFit, images);
        
        /// <summary>
        /// Opens LightBox modal containing the passed Sprites
        /// </summary>
        private void SetSlideshow(bool show, ImageFitSetting imageFit, params Sprite[] images)
        {
            // Detaches any previous loader, so LoadAsync becomes false and Images reads the array
            // assigned below.
            Clear();
            
            if (images == null || images.Any() == false)
            {
                Debug.LogError("LightboxModal.SetSlideShow(): empty array of images");
                // A null or empty array closes the lightbox instead of opening it empty.
                SetOpen(false);
                return;
            }

            _imageFitSetting = imageFit;
            SetImageProperties(imageFit);
            
            _images = images;
            
            _slideshowLength = images.Length;
            var singularSlide = images.Length < 2;
            // With a single image, the previous and next buttons are hidden, and stepping stays
            // clamped to that one slide.
            SetControllersActive(!singularSlide);
            
            _currentImageIndex = 0;
            
            // Both public overloads pass true, so they always open the modal.
            if (show) SetOpen(true);
            StepImages(0);
        }

        /// <summary>
        /// Uses the specified ImageCollectionLoader to load and set images in the lightbox
        /// </summary>
        public void SetSlideshow(ImageCollectionLoader imageCollection, int startIndex = 0 , ImageFitSetting imageFit = ImageFitSetting.Padding)
        {
            Clear();
            
            // Blanks the fitter so the previous slideshow's picture is not shown while the first
            // image loads; AssignSprite skips null and would otherwise leave it in place.
            _imageFitter.Sprite = null;
            _imageCollection = imageCollection;
            _slideshowLength = imageCollection.CollectionCount;
            var singularSlide = _slideshowLength < 2;
            SetControllersActive(!singularSlide);
            _imageFitSetting = imageFit;
            SetImageProperties(imageFit);
            SetOpen(true);
            StepImages(0);
            // SetImageIndex clamps the value, so a startIndex of 10 in a 4-image collection shows
            // index 3.
            SetImageIndex(startIndex);

            // Subscribed after Clear has removed any earlier handler, so only this loader's events
            // refresh the view.
            imageCollection.OnImageLoaded += TryRefreshImage;
        }

        private void SetControllersActive(bool active)
        {
            _previousButton.gameObject.SetActive(active);
            _nextButton.gameObject.SetActive(active);
        }
        
        private void TryRefreshImage(string url, Sprite image, int index)
        {
            // Whichever image finished loading, the current slide is re-applied; if that slide was
            // the one loaded, its sprite now appears.
            SetImageIndex(_currentImageIndex);
        }
        
        private void SetTaskbarRelatedLayout(float taskbarHeight)
        {
            // For example, padding 20 and a 30-unit taskbar place the close button at (-20, -50).
            var offset = -_buttonsPadding - taskbarHeight;
            _closeButton.RectTr().anchoredPosition = new Vector2(-_buttonsPadding, offset);
        }

        [UsedImplicitly] public void Update()
        {
            if (!_isActive) return;

            if (_input.Escape.IsJustReleased) SetOpen(false);
            if (_input.LeftArrow.IsJustReleased) StepImages(-1);
            if (_input.RightArrow.IsJustReleased) StepImages(1);
            
            // virtual controllers
            if (InputHandler.IsNonMove != _isNonDrag)
            {
                // The timer is restarted or cancelled only when IsNonMove changes, not on every
                // frame.
                _isNonDrag = InputHandler.IsNonMove;
                if (_isNonDrag) StartHideTimer();
                else StopHideTimer();
            }
            // A left click always brings the controllers back and restarts the one-second
            // countdown.
            if (InputHandler.Input.MouseLeft.IsJustPressed)
            {
                _controllersFader.SetVisible(true);
                StartHideTimer();
            }
        }

        internal void StartHideTimer()
        {
            StopHideTimer();
            // StartCoroutine needs an active, enabled behaviour, so no timer starts while the
            // modal is hidden.
            if (isActiveAndEnabled) _hideTimer = StartCoroutine(HideTimer());
        }

        internal void StopHideTimer()
        {
            // Cancelling the timer also makes the controllers visible again.
            _controllersFader.SetVisible(true);
            if (_hideTimer != null) StopCoroutine(_hideTimer);
        }

        private IEnumerator HideTimer()
        {
            yield return new WaitForSeconds(1);
            _controllersFader.SetVisible(false);
        }
        
        private void RefreshButtonsVisible()
        {
            var mouseMove = InputHandler.Instance.MouseMoveGraphicsVisible.Value;
            var buttonHovered = _buttonsHovered.Values.Any(h => h);
            // The controllers stay visible while mouse-move graphics are shown or any of the four
            // buttons is hovered.
            _controllersFader.SetVisible(mouseMove || buttonHovered);
        }

        public void SetOpen(bool active)
        {
            _isActive = active;
            
            if (active)
            {
                MainCanvas.ModalsContainer.Open<LightboxModal>();
                
                _controllersFader.SetVisible(true);
                StartHideTimer();
            }
            else
            {
                Close();
                // Asks Unity to free assets that nothing references any more once the lightbox has
                // closed.
                Resources.UnloadUnusedAssets();
            }
        }

        public void SetImageIndex(int index)
        {
            // No wrap-around: with 5 slides, stepping right from index 4 asks for 5 and stays at
            // 4, and stepping left from 0 stays at 0.
            index = Mathf.Clamp(index, 0, _slideshowLength - 1);
            _currentImageIndex = index;
            if (LoadAsync)
            {
                // Can be null while loading. AssignSprite then keeps the current picture, and
                // LoadSingle is requested for this slot.
                var image = Images[index];
                AssignSprite(image);
                
                if (!image) _imageCollection.LoadSingle(index);
                
                if (_imageCollection.TryGetUrlSprite(index, out var urlSprite))
                {
                    // Raises the shown slide's URL sprite to high resolution; Clear later discards
                    // these high-resolution sprites.
                    urlSprite.UpdateResolution(Resolution.High);
                }
            }
            else
            {
                AssignSprite(_images[index]);
            }
        }

        private void AssignSprite(Sprite sprite)
        {
            // A null sprite is ignored, leaving whatever picture is already showing.
            if(sprite == null) return;
            
            _imageFitter.Sprite = sprite;
            
            // Nudge the container for one frame to hide flickering
            _imageContainer.SetOffsetMaxY(-41); 
            InputHandler.Instance.CallNextFrame( () => _imageContainer.SetOffsetMaxY(-40), 1);
        }

        private void StepImages(int steps)
        {
            SetImageIndex(_currentImageIndex + steps);
        }

        private void SetImageProperties(ImageFitSetting fitSettings)
        {
            // Fit and Padding both fit the whole image inside the container. Fill uses
            // EnvelopeParent so the image covers the container. Any other value throws.
            AspectRatioFitter.AspectMode GetAspectMode() => fitSettings switch
            {
                ImageFitSetting.Fit => AspectRatioFitter.AspectMode.FitInParent,
                ImageFitSetting.Padding => AspectRatioFitter.AspectMode.FitInParent,
                ImageFitSetting.Fill => AspectRatioFitter.AspectMode.EnvelopeParent,
                _ => throw new ArgumentOutOfRangeException(nameof(fitSettings), fitSettings, null)
            };

            // Only Padding insets the container, by BaseImagePadding (40); Fit and Fill use no
            // inset.
            var offset = fitSettings == ImageFitSetting.Padding ? BaseImagePadding : 0;
            _imageContainer.SetOffset(offset);
            _imageFitter.AspectMode = GetAspectMode();
        }

        private void SaveImage()
        {
            // Saving needs a URL, so it works only for loader-based slideshows whose current slot
            // has a URL sprite; plain Sprite arrays are never saved.
            if (_imageCollection == null || !_imageCollection.TryGetUrlSprite(_currentImageIndex, out var urlSprite)) return;
            UploadManager.Instance.SaveImageToDisk("Downloaded image", urlSprite.Url);
        }
    }
}
