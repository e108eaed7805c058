/*
 * Draws one row of the portfolio hierarchy table and keeps it in step with the row's data through
 * event subscriptions. The row can stand for an asset, a profile set or a profile. InitBase wires
 * the widgets once per instance and SetTheme styles them. Init runs on each reuse: it detaches
 * listeners from the previous HierarchyItem and its content, resets each type-specific part by
 * passing null, then subscribes to the new data and fills only the part that matches the content's
 * type. The loading, data and error flags feed one interactability check that drives the toggle,
 * expand button, options button and indicators. Hover, input selection and the profile's risking
 * value decide whether the risking field and the prospect Pg button are shown, and OnPooled clears
 * the state and the popup triggers.
 */
using System;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.ProductionProfiles;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.ProductionProfiles;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Startup;
using Math = System.Math;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy
{
    public class HierarchyItemUi :
        Components.TableViewRow<HierarchyItem>,
        IPointerEnterHandler,
        IPointerExitHandler
    {
        //  PRIVATE DATA MEMBERS

        private RectTransform _rectTr;
        
        // Inspector refs
        [SerializeField] private UIManagerProgressBarLoop _loadingBar;
        [SerializeField] private RectTransform _content;
        [SerializeField] private Button _expandButton;
        [SerializeField] private RectTransform _expandArrow;
        [SerializeField] private Toggle _activeToggle; 
        [SerializeField] private Image _dataErrorIndicator;
        [SerializeField] private Image _noDataIndicator;
        [SerializeField] private FadeableElement _fader;

        [Space] 
        [SerializeField] private RectTransform _graphicsContent;
        [SerializeField] private MapObjectIconUi _mapObjectIcon;
        [SerializeField] private Image _sourceIcon;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private Button _optionsButton;
        [SerializeField] private EventTrigger _optionsTrigger;

        [Header("Risking")]
        [SerializeField] private Button _applyProspectPgButton;
        [SerializeField] private TMP_Text _prospectPgButtonText;
        [SerializeField] private FadeableElement _riskingFader;
        [SerializeField] private TMP_InputField _riskingInput;
        [SerializeField] private SelectableWatcher _inputSelectableWatcher;
        [SerializeField] private TMP_Text _riskingPercentageLabel;

        [Header("Data columns")]
        [SerializeField] private TMP_Text _rcLabel;

        [Header("Icons")]
        [SerializeField] private Sprite _jallatorIcon;

        [Header("Stylables")]
        [SerializeField] private Image[] _bg;
        [SerializeField] private Image[] _ctrlIndicators;

        /// <summary>
        /// Row height in pixels, also used as the prospect Pg button's height when it is resized in
        /// SetPgButtonExpanded.
        /// </summary>
        public const float ItemHeight = 16;
        /// <summary>
        /// Left offset per indentation level: an item with Indentation 3 has its content shifted 3
        /// * 12 = 36 pixels right in Init.
        /// </summary>
        public const float IndentationWidth = 12;

        private Color _highlightedTextColor;
        /// <summary>
        /// Static, so every row shares one lazily resolved popups container from the main canvas.
        /// </summary>
        private static PopupsContainer _popups;

        /// <summary>
        /// Makes InitBase idempotent, so listeners on widgets and static signals are attached only
        /// once per instance.
        /// </summary>
        private bool _baseInited;
        /// <summary>
        /// These references record whose events this row currently listens to, so a later Init can
        /// detach them before the row shows different data.
        /// </summary>
        private HierarchyItem _subscribedHierarchyItem;
        private AssetData _subscribedAssetData;
        private ProfileSetState _subscribedProfileSet;
        private ProfileState _subscribedProfile;
        /// <summary>
        /// Unhighlighted name and RC text, kept so search highlighting always starts from plain
        /// text and never stacks rich-text markup.
        /// </summary>
        private string _nameTextRaw;
        private string _rcTextRaw;
        private bool _isLoading;
        private bool _hasData;
        private bool _hasError;
        private bool _hideToggle;
        private bool _isHovered;
        
        //  PUBLIC DATA MEMBERS

        public HierarchyItem Item { get; private set; }
        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();

        // #main-canvas
        private static PopupsContainer Popups => _popups ??= AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer;
        private OwnershipPopup OwnershipPopup => Popups.GetPopup<OwnershipPopup>();
        private InfoPopup InfoPopup => Popups.GetPopup<InfoPopup>();
        
        //  PUBLIC METHODS

        public override void InitBase()
        {
            // The remaining steps subscribe to widget and static input events, and repeating them
            // would fire every handler twice.
            if (_baseInited) return;
            _baseInited = true;
            
            foreach (var indicator in _ctrlIndicators)
                indicator.SetAlpha(0);
            // This is a static signal, so the subscription outlives any single data item and is
            // not undone by Init or OnPooled.
            InputHandler.CtrlIsPressed.OnChanged += SetCtrlHotkeyIndicatorsVisible;
            _activeToggle.onValueChanged.AddListener(SetIsActive);

            // Faded rows stay at half opacity instead of disappearing, and the raycast setting is
            // fixed so hover and clicks still reach a faded row.
            _fader.HiddenAlpha = 0.5f;
            _fader.RaycastSettings = FadeableElement.RaycastSetting.AlwaysOn;
            
            _noDataIndicator.rectTransform.SetTooltip(TooltipState.PointToRectTransform("No data available", _noDataIndicator.rectTransform, Alignment.Top));
            _dataErrorIndicator.rectTransform.SetTooltip(
                TooltipState.PointToRectTransform("Failed loading data. \nPlease contact support", _dataErrorIndicator.rectTransform, Alignment.Top));
            
            _expandButton.onClick.AddListener(ToggleIsExpanded);

            // Starts with the loading bar hidden and the indicators computed from the default
            // false flags.
            SetIsLoading(false);
            
            
            //Risking:
            
            _riskingInput.text = "100";
            // Every keystroke is written straight into the profile's RiskingPercentage, and ending
            // the edit re-syncs the field to the stored value.
            _riskingInput.onValueChanged.AddListener(ApplyRiskPercentageInput);
            _riskingInput.onEndEdit.AddListener(_ => SyncRiskPercentageToInput());
            // Hidden without a tween so a fresh row does not animate the field out.
            SetRiskingInputVisible(false, false);
            // When the field loses selection it is re-synced and its visibility rechecked, because
            // while selected SyncRiskPercentageToInput skips updating it and the field is kept
            // visible.
            _inputSelectableWatcher.IsSelected.OnFalse += SyncRiskPercentageToInput;
            _inputSelectableWatcher.IsSelected.OnValueChanged += RefreshRiskingInputVisibility;

            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public override void SetTheme(IUiStyle style)
        {
            _loadingBar.StyleProgressBarSubtile(style);
            _mapObjectIcon.SetTheme(style);
            _label.StyleText(TextType.Regular);
            _optionsButton.StyleButton(style, SelectableStyle.Icon);
            _activeToggle.GetComponent<ToggleButtonSpriteSwap>().SetTheme(style);
            _noDataIndicator.StyleIcon(style);
            _dataErrorIndicator.StyleIcon(style);
            _expandButton.StyleButton(style, SelectableStyle.Icon);
            _applyProspectPgButton.StyleButton(style, SelectableStyle.Dark);
            _riskingInput.StyleInputField(style);
            _riskingPercentageLabel.StyleText(TextType.Regular); _riskingPercentageLabel.SetAlpha(0.8f);
            _rcLabel.StyleText(TextType.Regular);
            
            foreach (var bg in _bg)
                bg.color = style.UiMedium;
            
            // Start with transparent yet visible elements
            foreach (var indicator in _ctrlIndicators)
                indicator.color = style.IconColor.Alpha(0);

            // Colour used by TryHighlightSearchText for matched words, updated whenever the theme
            // changes.
            _highlightedTextColor = style.UiYellow;
        }
        
        public override void Init(HierarchyItem data)
        {
            // Clean from previous data
            if (_subscribedHierarchyItem != null)
            {
                // Detaching first stops a reused row from reacting to changes on the item it
                // showed before.
                _subscribedHierarchyItem.IsActive.OnValueChanged -= DirtyIsActiveIndicator;
                _subscribedHierarchyItem.IsActiveInHierarchy.OnValueChanged -= RefreshIsActiveInHierarchyIndication;
                _subscribedHierarchyItem.HasActiveProfiles.OnValueChanged -= RefreshIsActiveInHierarchyIndication;
            }

            // Apply data indicators and subscribe
            if (data != null)
            {
                // Data and hierarchy state signals
                data.IsActive.OnValueChanged += DirtyIsActiveIndicator; 
                data.IsActiveInHierarchy.OnValueChanged += RefreshIsActiveInHierarchyIndication;
                data.HasActiveProfiles.OnValueChanged += RefreshIsActiveInHierarchyIndication;
                // Read once here, and RefreshIndicators uses it to hide the toggle graphic for
                // items that must not be switched by the user.
                _hideToggle = data.HideActiveToggle;

                SetIsActiveIndicator(data.IsActive);
                // No tween, so a recycled row shows the correct arrow rotation immediately instead
                // of animating from the previous item's state.
                SetIsExpandedIndication(data.IsExpanded, false);
                SetHasData(data.HasData);
                RefreshIndicators();
                _content.SetOffsetMinX(data.Indentation * IndentationWidth);
            }

            // Stored after the subscription block but before the resets below, because
            // RefreshIndicators and SetIsActive read it.
            _subscribedHierarchyItem = data;
            _nameTextRaw = string.Empty;
            _rcTextRaw = string.Empty;
            
            // Passing null detaches asset and profile listeners and clears the label, so the
            // type-specific init that follows starts from a blank row.
            InitMapObject(null);
            InitProfileSet(null);
            InitProfile(null);
            SetIsLoading(false);
            SetRiskingInputVisible(false, false);
            _applyProspectPgButton.gameObject.SetActive(false);
            // Removes the previous asset's AssignPgToProfiles listener so a reused button does not
            // trigger it for the new item.
            _applyProspectPgButton.onClick.RemoveAllListeners();

            if (data == null)
                return;
            
            // The expand button appears only when the item has children to show.
            _expandButton.gameObject.SetActive(data.Children.HasContent());

            bool isAssetNode = data.Content is AssetData;
            bool isProfileSetNode = data.Content is ProfileSetState;
            bool isProfileNode = data.Content is ProfileState;

            // Fixed to true, so profile rows always reserve the extra RC column width.
            bool addRcColWidthIfProfileNode = true;
            
            // Graphics size change
            _graphicsContent.SetOffsetMaxX(-26 - (isProfileNode && addRcColWidthIfProfileNode ? 18 : 0));

            // Graphics/icons visibility
            _mapObjectIcon.gameObject.SetActive(isAssetNode);
            // The RC column exists only for profile rows, and InitProfile fills its text.
            _rcLabel.gameObject.SetActive(isProfileNode);
            
            // Check how to init based on item type
            if (isAssetNode)
                InitMapObject((AssetData)data.Content);
            else if (isProfileSetNode)
                InitProfileSet((ProfileSetState)data.Content);
            else if (isProfileNode)
                InitProfile((ProfileState)data.Content);
            
            // Must run after the type-specific init above, because it reads the label text those
            // methods have just set.
            Sprite sourceIcon = TryGetSourceIcon(_label.text);

            // Asset rows already show the map object icon, so they get the left margin but never
            // the extra source icon.
            bool addIconMargin = isAssetNode || sourceIcon != null;
            _sourceIcon.sprite = sourceIcon;
            _sourceIcon.gameObject.SetActive(!isAssetNode && sourceIcon != null);
            // Label starts 34 pixels from the left when an icon precedes it, otherwise 18.
            _label.rectTransform.SetOffsetMinX(addIconMargin ? 34 : 18);

            // Called again because the type-specific init may have changed the loading and error
            // flags.
            RefreshIndicators();
            RefreshRiskingInputVisibility();
        }

        public void InitMapObject(AssetData assetData)
        {
            // Remove listening from previous item
            if (_subscribedAssetData != null)
            {
                // Loading and error events now go to this row only for the asset it currently
                // shows.
                _subscribedAssetData.IsLoading.OnChanged -= SetIsLoading;
                _subscribedAssetData.HasError.OnChanged -= SetHasError;
            }

            if (assetData != null)
            {
                assetData.IsLoading.OnChanged += SetIsLoading;
                assetData.HasError.OnChanged += SetHasError;
                _mapObjectIcon.InitMapObject(assetData.Asset);
                // Pushes the current values at once, since the subscriptions only report later
                // changes.
                SetIsLoading(assetData.IsLoading);
                SetHasError(assetData.HasError);

                // The Pg button exists only for assets that carry a prospect Pg percentage, and
                // clicking it calls AssignPgToProfiles on that asset.
                _applyProspectPgButton.gameObject.SetActive(assetData.ProspectPgPercentage != null);
                if (assetData.ProspectPgPercentage != null)
                {
                    _prospectPgButtonText.text = $"Pg: {assetData.ProspectPgPercentage} %";
                    _applyProspectPgButton.onClick.AddListener(assetData.AssignPgToProfiles);
                }

                // The popup callback reads _subscribedAssetData when the popup opens, not at this
                // point.
                OwnershipPopup.AddTrigger(_optionsTrigger, InitMapObjectInfoPopup);
            }

            _subscribedAssetData = assetData;
            // With null the name falls back to an empty string, and the GameObject is renamed to
            // match the label.
            _nameTextRaw = assetData?.Asset.Name ?? string.Empty;
            _label.text = _nameTextRaw;
            this.name = _label.text;
        }

        private void InitProfileSet(ProfileSetState profileSet)
        {
            // Profile sets only add a popup trigger and set the name; they have no event
            // subscriptions to detach.
            if (profileSet is not null)
                InfoPopup.AddTrigger(_optionsTrigger, InitProfileSetInfoPopup);
            _subscribedProfileSet = profileSet;
            _nameTextRaw = profileSet?.Set.Name ?? string.Empty;
            _label.text = _nameTextRaw;
            this.name = _label.text;
        }

        private void InitProfile(ProfileState profile)
        {
            // Only profiles subscribe to the risking signal, so only profile rows are re-synced
            // when the percentage changes elsewhere.
            if (_subscribedProfile != null)
                _subscribedProfile.RiskingPercentage.OnValueChanged -= SyncRiskPercentageToInput;

            if (profile != null)
            {
                profile.RiskingPercentage.OnValueChanged += SyncRiskPercentageToInput;
                // An RC with no description becomes an empty string, which also turns off RC
                // highlighting in TryHighlightSearchText.
                _rcTextRaw = profile.Profile.ResourceClass.GetDescription() ?? "";
                _rcLabel.text = _rcTextRaw;
                // A profile that is not valid for plotting is flagged as an error, which shows the
                // error indicator and blocks interaction through CanInteract.
                SetHasError(!profile.IsValidForPlotting);
                InfoPopup.AddTrigger(_optionsTrigger, InitProfileInfoPopup);
            }

            _subscribedProfile = profile;
            _nameTextRaw = profile?.Profile.Name ?? string.Empty;
            _label.text = _nameTextRaw;
            this.name = _label.text;
            // Copies the profile's current risking value into the field; with a null profile the
            // method returns early and the field keeps its text.
            SyncRiskPercentageToInput();
        }

        private void SetIsActive(bool isActive)
        {
            // Guards against toggle events that arrive while the row holds no item or the item
            // hides its toggle.
            if (_subscribedHierarchyItem == null)
                return;

            if (_subscribedHierarchyItem.HideActiveToggle)
                return;

            // Ctrl+click forces the whole subtree to the new state, while a plain click changes
            // only this item's IsActive.
            if (InputHandler.CtrlIsPressed)
            {
                _subscribedHierarchyItem.ForceSetActiveInHierarchy(isActive);
            }
            else
            {
                _subscribedHierarchyItem.IsActive.Value = isActive;
            }
        }

        private void ToggleIsExpanded()
        {
            if (_subscribedHierarchyItem == null)
                return;

            // Ctrl+click expands or collapses all children together, and a plain click flips only
            // this item.
            if (InputHandler.CtrlIsPressed)
            {
                // Combine children expanded states to one, then toggle
                _subscribedHierarchyItem.SetAllChildrenExpanded(!_subscribedHierarchyItem.IsExpanded.Value);
            }
            else
            {
                _subscribedHierarchyItem.IsExpanded.Toggle();
            }
        }

        private void SyncRiskPercentageToInput()
        {
            if (_subscribedProfile is null)
                return;

            // Skipped while the field is selected so the user's typing is not overwritten, and the
            // sync runs again when selection ends.
            if (_inputSelectableWatcher.IsSelected)
                return;

            // Writing without notify keeps this update from calling ApplyRiskPercentageInput and
            // writing the same value back into the profile.
            _riskingInput.SetTextWithoutNotify($"{_subscribedProfile?.RiskingPercentage}");
            _riskingInput.ResetHorizontalScroll();
            RefreshRiskingInputVisibility();
        }

        private void ApplyRiskPercentageInput(string input)
        {
            // Empty input counts as 100, unparsable text such as "abc" gives 0, and "75" gives 75;
            // float.TryParse uses the current culture's number format.
            float GetPercentage()
            {
                if (input.IsNullOrEmpty())
                    return 100;
                
                if (float.TryParse(input, out float percentage))
                    return percentage;
                return 0;
            }

            if (_subscribedProfile is not null)
                _subscribedProfile.RiskingPercentage.Value = GetPercentage();
        }

        /// <summary>
        /// Interaction needs a bound item that has finished loading, has data and has no error; any
        /// one failing disables the row's controls.
        /// </summary>
        private bool CanInteract => _subscribedHierarchyItem != null && !_isLoading && _hasData && !_hasError;

        private void SetIsLoading(bool isLoading)
        {
            _isLoading = isLoading;
            _loadingBar.gameObject.SetActive(isLoading);
            RefreshIndicators();
        }

        private void SetHasData(bool hasData)
        {
            _hasData = hasData;
            RefreshIndicators();
        }
        
        private void SetHasError(bool hasError)
        {
            _hasError = hasError;
            RefreshIndicators();
        }
        
        private void RefreshIndicators()
        {
            bool canInteract = CanInteract;
            RefreshIsActiveInHierarchyIndication();

            // Hides only the toggle's first child graphic; the toggle object itself stays active.
            _activeToggle.transform.GetChild(0).gameObject.SetActive(!_hideToggle && canInteract);
            _expandButton.interactable = canInteract;

            _optionsButton.gameObject.SetActive(canInteract);
            // While loading, both the error and no-data indicators stay hidden, and no-data only
            // shows when there is no error.
            _dataErrorIndicator.gameObject.SetActive(!_isLoading && _hasError);
            _noDataIndicator.gameObject.SetActive(!_isLoading && !_hasData && !_hasError);
        }

        private void DirtyIsActiveIndicator()
        {
            // While a scenario is loading, IsActive changes do not schedule an indicator refresh.
            if (PortfolioViewModal.ScenarioIsLoading)
                return;

            // Also ensures that the signal for "active in hierarchy" is set before the indicator is updated
            InputHandler.Instance.CallNextFrameId($"{gameObject.GetInstanceID()}_SetIsActiveIndicator", RefreshIsActiveIndicator);
        }

        private void RefreshIsActiveIndicator()
        {
            // Reads the value when the call runs rather than when it was scheduled, and shows off
            // if the row has been cleared meanwhile.
            SetIsActiveIndicator(_subscribedHierarchyItem?.IsActive.Value ?? false);
        }

        private void SetIsActiveIndicator(bool isActive)
        {
            // Setting without notify keeps SetIsActive from firing and writing the displayed value
            // back into the model.
            _activeToggle.SetIsOnWithoutNotify(isActive);
            _activeToggle.GetComponent<ToggleButtonSpriteSwap>().RefreshSprites();

            // Refresh the toggle widget
            _activeToggle.enabled = false;
            _activeToggle.enabled = true;
        }
        
        private void RefreshIsActiveInHierarchyIndication()
        {
            // CanInteract is checked first, so the item is only read when it is non-null; the row
            // is fully visible only when it is interactive, active in the hierarchy and has active
            // profiles.
            _fader.SetVisible(CanInteract && _subscribedHierarchyItem.IsActiveInHierarchy && _subscribedHierarchyItem.HasActiveProfiles);
        }

        private void SetIsExpandedIndication(bool isExpanded)
        {
            SetIsExpandedIndication(isExpanded, true);
        }
        private void SetIsExpandedIndication(bool isExpanded, bool tween)
        {
            // The arrow is rotated by 90 between the collapsed and expanded states, tweened unless
            // tween is false.
            _expandArrow.RotateArrowIcon(isExpanded, 90, tween: tween);
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            _isHovered = true;
            // Hovering expands the prospect Pg button and reveals the risking field, so both are
            // recomputed on every enter and exit.
            RefreshRiskingInputVisibility();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isHovered = false;
            RefreshRiskingInputVisibility();
        }

        private void RefreshRiskingInputVisibility()
        {
            bool riskingInputVisible;
            // Local functions below read the row's current state; pgButtonExpanded is computed
            // first because GetLabelMarginRight uses it.
            bool pgButtonExpanded = GetPgButtonExpanded();

            // Get whether the prospect pg apply button should be expanded (show the Pg value)
            bool GetPgButtonExpanded()
            {
                if (_subscribedAssetData == null)
                    return false;

                if (_subscribedAssetData.ProspectPgPercentage == null)
                    return false;

                return _isHovered;
            }
            
            // Get weather the user risking input should be visible
            bool GetProfileInputVisible()
            {
                if (_subscribedProfile == null)
                    return false;

                // Keep the input visible as long as it is selected
                if (_inputSelectableWatcher.IsSelected)
                    return true;

                // Keep the input visible if the value is anything other than 100
                if (Math.Abs(_subscribedProfile.RiskingPercentage.Value - 100) > 0.001f)
                    return true;

                return _isHovered;
            }
            
            // Get label text field right margin
            float GetLabelMarginRight()
            {
                // Checked in order of width: an expanded Pg button needs 60 pixels, the risking
                // field 36, a collapsed Pg button 20, otherwise none.
                if (pgButtonExpanded)
                    return 60;
                
                if(riskingInputVisible)
                    return 36;

                if (_applyProspectPgButton.gameObject.activeSelf)
                    return 20;
                
                return 0;
            }

            // Assigned before GetLabelMarginRight runs, because that function reads this variable.
            riskingInputVisible = GetProfileInputVisible();
            
            // Apply to UI
            SetPgButtonExpanded(pgButtonExpanded);
            SetRiskingInputVisible(riskingInputVisible);

            // The right margin keeps the label text from running under the Pg button or the
            // risking field that overlay the row's right edge.
            _label.margin = new Vector4(0, 2, GetLabelMarginRight(), 2);
        }

        private void SetPgButtonExpanded(bool wide, bool tween = true)
        {
            // A zero duration makes the DOTween size change take effect without a visible
            // animation.
            float duration = tween ? 0.2f : 0;
            _applyProspectPgButton.RectTr().DOSizeDelta(new Vector2(wide ? 55 : 20, ItemHeight), duration);
            // The asset is read only when wide is true, and RefreshRiskingInputVisibility passes
            // true only when the asset and its Pg value are present.
            _prospectPgButtonText.text = wide ? $"Pg: {_subscribedAssetData.ProspectPgPercentage} %" : "Pg";
        }

        private void SetRiskingInputVisible(bool visible, bool tween = true)
        {
            // With a tween the fader animates; without one the field is shown or hidden
            // immediately.
            if (tween)
            {
                _riskingFader.SetVisible(visible);
            }
            else
            {
                _riskingFader.SetActiveImmediate(visible);
            }
        }

        private Sprite TryGetSourceIcon(string dataName)
        {
            // The match is a case-insensitive substring, so any name containing "jallator" in any
            // casing gets the icon.
            if (dataName.ToLower().Contains("jallator"))
                return _jallatorIcon;
            return null;
        }

        private void SetCtrlHotkeyIndicatorsVisible(bool visible)
        {
            foreach (var icon in _ctrlIndicators)
                icon.gameObject.SetActive(false);
        }

        // Info popup initialization
        private void InitMapObjectInfoPopup()
        {
            var popup = OwnershipPopup;

            // The popup can open after the row has been cleared, so it hides itself instead of
            // showing stale data.
            if (_subscribedAssetData == null)
            {
                popup.Hide();
                return;
            }

            // The header lines are followed by the asset's shares and ownership set dependency,
            // which the popup renders.
            popup.InitOwnership(new ILabelPair[]
            {
                new IconLabelPair($"{_subscribedAssetData.Asset.Name}"),
                new IconLabelPair("Ownership data:"),
                Separator.Line
            },
                _subscribedAssetData.Shares,
                _subscribedAssetData.OwnershipSetsDependency);
        }
        
        // Info popup initialization
        private void InitProfileSetInfoPopup()
        {
            var popup = InfoPopup;

            if (_subscribedProfileSet == null)
            {
                popup.Hide();
                return;
            }

            var set = _subscribedProfileSet.Set;
            var content = new ILabelPair[]
            {
                new IconLabelPair(set.Name),
                Separator.Line,
                new IconLabelPair(set.Description),
            }
                .Where(r => r.Type == LabelPairType.Separator || !r.IsEmpty())
                .ToArray();
            popup.InitInfo(content: content, auditInfo: set.AuditInfo);
        }

        private void InitProfileInfoPopup()
        {
            var popup = InfoPopup;

            if (_subscribedProfile == null)
            {
                popup.Hide();
                return;
            }

            var profile = _subscribedProfile.Profile;
            var content = new ILabelPair[]
                {
                    new IconLabelPair(profile.Name),
                    Separator.Line,
                    new LabelContentPair("RC", profile.ResourceClass.GetDescription()),
                    new LabelContentPair("Sheet number", profile.SheetNumber > 0 ? profile.SheetNumber.ToString() : string.Empty),
                    new LabelContentPair("Original file name", profile.OriginalFileName),
                    new LabelContentPair("Source", profile.Source),
                }
                .Where(r => r.Type == LabelPairType.Separator || !r.IsEmpty())
                .ToArray();
            popup.InitInfo(content: content, auditInfo: profile.AuditInfo);
        }

        public void TryHighlightSearchText(string searchText)
        {
            // An empty search restores the plain text saved during init.
            if (searchText.IsNullOrEmpty())
            {
                _label.text = _nameTextRaw;
                _rcLabel.text = _rcTextRaw;
                return;
            }

            // Splits on single spaces, so each word is highlighted on its own and "gas oil" marks
            // both words wherever they occur.
            var searchWords = searchText.Split(' ');
            
            // Rows with no name or RC text keep their current label text.
            if (!_nameTextRaw.IsNullOrEmpty())
            {
                var highlightedName = _nameTextRaw.GetHighlightedRichText(searchWords, _highlightedTextColor);
                _label.text = highlightedName;
            }

            if (!_rcTextRaw.IsNullOrEmpty())
            {
                var highlightedRc = _rcTextRaw.GetHighlightedRichText(searchWords, _highlightedTextColor);
                _rcLabel.text = highlightedRc;
            }
        }

        public override void OnPooled()
        {
            // Flags are cleared before Init(null) so its RefreshIndicators treats the pooled row
            // as not interactive.
            _hasData = false;
            _hasError = false;
            Init(null);

            // Popup triggers are removed only here; Init adds them for each new item without
            // removing old ones.
            OwnershipPopup.RemoveTrigger(_optionsTrigger);
            InfoPopup.RemoveTrigger(_optionsTrigger);
        }
    }
}
