/*
 * Runs the collapsible side panel of the wellpath view, which holds a searchable wellbore list, a
 * filters section and a minimap. Init wires the collapse button and the two section toggles, and
 * fetches wellbore content from the app content manager. It then feeds that content to the filter
 * layout and the list, and initialises the minimap; SetTheme colours and lays out the same
 * children. SetVisibleVisuals records the wanted expanded state at once, tweens the button and its
 * icon, and sets IsExpanded only when the tween ends. Which sections appear is decided in
 * UpdateVisibleSections from that queued state plus the ShowFilters and ShowMinimap flags, which
 * it keeps matched to the toggles.
 */
using System;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets.Minimap;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.Filters;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView
{
    public class SidePanel : MonoBehaviour
    {
        [SerializeField]
        private Button _toggleVisibleButton;
        
        [SerializeField]
        private Image _toggleVisibleIcon;
        
        [SerializeField]
        private Toggle _showFiltersToggle, _showMinimapToggle;
        
        [SerializeField, Space]
        private Image _bg;

        [SerializeField] 
        private FadeableElement _fader;

        [SerializeField, Header("Inspector")]
        private RectTransform _inspectorContainer;
        
        [SerializeField]
        private MapObjectList _list;

        [SerializeField] 
        private TMP_InputField _listInputField;
        
        [SerializeField, Header("Filters")]
        private RectTransform _filtersContainer;
        
        [SerializeField]
        private Toggle _filtersActiveToggle;
        
        [SerializeField]
        private Button _resetFiltersButton;
        
        [SerializeField]
        private FilterCollectionController _filtersLayout;

        [SerializeField]
        private RectTransformDimensionChangeWatcher _filtersLayoutWatcher;
        
        [SerializeField]
        private ScrollRect _filtersScrollRect;
        
        [SerializeField, Header("Map")]
        private MinimapUi _minimapUi;
        public MinimapUi MinimapUi => _minimapUi;
        
        [SerializeField] 
        private Image _minimapBorder;

        private RectTransform _rectTr;
        /// <summary>
        /// Looked up once on first read and cached.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());


        private DataTypeContent _wellboreContent;

        
        /// <summary>
        /// The toggle button only raises this event; the panel changes its own visuals only through
        /// SetVisibleVisuals.
        /// </summary>
        public Action OnVisibleToggled;
        
        
        public readonly float OpenWidth = 160f;
        public bool ShowFilters { get; private set; } = true;
        public bool ShowMinimap { get; private set; } = true;
        
        /// <summary>
        /// Set only when the open or close tween completes, so it lags behind _queuedIsExpanded by
        /// the tween duration.
        /// </summary>
        public readonly BoolWatchable IsExpanded = new BoolWatchable();
        
        public Action<MapObject> OnClickedMapObject;

        
        /// <summary>
        /// dbg records the last step reached, so a failure log points to the call that threw.
        /// </summary>
        public void Init()
        {
            var dbg = "";
            try
            {
                dbg = "1";
                // Only this button's listeners are cleared first; the toggle, content and watcher
                // handlers below are added again on every call.
                _toggleVisibleButton.onClick.RemoveAllListeners();
                dbg = "2";

                _toggleVisibleButton.onClick.AddListener(() => { OnVisibleToggled?.Invoke(); });
                dbg = "3";


                // Each toggle passes its new value together with the other section's current flag,
                // so switching one section keeps the other as it was.
                _showFiltersToggle.onValueChanged.AddListener((isOn) => UpdateVisibleSections(isOn, ShowMinimap));
                dbg = "4";
                _showMinimapToggle.onValueChanged.AddListener((isOn) => UpdateVisibleSections(ShowFilters, isOn));
                dbg = "5";

                // The filters and the list below both read from this wellbore content.
                _wellboreContent = AppManagers.Singleton<AppManagers.ContentManager>.Instance.EnsureDataType(DataType.Wellbore);

                dbg = "6";
                _filtersLayout.Init(_wellboreContent.Filters, resetButton: _resetFiltersButton);

                dbg = "7";

                // A watcher is taken from the filters layout only when none is assigned in the
                // inspector.
                _filtersLayoutWatcher ??= _filtersLayout.EnsureComponent<RectTransformDimensionChangeWatcher>();
                _filtersLayoutWatcher.OnDimensionsChanged += FitSections;
                
                dbg = "8";
                UpdateWellboreList();
                dbg = "9";

                _wellboreContent.OnMapObjectCollectionChanged += UpdateWellboreList;

                dbg = "10";
                // The predicate limits the list to wellbores active under the filters set up
                // above.
                _list.Init(_wellboreContent.GetWatchableList(), MapObjectList.Settings.Simple, w => w.Reference.IsActiveByFilters, _listInputField);

                dbg = "11";

                _minimapUi.Init();
            }
            catch (Exception e)
            {
                // Logs the failed step id, then rethrows with the original stack trace.
                Debug.LogError($"SidePanel.Init failed at id: {dbg}\n{e}");
                throw;
            }
        }

        public void SetTheme(IUiStyle style)
        {
            _bg.color = style.UiDark;
            
            // The button background uses the mid tone, setting it apart from the dark panel
            // background.
            _toggleVisibleButton.GetComponent<Image>().color = style.UiMedium;
            _toggleVisibleButton.SetSelectableColors(SelectableStyle.Icon);
            _toggleVisibleIcon.color = style.IconColor;

            _showFiltersToggle.SetSelectableColors(SelectableStyle.Standard);
            _showMinimapToggle.SetSelectableColors(SelectableStyle.Standard);
            
            
            _listInputField.StyleInputField(style, false);
            _list.SetTheme(style);
            _filtersLayout.SetTheme(style);
            _filtersScrollRect.StyleScrollRect(style, false);

            _filtersLayout.RectTr.ResetOffset();

            // The first child of the filters container is pinned to the top with sizeDelta (0,
            // 25), giving it a fixed height of 25.
            var contentGroupTr = _filtersContainer.GetChild(0).RectTr();
            contentGroupTr.SetAnchorAlignment(Alignment.Top, true, true);
            contentGroupTr.sizeDelta = Vector2.up * 25;

            _minimapUi.SetTheme(style);
            _minimapBorder.color = style.UiDark;
        }

        private void UpdateWellboreList()
        {
            var wellbores = _wellboreContent.GetWatchableList();
        }

        public void SetVisibleVisuals(bool visible, bool tween = true)
        {
            // Stored before any tween so UpdateVisibleSections below already hides or shows
            // sections for the new state.
            _queuedIsExpanded = visible;
            _fader.SetVisible(visible);

            // With tween false the duration is 0, so the change applies at once.
            var dur = tween ? .2f : 0;
            
            var toggleRectTr = _toggleVisibleButton.RectTr();
            // Tweens the button's right offset to 0 when opening or 20 when closing, then
            // publishes the new expanded state.
            DOTween.To(() => toggleRectTr.offsetMax.x, (x) => toggleRectTr.offsetMax = Vector2.right * x, visible ? 0 : 20, dur)
                .OnComplete(() => IsExpanded.Value = visible);

            // The icon turns to -90 degrees when open and +90 when closed, so it points opposite
            // ways in the two states.
            _toggleVisibleIcon.rectTransform.DOLocalRotate(Vector3.forward * (visible ? -90 : 90), dur);

            _showFiltersToggle.gameObject.SetActive(visible);
            _showMinimapToggle.gameObject.SetActive(visible);
            
            UpdateVisibleSections();
        }

        private bool _queuedIsExpanded;

        public void UpdateVisibleSections() => UpdateVisibleSections(ShowFilters, ShowMinimap);

        public void UpdateVisibleSections(bool showFilters, bool showMinimap)
        {
            ShowFilters = showFilters;
            ShowMinimap = showMinimap;
            
            // Setting isOn raises onValueChanged, which calls back into this method; the check
            // skips assignment when the toggle already matches.
            if(_showFiltersToggle.isOn != showFilters) _showFiltersToggle.isOn = showFilters;
            if(_showMinimapToggle.isOn != showMinimap) _showMinimapToggle.isOn = showMinimap;

            // A section shows only when the panel is expanded and its flag is on; while collapsed
            // both are hidden whatever the flags say.
            _filtersContainer.gameObject.SetActive(_queuedIsExpanded && showFilters);
            // The minimap's parent object is switched, not the minimap itself.
            _minimapUi.transform.parent.gameObject.SetActive(_queuedIsExpanded && showMinimap);
            
            // Queues a layout rebuild of the filters layout's parent so its sizes follow the
            // changed sections.
            LayoutRebuilder.MarkLayoutForRebuild(_filtersLayout.RectTr.parent.RectTr());
        }

        private void FitSections()
        {
        }
    }
}
