/*
 * Drives the presentation taskbar. Collapsed, it is a strip with the presentation name,
 * previous/next slide controls with thumbnail previews and a slide counter. Expanded, it adds a
 * scrollable slide list with new, copy and delete tools. Init must run once: it wires buttons to
 * PresentationManager actions, subscribes to the manager's active presentation, last activated
 * slide and presentation mode watchables, then replays their current values.
 * OnActivePresentationChanged moves the per-presentation subscriptions from the old presentation
 * to the new one, so slide collection, name and permission changes reach the refresh methods. Edit
 * rights (write permission with presentation mode off) decide whether the name can be edited,
 * which tools show and the expanded height.
 */
using System;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.Permissions;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Presentations;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.PresentationPanel.Slide_Ui;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Presentations;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars {
    public class PresentationTaskbar : TaskbarBase {
        [Header("Name components")]
        [SerializeField]
        private TMP_InputField _presentationNameInputField;
        [SerializeField]
        private TMP_Text _noActivePresentationIndicator;
        [Space]
        [SerializeField]
        private Components.ButtonGroup _leftOptionsGroup;
        [SerializeField]
        private Button _newPresentationButton;
        [SerializeField]
        private Button _viewPresentationsButton;
        [Header("Taskbar")]
        [SerializeField]
        private FadeableElement _slideControllers;
        [SerializeField]
        private Button _previousSlideButton;
        [SerializeField]
        private Image _previousSlideImage;
        [SerializeField]
        private Button _nextSlideButton;
        [SerializeField]
        private Image _nextSlideImage;
        [Space]
        [SerializeField]
        private TMP_Text _currentSlideCounter;
        [SerializeField]
        private TMP_Text _slideNameLabel;
        [Space]
        [SerializeField]
        private Button _expandButton;
        [SerializeField]
        private Image _expandArrow;
        [Space]
        [SerializeField]
        private Components.ButtonGroup _rightOptionsGroup;
        [SerializeField]
        private Button _rightNewPresentationButton;
        [SerializeField]
        private Button _rightPresentationsButton;
        [SerializeField]
        private Button _optionsButton;
        [SerializeField]
        private Button _exitButton;
        [Space]
        [SerializeField]
        private UIManagerProgressBarLoop _loadingBar;
        
        [Header("Extended taskbar")]
        [SerializeField]
        private RectTransform _extendedContainer;
        [SerializeField]
        private ScrollRect _slidesScrollRect;
        [SerializeField]
        private RectMask2D _slideScrollViewportMask;
        
        [SerializeField]
        private PresentationPanel.SlidesLayout _slidesLayout;
        
        [SerializeField]
        private Button _newSlideButtonDummy;
        [Space]
        [SerializeField]
        private Image _extendedViewBottomBg;
        // Settings perspective
        [SerializeField]
        private Button _newSlideButton;
        [SerializeField]
        private Button _copySlideButton;
        [SerializeField]
        private Button _deleteSlideButton;
        [SerializeField]
        private Image _copySlideActiveIndicator;
        [SerializeField]
        private Image _deleteSlideActiveIndicator;
        [SerializeField]
        private TMP_Text _slideCounter;
        
        
        [Header("Sprites")]
        [SerializeField]
        private Sprite _addSprite;
        [SerializeField]
        private Sprite _viewSprite;
        
        [Header("Stylables")]
        [SerializeField]
        private Image _taskbarBg;
        [SerializeField]
        private Image _extendedBg;
        [SerializeField]
        private ScrollRect[] _scrollRects;
        [SerializeField]
        private Image[] _borders;


        /// <summary>
        /// Collapsed height; OnHeightChanged treats any height above it as expanded and shows the
        /// extended container.
        /// </summary>
        public override float TaskbarHeight { get; } = 28f;
        /// <summary>
        /// Expanded heights chosen by SetExpanded: the editable one when the user can write and
        /// presentation mode is off, the locked one otherwise.
        /// </summary>
        public const float HeightMaximizedEditable = 139f;
        public const float HeightMaximizedLocked = 115f;
        
        private OptionsPopup _optionsPopup;
        /// <summary>
        /// Rows for the options popup, built once in Init.
        /// </summary>
        private IMenuRow[] _options;

        private DeleteWarning WarningUi => AppManagers.UiManager.Instance.Canvases.MainCanvas.DeleteWarning;
        
        private PresentationManager PresMan => PresentationManager.Instance;
        
        /// <summary>
        /// Presentation whose events this taskbar is subscribed to; it is swapped only in
        /// OnActivePresentationChanged, and null means no presentation is shown.
        /// </summary>
        private Presentation _renderedPresentation;
        /// <summary>
        /// False when there is no presentation or its Permissions object is null, so editing stays
        /// off until permissions are present and allow writing.
        /// </summary>
        private bool CanEdit => _renderedPresentation?.PermissionLoader.Permissions?.CanWrite ?? false;
        private bool HasActivePresentation => _renderedPresentation != null;
        
        
        /// <summary>
        /// Zero-based index of the last activated slide in the rendered presentation; 0 when there
        /// is none.
        /// </summary>
        private int _currentSlideIndex;
        /// <summary>
        /// Current copy/delete mode of the slide list, compared by SetSlidesState to decide on
        /// toggling.
        /// </summary>
        private SlideUiState _slidesEditState;
        public bool IsExpanded { get; private set; }
        public void Init() {
            SetEditPresentationName(false);
            // Each keystroke is pushed to the presentation name; ending the edit writes the text
            // once more and leaves edit mode.
            _presentationNameInputField.onValueChanged.AddListener(TrySetPresentationName);
            _presentationNameInputField.onEndEdit.AddListener(_ => SetEditPresentationName(false));

            _expandButton.onClick.AddListener(() => SetExpanded(!IsExpanded));
            _exitButton.onClick.AddListener(() => SetActive(false));
            
            void OpenPresentationsModal() 
                => AppManagers.UiManager.Instance.Canvases.MainCanvas.ModalsContainer.Open<PresentationsModal>();
            
            _newPresentationButton.onClick.AddListener(PresMan.NewPresentation);
            _viewPresentationsButton.onClick.AddListener(OpenPresentationsModal);
            _rightPresentationsButton.onClick.AddListener(OpenPresentationsModal);
            _rightNewPresentationButton.onClick.AddListener(PresMan.NewPresentation);
            
            _previousSlideButton.onClick.AddListener(PresMan.ActivatePreviousSlide);
            _nextSlideButton.onClick.AddListener(PresMan.ActivateNextSlide);
            
            // Keeps the dummy new-slide button after every slide item whenever the layout reorders
            // its children.
            _slidesLayout.OnTransformOrderChanged += () 
                => _newSlideButtonDummy.transform.SetAsLastSibling();
            _newSlideButtonDummy.onClick.AddListener(PresMan.CreateNewBasicSlide);
            
            _newSlideButton.onClick.AddListener(PresMan.CreateNewBasicSlide);
            
            // Puts the slide list in Idle before anything else; the cancel input also returns it
            // to Idle.
            SetSlidesState(SlideUiState.Idle);
            InputHandler.Instance.OnCancel += () => SetSlidesState(SlideUiState.Idle);

            _copySlideButton.onClick.AddListener(() => SetSlidesState(SlideUiState.Duplicate));
            _deleteSlideButton.onClick.AddListener(() => SetSlidesState(SlideUiState.Delete));
            
            _slidesLayout.OnItemAdded += SlideUiAdded;
            _slidesLayout.OnItemRemoved += SlideUiRemoved;
            
            IsActive.OnChanged += OnSetActive;
            
            PresMan.ActivePresentation.OnChanged += OnActivePresentationChanged;
            PresMan.LastActivatedSlide.OnChanged += OnActiveSlideChanged;
            PresMan.PresentationModeActive.OnValueChanged += RefreshInteractivity;
            
            // Called once right away so the extended container and viewport mask match the current
            // height before any change event arrives.
            ActiveHeight.OnChanged += OnHeightChanged;
            OnHeightChanged(ActiveHeight);
            
            // Presentation is handled before slide, so the slide's index and item are looked up in
            // the rendered presentation and its filled layout.
            OnActivePresentationChanged(PresMan.ActivePresentation);
            OnActiveSlideChanged(PresMan.LastActivatedSlide);
            RefreshIsLoading();
            RefreshSlideController();
            
            _optionsPopup = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<OptionsPopup>();
            _options = new IMenuRow[] {
                new LabeledAction("New presentation", _addSprite, PresMan.NewPresentation),
                new LabeledAction("View presentations", _viewSprite, OpenPresentationsModal)
            };
            // The options button gets an EventTrigger, added if missing, and the popup is given a
            // callback that fills it with the two menu rows, aligned left.
            EventTrigger openRightClick = _optionsButton.EnsureComponent<EventTrigger>();
            _optionsPopup.AddTrigger(openRightClick, () => _optionsPopup.Init(_options, Dorvorio.Core.Utils.Alignment.Left, 130f));
        }

        public void SetTheme(IUiStyle style) {
            _taskbarBg.color = style.UiDark;
            _extendedBg.color = style.UiDark;
            
            _leftOptionsGroup.SetTheme(style);
            _rightOptionsGroup.SetTheme(style);
            
            _presentationNameInputField.StyleInputField(style);
            Image presNameBg = _presentationNameInputField.GetComponent<Image>();
            // The background Image stays enabled but fully transparent.
            presNameBg.enabled = true;
            presNameBg.color = ColorTools.Alpha(Color.black, 0f);
            _noActivePresentationIndicator.StyleTextKeepSize();
            _noActivePresentationIndicator.SetAlpha(.75f);
            
            _previousSlideButton.SetSelectableColors(SelectableStyle.Icon);
            _nextSlideButton.SetSelectableColors(SelectableStyle.Icon);
            _exitButton.SetSelectableColors(SelectableStyle.Icon);
            _loadingBar.StyleProgressBarSubtile(style);
            
            _currentSlideCounter.StyleTextKeepSize();
            _currentSlideCounter.SetAlpha(.75f);
            _slideNameLabel.StyleTextKeepSize();
            
            _newSlideButtonDummy.StyleSelectable(style, DropdownStyle.Regular);
            _newSlideButton.StyleSelectable(style, DropdownStyle.Secondary);
            _copySlideButton.StyleSelectable(style, DropdownStyle.Secondary);
            _deleteSlideButton.StyleSelectable(style, DropdownStyle.Secondary);
            // The indicators take the active color but keep their current alpha, so the visibility
            // set by SetSlidesState's fades is preserved.
            _copySlideActiveIndicator.color = ColorTools.Alpha(style.UiActivePrimary, _copySlideActiveIndicator.color.a);
            _deleteSlideActiveIndicator.color = ColorTools.Alpha(style.UiActivePrimary, _deleteSlideActiveIndicator.color.a);
            _slideCounter.StyleTextKeepSize();
            
            _extendedViewBottomBg.color = style.UiMediumDark;
            
            _expandArrow.color = style.UiDark;
            foreach (ScrollRect scrollRect in _scrollRects) 
                scrollRect.StyleScrollRect(style);
            foreach (var border in _borders)
                border.color = style.IconColor;
            _slidesLayout.SetTheme(style);
            
        }
        
        private void OnActivePresentationChanged(Presentation presentation) {
            // Re-sending the same presentation is ignored, but null is never skipped, so a null
            // update always clears the slide layout and resets the index.
            if (_renderedPresentation == presentation && presentation != null) return;
            var hasPresentation = presentation != null;

            // Every handler is detached from the previous presentation first; otherwise its slide,
            // name and permission events would keep driving this taskbar after the switch.
            if (_renderedPresentation != null) {
                _renderedPresentation.SlideCollection.OnCollectionChanged -= DirtySlideController;
                _renderedPresentation.WatchableName.OnChanged -= SyncPresentationInputName;
                _renderedPresentation.SlideCollection.OnOrderChanged -= PresMan.UpdateIndex;
                _renderedPresentation.PermissionLoader.OnGotPermissions -= PermissionsUpdated;
                _renderedPresentation.PermissionLoader.IsLoadingPermissions.OnValueChanged -= RefreshIsLoading;
            }

            _renderedPresentation = presentation;
            
            if (hasPresentation) {
                presentation.SlideCollection.OnCollectionChanged += DirtySlideController;
                presentation.SlideCollection.OnOrderChanged += PresMan.UpdateIndex;
                presentation.WatchableName.OnChanged += SyncPresentationInputName;
                presentation.PermissionLoader.OnGotPermissions += PermissionsUpdated;
                _renderedPresentation.PermissionLoader.IsLoadingPermissions.OnValueChanged += RefreshIsLoading;
                // The refreshes read _renderedPresentation, so they must follow its assignment
                // above.
                RefreshIsLoading();
                RefreshSlideController();
                SyncPresentationInputName(presentation.Name);
                RefreshInteractivity();
                _slidesLayout.Init(presentation.SlideCollection);
                PresMan.UpdateIndex();
            }
            else {
                // Without a presentation the slide items are removed and the slide index reset.
                _slidesLayout.Clear();
                _currentSlideIndex = 0;
            }

            SetHasPresentation(hasPresentation);
        }

        private void SetHasPresentation(bool hasPres) {
            _presentationNameInputField.gameObject.SetActive(hasPres);
            _noActivePresentationIndicator.gameObject.SetActive(!hasPres);
            LayoutRebuilder.MarkLayoutForRebuild(_presentationNameInputField.RectTr());

            // Collapsing here skips the height update; only the flag and the arrow change.
            if (!hasPres) SetExpanded(false, false);
            RefreshSlideController();
        }

        private void RefreshIsLoading() {
            _loadingBar.gameObject.SetActive(_renderedPresentation?.PermissionLoader.IsLoadingPermissions ?? false);
        }

        /// <summary>
        /// Slide collection changes only schedule a refresh for the next frame under a fixed id
        /// instead of refreshing immediately.
        /// </summary>
        private void DirtySlideController() {
            // Force refresh next frame
            InputHandler.Instance.CallNextFrameId("PresTaskbar_RefreshSlideController", RefreshSlideController);
        }

        private void RefreshSlideController() {
            // Copy and delete need at least one slide; previous/next need at least two, and with
            // fewer they are hidden and their raycasting is switched off.
            var hasSlides = HasActivePresentation && _renderedPresentation.SlideCount > 0;
            var hasManySlides = HasActivePresentation && _renderedPresentation.SlideCount > 1;

            _slideControllers.RaycastSettings = hasManySlides
                ? FadeableElement.RaycastSetting.MatchVisibility
                : FadeableElement.RaycastSetting.AlwaysOff;
            _copySlideButton.interactable = hasSlides;
            _deleteSlideButton.interactable = hasSlides;
            _slideControllers.SetVisible(HasActivePresentation && hasManySlides);
            
            RefreshSlideCounter();
            RefreshSlidePreviews();
        }

        /// <summary>
        /// Hooks a newly created slide item to the manager's activate and duplicate actions and to
        /// the delete confirmation, then reapplies Idle state and edit rights to all items.
        /// </summary>
        private void SlideUiAdded(Slide slide, SlideUiPrefab ui) {
            ui.OnClicked += PresMan.ActivateSlide;
            ui.OnDuplicate += PresMan.DuplicateSlide;
            ui.OnDelete += DeleteSlide;
            SetSlidesState(SlideUiState.Idle);
            RefreshInteractivity();
        }

        private void SlideUiRemoved(Slide slide, SlideUiPrefab ui) {
            // Handlers are cleared by assignment so a removed item keeps no references to this
            // taskbar or the manager.
            ui.OnClicked = null;
            ui.OnDelete = null;
            ui.OnDuplicate = null;
        }

        private void DeleteSlide(Slide slide) {
            // The slide is deleted only after the user confirms the warning anchored on that
            // slide's item.
            WarningUi.SetWarning(targetElement: _slidesLayout.UiItems[slide].RectTr,
                confirmAction: () => PresMan.DeleteSlide(slide),
                confirmText: "Delete",
                cancelText: "Cancel");
        }

        private void OnActiveSlideChanged(Slide slide) {
            var hasSlide = slide != null;
            // Requires _renderedPresentation to be set whenever a slide is passed.
            _currentSlideIndex = hasSlide ? _renderedPresentation.SlideCollection.IndexOf(slide) : 0;
            RefreshSlideCounter();

            _slideNameLabel.text = hasSlide ? slide.Name : string.Empty;
            SlideUiPrefab slideUi = null;
            if (slide != null)
                _slidesLayout.UiItems.TryGetValue(slide, out slideUi);
            SlideUiPrefab.SetFocused(slideUi);

            // Thumbnails are refreshed here only when the previous/next controls are usable, that
            // is with two or more slides.
            if (!SlideControllersActive) return;
            RefreshSlidePreviews();
        }

        private void RefreshSlidePreviews() {
            if (!HasActivePresentation) return;
            if (_renderedPresentation.SlideCount == 0) return;
            // Neighbours wrap around: with 5 slides, index 0 gives previous 4 and next 1, and
            // index 4 gives previous 3 and next 0; with 1 slide both are 0.
            var isFirst = _currentSlideIndex == 0;
            var isLast = _currentSlideIndex == _renderedPresentation.SlideCount - 1;
            var previousSlideIndex = isFirst ? _renderedPresentation.SlideCount - 1 : _currentSlideIndex - 1;
            var nextSlideIndex = isLast ? 0 : _currentSlideIndex + 1;

            // An index outside the collection throws here; the error is logged and any sprite not
            // yet set keeps its old value.
            try {
                _previousSlideImage.sprite = _renderedPresentation.SlideCollection[previousSlideIndex].Thumbnail?.GetSprite();
                _nextSlideImage.sprite = _renderedPresentation.SlideCollection[nextSlideIndex].Thumbnail?.GetSprite();
            }
            catch (Exception e) {
                Debug.LogError(e);
            }
        }

        private void RefreshSlideCounter() {
            // The counter is hidden when there is no presentation, no slide or a negative index.
            var validNumber = _renderedPresentation != null && 
                              _renderedPresentation.SlideCount > 0 && 
                              _currentSlideIndex >= 0;
            _currentSlideCounter.gameObject.SetActive(validNumber);
            if (!validNumber) return;

            // The index is clamped to the slide range and shown one-based: index 7 with 5 slides
            // shows 5/5, and index 0 shows 1/5.
            var clampedIndex = Mathf.Clamp(_currentSlideIndex, 0, _renderedPresentation.SlideCount - 1) + 1;
            _currentSlideCounter.text = $"{clampedIndex}/{_renderedPresentation.SlideCount}";
            _slideCounter.text = $"{_renderedPresentation.SlideCount} slides";
        }

        private bool SlideControllersActive => HasActivePresentation && _renderedPresentation.SlideCount > 1;
        
        /// <summary>
        /// Entering edit selects the name field and ends edit on the next click outside it; leaving
        /// edit writes the field's text to the presentation.
        /// </summary>
        private void SetEditPresentationName(bool edit) {
            if (edit) {
                EventSystem.current.SetSelectedGameObject(_presentationNameInputField.gameObject);
                InputHandler.Instance.SetClickOutside(() => SetEditPresentationName(false), _presentationNameInputField.RectTr());
            }
            else {
                TrySetPresentationName(_presentationNameInputField.text);
            }
        }

        private void SyncPresentationInputName(string presName) {
            _presentationNameInputField.text = presName;
            // The field's parent is marked for rebuild so its layout is recalculated for the new
            // text.
            LayoutRebuilder.MarkLayoutForRebuild(_presentationNameInputField.transform.parent.RectTr());
        }

        private void TrySetPresentationName(string newName) {
            // Does nothing when no presentation is rendered.
            _renderedPresentation?.WatchableName.Set(newName);
        }
        
        private void SetSlidesState(SlideUiState state, bool allowToggle = true) {
            // Choosing Delete or Duplicate while it is already the current state toggles back to
            // Idle; Idle is always applied as given.
            if (allowToggle && _slidesEditState == state) {
                switch (state) {
                    case SlideUiState.Delete:
                    case SlideUiState.Duplicate: {
                        state = SlideUiState.Idle;
                        break;
                    }
                }
            }
            _slidesEditState = state;

            // Every slide item gets the new state, and each mode's indicator fades in or out over
            // 0.2 seconds.
            foreach (SlideUiPrefab slideUi in _slidesLayout.LayoutUiItems)
                slideUi.SetState(state);
            
            _copySlideActiveIndicator.DOFade(state == SlideUiState.Duplicate ? 1f : 0f, 0.2f);
            _deleteSlideActiveIndicator.DOFade(state == SlideUiState.Delete ? 1f : 0f, 0.2f);
            
            // A non-idle mode ends on the next click outside the taskbar.
            if (state != SlideUiState.Idle) {
                InputHandler.Instance.SetClickOutside(() => SetSlidesState(SlideUiState.Idle), RectTr);
            }
        }

        private void OnSetActive(bool active) {
            // Every activation change collapses without touching the height and leaves
            // presentation mode before edit rights are refreshed.
            SetExpanded(false, false);
            PresMan.PresentationModeActive.Value = false;
            RefreshInteractivity();
            if (active) {
                OnActivePresentationChanged(_renderedPresentation);
            }
        }

        private void SetExpanded(bool expanded, bool updateHeight = true) {
            IsExpanded = expanded;
            _expandArrow.rectTransform.RotateArrowIcon(expanded, closedAngle: 0f, openAngle: 180f);
            // The height changes only when asked and when the taskbar is active: collapsed 28,
            // expanded 139 if editable with presentation mode off, otherwise 115.
            if (updateHeight && IsActive)
                SetHeight(expanded ? (CanEdit && !PresMan.PresentationModeActive ? HeightMaximizedEditable : HeightMaximizedLocked) : TaskbarHeight);
        }

        private void PermissionsUpdated(IContentPermissions permissions) {
            RefreshInteractivity();
        }

        private void RefreshInteractivity() {
            // Editing needs write permission and presentation mode off; presentation mode alone is
            // what counts as locked mode.
            SetLockedInteractivity(CanEdit && !PresMan.PresentationModeActive, PresMan.PresentationModeActive);
        }
        
        private void SetLockedInteractivity(bool canEdit, bool lockedMode) {
            // Granting edit selects the name field; revoking it writes the current text to the
            // presentation.
            SetEditPresentationName(canEdit);
            _presentationNameInputField.interactable = canEdit;
            // In locked mode the right options group and the dummy new-slide button are hidden;
            // the bottom tools bar needs edit rights instead.
            _rightOptionsGroup.gameObject.SetActive(!lockedMode);
            _newSlideButtonDummy.gameObject.SetActive(!lockedMode);
            _extendedViewBottomBg.gameObject.SetActive(canEdit);
            foreach (SlideUiPrefab slideUi in _slidesLayout.LayoutUiItems) 
                slideUi.SetIsEditable(canEdit);
            // Reapplying the current expansion picks the editable or locked height for the new
            // rights.
            SetExpanded(IsExpanded);
            // Editable mode moves the scroll rect's top edge down by 30 units; locked mode resets
            // it to 0.
            _slidesScrollRect.RectTr().offsetMax = Vector2.down * (canEdit ? 30 : 0);
        }

        private void OnHeightChanged(float height) {
            // The extended part is shown for any height above the collapsed 28.
            _extendedContainer.gameObject.SetActive(height > TaskbarHeight);
            // The viewport mask is on only while the active height is more than 0.01 away from
            // TargetHeight, so it turns off once the height settles.
            _slideScrollViewportMask.enabled = Math.Abs(height - TargetHeight) > .01f;
        }
    }
}
