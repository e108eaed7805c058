/*
 * Shows one modal at a time inside a shared frame that holds the header labels, the dimmed
 * background, a loading overlay, an error indicator and the header buttons. Modals are created on
 * first request from prefabs matched by exact type, then cached and reused. Open goes through an
 * unsaved-changes check that can hold the new modal until the current one has closed. Opening
 * resets the frame and then makes the modal current, which switches visibility, the open watchable
 * and the fader. Size and fullscreen changes schedule a next-frame header refit that picks between
 * a long and a short title. Init must run before any modal is opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ApplicationAreas;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ProspectData;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using Michsky.UI.ModernUIPack;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public class ModalsContainer : MonoBehaviour
    {
        // Caching variables
        private RectTransform _rectTr;
        /// <summary>
        /// Looks up the RectTransform on first access and reuses the cached reference after that.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        // Options
        private const float BackgroundOpacity = .6f;

        // Components
        [SerializeField] private Button _backgroundButton;
        [SerializeField] private Image _backgroundImage;

        [SerializeField] private FadeableElement _fader;

        [Space]
        [SerializeField] private RectTransform _modalBase;
        [SerializeField] private RectTransform _modalsContainer;
        [SerializeField] private Image _modalShape;

        [Space]
        [SerializeField] private RectTransform _labelsContainer;
        [SerializeField] private TMP_Text _modalLabel;
        [SerializeField] private TMP_Text _modalSubLabel;

        [Space]
        [SerializeField] private RectTransform _loadingOverlay;
        [SerializeField] private UIManagerProgressBarLoop _loadingBar;

        [Space]
        [SerializeField] private Image _errorIndicator;

        [Space]
        [SerializeField] private Button _fullscreenButton;
        [SerializeField] private Image _maximizeIcon;
        [SerializeField] private Image _minimizeIcon;
        [SerializeField] private Button _optionsButton;
        [SerializeField] private Button _closeButton;
        [SerializeField] private Button _infoButton;

        [Header("Sprites")]
        [SerializeField] private Sprite _roundedCorners;

        // Variables
        private OptionsPopup _optionsPopup;
        /// <summary>
        /// Documentation link used by the info button; replaced on every open and by
        /// UpdateDocumentationUrl.
        /// </summary>
        private string _url;
        private MainCanvas _mainCanvas;
        public ModalBase CurrentOpenModal { get; private set; }

        [Header("Prefabs")]
        [SerializeField] private ModalBase[] _prefabs;
        private readonly List<ModalBase> _instances = new List<ModalBase>();

        /// <summary>
        /// True while CurrentOpenModal is non-null. AssignCurrentOpenModal keeps it in step, and
        /// the code uses it directly as a bool in conditions.
        /// </summary>
        public readonly BoolWatchable HasOpenModal = new BoolWatchable();
        /// <summary>
        /// Init subscribes to this so that setting Value repaints the background image. OpenModal
        /// writes it after each open so listeners see the new opacity.
        /// </summary>
        public readonly SWatchable<Color> BackgroundColor = new SWatchable<Color>();

        /// <summary>
        /// Raised every time AssignCurrentOpenModal runs, with the new current modal, or null after
        /// a close.
        /// </summary>
        public Action<ModalBase> OnOpenModalChanged;

        /// <summary>
        /// Wires the background, close, info, options and fullscreen buttons, and publishes this
        /// container as ModalBase.ModalsContainer before any modal is created through GetModal. It
        /// then resets cached instances, fullscreen and the fader to a closed state.
        /// </summary>
        public void Init()
        {
            _mainCanvas = AppManagers.UiManager.Instance.Canvases.MainCanvas;

            _backgroundButton.onClick.AddListener(TryCloseModalByBackground);
            _closeButton.onClick.AddListener(TryCloseModal);
            _infoButton.onClick.AddListener(TryOpenDocumentationUrl);

            _optionsPopup = _mainCanvas.PopupsContainer.GetPopup<OptionsPopup>();
            _optionsPopup.AddTrigger(_optionsButton.EnsureComponent<EventTrigger>(), OpenOptions);

            _fullscreenButton.onClick.AddListener(ToggleFullscreen);

            ModalBase.ModalsContainer = this;
            HideAll();
            SetFullscreen(false);
            _fader.HideImmediate();

            // Subscribed after the initial reset, so only later assignments of
            // BackgroundColor.Value repaint the image.
            BackgroundColor.OnChanged += c => _backgroundImage.color = c;

            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Restyles the frame and passes the style on to every cached instance. Modals created
        /// later receive the current theme inside GetModal instead.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            _modalLabel.StyleText(TextType.Header3);
            _modalSubLabel.StyleText(TextType.Regular);
            _modalSubLabel.SetAlpha(.5f);
            
            _closeButton.SetSelectableColors(SelectableStyle.Icon);
            _infoButton.SetSelectableColors(SelectableStyle.Icon);
            _optionsButton.SetSelectableColors(SelectableStyle.Icon);
            _fullscreenButton.SetSelectableColors(SelectableStyle.Icon, _maximizeIcon, _minimizeIcon);
            
            _errorIndicator.color = style.UiYellow;

            var color = style.UiMedium;
            _modalShape.color = color;
            // The overlay uses the medium color at half alpha, so the modal content stays faintly
            // visible beneath it.
            _loadingOverlay.GetComponent<Image>().color = color.Alpha(.5f);
            _loadingBar.StyleProgressBarSubtile(style);
            
            foreach (var instance in _instances) instance.SetTheme(style);
        }

        /// <summary>
        /// Matches on the exact runtime type, so a prefab of a subclass of TModal does not match.
        /// Returns null when nothing matches or _prefabs is null.
        /// </summary>
        private TModal GetPrefab<TModal>() where TModal : ModalBase
        {
            var prefab = _prefabs?.FirstOrDefault(p => typeof(TModal) == p?.GetType());
            return prefab as TModal;
        }

        /// <summary>
        /// Returns the cached instance of exactly TModal, or null if none has been created yet. It
        /// never instantiates.
        /// </summary>
        public TModal GetModalNullable<TModal>() where TModal : ModalBase
        {
            return _instances.FirstOrDefault(p => typeof(TModal) == p?.GetType()) as TModal;
        }

        /// <summary>
        /// On the first request for a type, it instantiates the prefab under the modals container,
        /// calls Init and applies the theme. It then resets the scale to one, stretches the
        /// instance to fill the container and caches it, so later calls return the same object.
        /// </summary>
        public TModal GetModal<TModal>() where TModal : ModalBase
        {
            var mod = GetModalNullable<TModal>();
            if (mod == null)
            {
                var prefab = GetPrefab<TModal>();
                if (prefab == null) Debug.LogError($"Cannot find a modal prefab of type: {typeof(TModal)}");
                
                mod = Instantiate(prefab, _modalsContainer);
                mod.Init();
                mod.SetTheme(ApplicationSettings.Theme.UiStyle);
                mod.RectTr.localScale = Vector3.one;
                
                mod.RectTr.Stretch();
                
                _instances.Add(mod);
                _instances.TrimExcess();
            }

            return mod;
        }
        
        /// <summary>
        /// The onOpen callback is stored in both branches and invoked by OpenModal. If the open
        /// modal has unsaved changes, the new modal is parked as pending and TryCloseModal asks for
        /// confirmation. Close later opens the parked modal.
        /// </summary>
        public void Open<TModal>(Action<ModalBase> onOpen = null) where TModal : ModalBase
        {
            var modal = GetModal<TModal>();
            _pendingOnOpenModal = onOpen;
            
            if (HasOpenModal && CurrentOpenModal.HasUnsavedChanges)
            {
                _pendingOpeningModal = modal;
                TryCloseModal();
            }
            else OpenModal(modal);
        }

        /// <summary>
        /// Modal waiting for the current one to close. Open sets it, Close consumes it, and
        /// cancelling the warning or finishing OpenModal clears it.
        /// </summary>
        private ModalBase _pendingOpeningModal;
        private Action<ModalBase> _pendingOnOpenModal;
        
        /// <summary>
        /// True from OpenOptions until the popup's OnHide runs; MarkOptionsRefreshed rebuilds the
        /// popup only while this is set.
        /// </summary>
        private bool _isDisplayingOptions;

        /// <summary>
        /// Order matters here. Offsets are set before SetIsLoading, which rewrites the top offset.
        /// AssignCurrentOpenModal must run before SetFullscreen, so the fullscreen flag is stored
        /// on the new modal and not on the previous one.
        /// </summary>
        private void OpenModal(ModalBase modal)
        {
            HideAll();
            // A lightbox gets no shape, no label row and zero content inset, so it fills the whole
            // stretched base.
            var isLightbox = modal is LightboxModal;
            _modalShape.enabled = !isLightbox;
            _modalLabel.transform.parent.gameObject.SetActive(!isLightbox);
            
            _modalBase.Stretch();
            
            if (isLightbox) _modalsContainer.SetOffset(0);
            else
            {
                // Center anchors make the sizeDelta from ModalSize act as the absolute width and
                // height of the frame.
                _modalBase.SetAnchors(Vector2.one * .5f, false);
                _modalsContainer.SetOffset(ModalOffsetMin, ModalOffsetMax);
            }
            
            // Clears the long/short header pair so that a pending TryRefreshHeader cannot reapply
            // the previous modal's titles.
            _tryLongHeader = string.Empty;
            _fallbackShortHeader = string.Empty;
            
            SetHeader(modal.ModalHeader);
            _modalSubLabel.text = modal.ModalSubHeader;

            _optionsButton.gameObject.SetActive(modal.Options.HasContent());
            _fullscreenButton.gameObject.SetActive(modal.AllowFullscreenStretch);
            _infoButton.gameObject.SetActive(!modal.DocumentationUrl.IsNullOrEmpty());
            
            UpdateDocumentationUrl(modal.DocumentationUrl);
            
            UpdateError(string.Empty);
            SetIsLoading(false);
            // SetIsLoading puts back the header inset, which a lightbox does not have.
            if (isLightbox) _modalsContainer.SetOffsetMaxY(0);
            
            AssignCurrentOpenModal(modal);

            // Modals that allow stretching restore their own remembered FullscreenOn. Other modals
            // leave fullscreen, except lightboxes, which keep the stretched base set above.
            if (modal.AllowFullscreenStretch) SetFullscreen(modal.FullscreenOn);
            else if (!isLightbox) SetFullscreen(false);

            // A Transparent background gives black at 0.6 alpha; any other setting gives opaque
            // black.
            var backgroundOpacity = modal.Background == ModalBase.BackgroundSetting.Transparent ? BackgroundOpacity : 1;
            _backgroundImage.color = Color.black.Alpha(backgroundOpacity);
            
            BackgroundColor.Value = _backgroundImage.color;
            
            // Gives the modal's object the event system's current selection.
            EventSystem.current.SetSelectedGameObject(modal.gameObject);

            // The callback and the pending modal are cleared after use, so a later open cannot
            // reuse them.
            _pendingOnOpenModal?.Invoke(modal);
            _pendingOnOpenModal = null;
            _pendingOpeningModal = null;
        }

        /// <summary>
        /// Closes only when the modal's CloseOnClickOutside returns true, and even then still
        /// passes through the unsaved-changes check.
        /// </summary>
        private void TryCloseModalByBackground()
        {
            if (HasOpenModal && CurrentOpenModal.CloseOnClickOutside()) TryCloseModal();
        }

        /// <summary>
        /// With a ClosingTarget, the fader hides at once and the WhereDidItGo indicator is pointed
        /// from the modal base to that target. The real close then runs 0.5 s later; without a
        /// target it closes at once.
        /// </summary>
        public void TryCloseModal()
        {
            void FadeClose()
            {
                // This guard is needed because FadeClose can run later, from the warning's
                // confirm, when no modal may be open any more.
                if (!HasOpenModal) return;
                
                if (CurrentOpenModal.ClosingTarget)
                {
                    _fader.HideImmediate();
                    _mainCanvas.WhereDidItGo.SetIndicatorDefaultShape(_modalBase, CurrentOpenModal.ClosingTarget);
                    InputHandler.Instance.CallTimer(.5f, Close);
                }
                else Close();
            }
            
            if (CurrentOpenModal.HasUnsavedChanges)
            {
                var warning = _mainCanvas.DeleteWarning;
                // FadeClose runs only if the user confirms the warning, which is anchored at the
                // close button.
                warning.SetWarning(_closeButton.RectTr(), FadeClose, "Yes, close", "No, go back", "You have unsaved changes. \nClose anyways?", 140);
                // Cancelling keeps the current modal open and drops any modal that Open queued
                // behind it.
                warning.OnCancel = () => { _pendingOpeningModal = null; };
                return;
            }

            FadeClose();
            
            void Close()
            {
                // Set before AssignCurrentOpenModal calls _fader.SetVisible(false), so that hide
                // uses this value.
                _fader.TransitionOff = .2f;
                AssignCurrentOpenModal(null);

                if (_pendingOpeningModal)
                {
                    OpenModal(_pendingOpeningModal);
                    _pendingOpeningModal = null;
                }
            }
        }

        /// <summary>
        /// The only place the current modal changes. The previous modal is deactivated unless it is
        /// the same one. The new modal is activated and sized, then the watchable, fader and
        /// listeners follow. Passing null closes without opening another.
        /// </summary>
        private void AssignCurrentOpenModal(ModalBase modal)
        {
            if (CurrentOpenModal != null && CurrentOpenModal != modal)
            {
                CurrentOpenModal.IsOpen.Value = false;
                CurrentOpenModal.gameObject.SetActive(false);
            }

            if (modal != null)
            {
                modal.IsOpen.Value = true;
                modal.gameObject.SetActive(true);
                SetSize(modal.ModalSize);
            }
            
            CurrentOpenModal = modal;
            HasOpenModal.Value = modal != null;
            _fader.SetVisible(HasOpenModal);
            OnOpenModalChanged?.Invoke(modal);
        }

        /// <summary>
        /// Rebuilds the popup from the current modal's options each time. OnHide is reassigned on
        /// every call so closing the popup clears the displaying flag.
        /// </summary>
        private void OpenOptions()
        {
            _isDisplayingOptions = true;
            _optionsPopup.Init(CurrentOpenModal.Options, Alignment.Bottom, 130);

            _optionsPopup.OnHide = () => { _isDisplayingOptions = false; };
        }
        
        /// <summary>
        /// Refreshes the popup in place for a modal whose options changed; it does nothing while
        /// the popup is hidden.
        /// </summary>
        public void MarkOptionsRefreshed()
        {
            if (!_isDisplayingOptions) return;
            
            OpenOptions();
        }
        
        private void TryOpenDocumentationUrl()
        {
            if (_url.IsNullOrEmpty()) return;
            
            Application.OpenURL(_url);
        }

        /// <summary>
        /// With no open modal, null == false evaluates to false, so the frame leaves fullscreen.
        /// Otherwise it flips the modal's FullscreenOn.
        /// </summary>
        private void ToggleFullscreen() => SetFullscreen(CurrentOpenModal?.FullscreenOn == false);

        private void SetFullscreen(bool fullscreen)
        {
            if (HasOpenModal) CurrentOpenModal.FullscreenOn = fullscreen;

            _maximizeIcon.gameObject.SetActive(!fullscreen);
            _minimizeIcon.gameObject.SetActive(fullscreen);
            _fullscreenButton.SetSelectableColors(SelectableStyle.Icon);
            _modalShape.sprite = fullscreen ? null : _roundedCorners;

            // Size is captured before the anchors change, so the base keeps its on-screen size
            // across the anchor switch.
            var current = _modalBase.rect.size;

            if (fullscreen)
            {
                _modalBase.SetAnchors(Vector2.zero, Vector2.one);
                _modalBase.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, current.x);
                _modalBase.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, current.y);

                _tweenRatio = 1;
                // Each step multiplies the already reduced offsets by the new ratio. For example,
                // an offset of 100 becomes 90 at ratio 0.9 and then 72 at ratio 0.8. It reaches 0,
                // the screen edge, when the ratio hits 0 after 0.2 s.
                DOTween.To(() => _tweenRatio, (ratio) =>
                {
                    _modalBase.SetOffsetMinX(_modalBase.offsetMin.x * ratio);
                    _modalBase.SetOffsetMinY(_modalBase.offsetMin.y * ratio);

                    _modalBase.SetOffsetMaxX(_modalBase.offsetMax.x * ratio);
                    _modalBase.SetOffsetMaxY(_modalBase.offsetMax.y * ratio);

                    _tweenRatio = ratio;
                }, 0, .2f).OnComplete(DirtyTryRefreshHeader);
            }
            else
            {
                _modalBase.SetAnchors(Vector2.one * .5f, false);
                _modalBase.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, current.x);
                _modalBase.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, current.y);
                
                // Without an open modal this is skipped, and the base keeps the size captured
                // above.
                if (HasOpenModal) SetSize(CurrentOpenModal.ModalSize, true);
            }
            
            if (HasOpenModal) CurrentOpenModal.OnSetFullscreen(fullscreen);
            DirtyTryRefreshHeader();
        }

        /// <summary>
        /// As RectTransform offsets, min (10, 20) and max (-10, -45) inset the content 10 on each
        /// side, 20 at the bottom and 45 at the top, below the header.
        /// </summary>
        private Vector2 ModalOffsetMin => new Vector2(10, 20);
        private Vector2 ModalOffsetMax => new Vector2(-10, -45);

        /// <summary>
        /// Prospects go to the prospect modal, and licences with content type ApplicationArea go to
        /// the application-area modal. Any other object opens nothing.
        /// </summary>
        public void OpenDataModal(MapObject mapObject, bool allowEdit)
        {
            if (mapObject.DataType == DataType.Prospect) GetModal<ProspectDataModal>().OpenAndSetCurrent(mapObject, allowEdit);
            
            if (mapObject.DataType == DataType.Licence && mapObject.ContentType == "ApplicationArea") GetModal<ApplicationAreaDataModal>().OpenAndSetCurrent(mapObject, allowEdit);
        }

        /// <summary>
        /// Shared by the fullscreen tween's getter and setter, and reset to 1 before each tween
        /// starts.
        /// </summary>
        private float _tweenRatio = 1;

        private void HideAll()
        {
            foreach (var instance in _instances) instance.gameObject.SetActive(false);
        }

        public void SetHeader(string mainHeader)
        {
            _modalLabel.text = mainHeader;
        }
        
        /// <summary>
        /// Shows the long header only if its width, plus the sub-label width (0 when the sub-label
        /// is blank), plus the layout spacing fits the container. For example, container 300, long
        /// 220, sub 60, spacing 10 gives 290 and fits. With sub 80 the total is 310, so the
        /// fallback is shown and false is returned.
        /// </summary>
        public bool TrySetHeader(string longHeader, string shortHeaderFallback)
        {
            _tryLongHeader = longHeader;
            _fallbackShortHeader = shortHeaderFallback;
            SetHeader(longHeader);
            
            var longWidth = _modalLabel.MeasureWidth(longHeader);  
            var subWidth = _modalSubLabel.text.IsNullOrWhitespace() ? 0 : _modalSubLabel.MeasureWidth(_modalSubLabel.text);
            var available = _labelsContainer.Width();
            var spacing = _labelsContainer.GetComponent<HorizontalLayoutGroup>().spacing;

            var fitsLong = available >= longWidth + subWidth + spacing;
            SetHeader(fitsLong ? longHeader : shortHeaderFallback);
            return fitsLong;
        }

        private string _tryLongHeader;
        private string _fallbackShortHeader;

        public void UpdateDocumentationUrl(string url)
        {
            _url = url;
            
            _infoButton.gameObject.SetActive(!url.IsNullOrEmpty());
        }

        /// <summary>
        /// A null or empty message hides the indicator; otherwise the indicator is shown with the
        /// message as a tooltip above it.
        /// </summary>
        public void UpdateError(string error)
        {
            var state = !error.IsNullOrEmpty();
            _errorIndicator.gameObject.SetActive(state);
            
            if (state) _errorIndicator.rectTransform.SetTooltip(error, Alignment.Top);
        }

        public void UpdateError(ILabelPair[] error)
        {
            bool state = error.HasContent();
            _errorIndicator.gameObject.SetActive(state);
            
            if (state) _errorIndicator.rectTransform.SetTooltip(error, Alignment.Top);
        }

        private Tween _sizeTween;
        /// <summary>
        /// Kills any running size tween first, so two tweens never compete for sizeDelta. The
        /// header refit is scheduled at once and again when the 0.2 s tween ends, since the width
        /// changes during the tween.
        /// </summary>
        public void SetSize(Vector2 size, bool tween = false)
        {
            _sizeTween?.Kill();
            
            if (tween) _sizeTween = _modalBase.DOSizeDelta(size, .2f).OnComplete(DirtyTryRefreshHeader);
            else _modalBase.sizeDelta = size;
            DirtyTryRefreshHeader();
        }

        /// <summary>
        /// Loading lowers the content's top edge by the bar height plus 4. For example, a 6-unit
        /// bar moves max Y from -45 to -55. Turning loading off restores -45, which OpenModal then
        /// zeroes for lightboxes.
        /// </summary>
        public void SetIsLoading(bool isLoading)
        {
            var loadingBarHeight = _loadingBar.RectTr().Height();
            _loadingOverlay.gameObject.SetActive(isLoading);
            _modalsContainer.SetOffsetMaxY(isLoading ? ModalOffsetMax.y - loadingBarHeight - 4 : ModalOffsetMax.y);
        }
        
        /// <summary>
        /// This is to ensure game objects with a fold out element below it, resizes accordingly the very next frame.
        /// Since sizing of this layout happens on the next frame.
        /// </summary>
        private void DirtyTryRefreshHeader() => InputHandler.Instance.CallNextFrameId("ModalsContainer_TryRefreshHeader", TryRefreshHeader);

        /// <summary>
        /// Does nothing unless both headers were set through TrySetHeader since the last OpenModal
        /// reset.
        /// </summary>
        private void TryRefreshHeader()
        {
            if (!_fallbackShortHeader.IsNullOrEmpty() && !_tryLongHeader.IsNullOrEmpty()) TrySetHeader(_tryLongHeader, _fallbackShortHeader);
        }
    }
}
