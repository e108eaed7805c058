/*
 * A selectable list row for one tenant, showing its name and a logo fetched from a URL. Init can
 * run again on a reused row. It rewires the button, shows the name until a logo sprite arrives,
 * and starts a theme-dependent logo download whose loading flag drives both the row's loading bar
 * and LogoLoaded. When the logo image has been fitted, a layout fix is deferred one frame to
 * FixImage. FixImage centres the image, sizes the row and marks the parent flex layout dirty.
 */
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.API.Auth;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;
using Michsky.UI.ModernUIPack;
using Dorvorio.Pres.Input;
using Dorvorio.IO.API;
using Dorvorio.Startup;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.LoadingScreen
{
    public class CompanyInput : MonoBehaviour, IListItemSelectable
    {
        private RectTransform _rectTr;
        /// <summary>
        /// Fetched on first access and cached from then on.
        /// </summary>
        public RectTransform RectTr => _rectTr ??= gameObject.GetComponent<RectTransform>();
        public Action OnClicked { get; set; }

        [SerializeField] private Button _button;
        [SerializeField] private ImageFitter _logo;
        [SerializeField] private RectTransform _logoContainer;
        [SerializeField] private TMPro.TMP_Text _text;
        [SerializeField] private UIManagerProgressBarLoop _loadingBar;
        [SerializeField] private FadeableElement _fader;

        public readonly BoolWatchable LogoLoaded = new BoolWatchable();
        private UrlSprite _urlSprite;

        private const float Height = 40f;
        private const float Padding = 4f;

        public CompanyInput Init(TenantIdNameModel tenant)
        {
            _button.onClick.RemoveAllListeners();
            // OnClicked is read at click time, so a handler assigned after Init still fires
            // without rewiring the button.
            _button.onClick.AddListener(() => OnClicked?.Invoke());
            (_button.targetGraphic as Image).type = Image.Type.Sliced;
            _fader.HiddenAlpha = 0.5f;
            _logo.OnImageFitted = DirtyFixImage;
            gameObject.name = tenant.tenancyName;
            _text.text = tenant.tenancyName;
            // A null sprite hides the logo and shows the name text; AssignSprite is also the
            // download callback, so the text hides once a sprite arrives.
            AssignSprite(null);

            // Only theme index 0 counts as light; any other index requests the dark logo.
            bool lightTheme = ApplicationSettings.Theme.Index == 0;
            var url = SessionManager.Instance.WebClient.GetTenantLogoUrl(tenant.id, lightTheme ? DorvorioApiClient.LogoTheme.Light : DorvorioApiClient.LogoTheme.Dark);
            _logo.Sprite = null;
            // Releases the UrlSprite from an earlier Init of this row before replacing it.
            _urlSprite?.Dispose();
            _urlSprite = new UrlSprite(url);
            _urlSprite.DownloadType = UrlSprite.LoadType.Content;
            _urlSprite.IsLoading.OnChanged += _loadingBar.gameObject.SetActive;
            _urlSprite.GetSprite(AssignSprite, Popups.Resolution.Medium);
            _urlSprite.IsLoading.OnChanged += isLoading => LogoLoaded.Value = !isLoading;
            // Set from the current state, because any IsLoading change raised during GetSprite
            // came before the handler above was subscribed.
            LogoLoaded.Value = !_urlSprite.IsLoading;
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleButton(_button, style, SelectableStyle.Medium);
            ComponentStyling.StyleProgressBarSubtile(_loadingBar, style);
        }

        private void AssignSprite(Sprite sprite)
        {
            _logo.Sprite = sprite;
            _text.gameObject.SetActive(sprite == null);
        }

        private void DirtyFixImage()
        {
            // Defers FixImage to the next frame under a key that includes this row's instance ID.
            InputHandler.Instance.CallNextFrameId($"CompanyInput-fixImage{gameObject.GetInstanceID()}", FixImage);
        }

        private void FixImage()
        {
            RectTransform subRect = _logo.Image.rectTransform;
            subRect.pivot = Vector2.one * 0.5f;
            subRect.SetAnchors(Vector2.one * 0.5f);
            // The image fills the row height minus padding on both sides: 40 - 4 * 2 = 32.
            subRect.SetDeltaHeight(Height - Padding * 2f);
            subRect.anchoredPosition = Vector3.zero;
            _logoContainer.SetOffset(Padding);
            RectTr.sizeDelta = new Vector2(100f, Height);
            // The parent flex layout is flagged so it re-lays out with the row's new size.
            this.GetComponentInParent<FlexVerticalLayout>()?.SetLayoutDirty();
        }

        public void SetSelectedVisuals(bool isSelected)
        {
            _fader.SetVisible(isSelected);
        }

        public void SetInteractible(bool isInteractible)
        {
            _button.interactable = isInteractible;
        }
    }
}
