/*
 * Sizes an Image to its sprite's aspect ratio through the required AspectRatioFitter. When a
 * button is configured, clicking it opens the sprite in a lightbox modal. FitImage runs on enable
 * and whenever Sprite is set. It sets the native size, writes the sprite's width-to-height ratio
 * into the fitter, stretches the rect and then invokes OnImageFitted. With a lightbox button,
 * Start defers its wiring until scene init and subscribes to theme changes to restyle the button.
 * OnDestroy then runs the stored unsubscribe.
 */
using System;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

using static UnityEngine.UI.AspectRatioFitter;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    [RequireComponent(typeof(AspectRatioFitter), typeof(Image))]
    public class ImageFitter : MonoBehaviour
    {
        private Image _image;
        private AspectRatioFitter _aspectFitter;
        /// <summary>
        /// Cleanup actions collected in Start and run on destroy, used to detach the theme handler.
        /// </summary>
        private Action _onDestroying;

        [Space]
        [Tooltip("Can be null")]
        [SerializeField]
        private Button _lightboxButton;
        
        public Image Image => _image ??= GetComponent<Image>();
        private AspectRatioFitter AspectFitter => _aspectFitter ??= gameObject.EnsureComponent<AspectRatioFitter>();
        public Vector2 ImageSize => _image.rectTransform.rect.size;
        /// <summary>
        /// Height per unit of width; for example, a 200x100 rect gives (1, 0.5).
        /// </summary>
        public Vector2 AspectByWidth => new Vector2(1, ImageSize.y / ImageSize.x);
        public float AspectRatio => AspectFitter.aspectRatio;

        public AspectMode AspectMode
        {
            get => AspectFitter.aspectMode;
            set => AspectFitter.aspectMode = value;
        }

        /// <summary>
        /// Write-only: switches the fitter to width-controls-height and sets sizeDelta to (value,
        /// 0), leaving the height to the fitter.
        /// </summary>
        public float Width
        {
            set
            {
                AspectMode = AspectMode.WidthControlsHeight;
                Image.rectTransform.sizeDelta = Vector2.right * value;
            }
        }

        public Sprite Sprite
        {
            get => Image?.sprite;
            set
            {
                Image.sprite = value;
                FitImage();
            }
        }

        private bool HasSprite => Sprite != null;
        public Action OnImageFitted;
        
        [UsedImplicitly]
        private void Start()
        {
            if (_lightboxButton)
            {
                Startup.SceneInitBase.CallOnInitialized(() =>
                {
                    _lightboxButton.onClick.AddListener(() =>
                    {
                        // A click does nothing without a sprite; otherwise the lightbox gets a
                        // slideshow of one slide.
                        if (HasSprite)
                            AppManagers.UiManager.Instance.Canvases.MainCanvas.ModalsContainer
                                .GetModal<UI.Modals.LightboxModal>()
                                .SetSlideshow(new[] { Sprite });
                    });

                    // The handler is kept in a local, so the same delegate instance can be removed
                    // in OnDestroy.
                    Action<ITheme> setThemeAction = (theme) => SetTheme(theme.UiStyle);
                    Startup.ApplicationSettings.OnSetTheme += setThemeAction;

                    _onDestroying += () => Startup.ApplicationSettings.OnSetTheme -= setThemeAction;
                    SetTheme(Startup.ApplicationSettings.Theme.UiStyle);
                });
            }
        }

        private void SetTheme(IUiStyle style)
        {
            _lightboxButton?.StyleSelectable(style, DropdownStyle.Regular);
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            FitImage();
        }

        public void FitImage()
        {
            // With a sprite, the tint is set to white so the sprite shows its own colours; without
            // one, the colour stays unchanged.
            if (Image.sprite)
                Image.color = Color.white;
            
            Image.preserveAspect = true;
            // Native size and preserveAspect are applied even when there is no sprite, before the
            // early return below.
            Image.SetNativeSize();
            
            if (!HasSprite)
                return;
            
            // A 1920x1080 sprite gives about 1.78; a 0x0 rect gives 0/0, which is NaN and is
            // replaced by 1 below.
            AspectFitter.aspectRatio = Sprite.rect.width / Sprite.rect.height;
            
            if (float.IsNaN(AspectFitter.aspectRatio))
                AspectFitter.aspectRatio = 1;
            
            Image.rectTransform.Stretch();
            // Listeners run after both the ratio and the stretch have been applied.
            OnImageFitted?.Invoke();

            // Disabling and re-enabling the fitter runs its OnEnable, which marks the layout dirty
            // so the new ratio is applied.
            AspectFitter.enabled = false;
            AspectFitter.enabled = true;
        }

        [UsedImplicitly]
        private void OnDestroy()
        {
            _onDestroying?.Invoke();
        }
    }
}
