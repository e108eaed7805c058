/*
 * Builds the wellpath view's entry screen. It has a searchable multi-selection list of wellbores,
 * a summary of the current selection, and pooled preview cards for the well-view builds found in
 * presentation slides. InitBase must run once before Init or Clear, because it wires the buttons,
 * creates the three nested pools and sizes the screen. Init can then be called again to rebuild
 * the cards from the presets. Selection changes are not handled at once: they schedule a
 * next-frame refresh of the summary text and buttons. Entering a view hands either a preset or the
 * selected wellbores to the wellpath camera.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Entry;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models;
using Dorvorio.Shared.Models.Internal.DataManagement;
using JetBrains.Annotations;
using Sentry;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = System.Object;



namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView
{
    public class EntryScreen : MonoBehaviour {
        private RectTransform _rectTr;
        [SerializeField] private Image _bg;
        [Header("Add from list")]
        [SerializeField] private GameObject _borderContainer;
        [SerializeField] private TMP_Text _selectedCounterText;
        [SerializeField] private TMP_Text _selectedWellsText;
        [SerializeField] private Button _clearSelectedWells;
        [SerializeField] private Button _enterViewButton;
        [SerializeField] private TMP_InputField _searchField;
        [SerializeField] private Button _clearSearchFieldButton;
        [SerializeField] private MapObjectList _mapObjectList;

        [Header("Previous views")]
        [SerializeField] private RectTransform _previousViewsLayout;

        [Header("Saved views")]
        [SerializeField] private RectTransform _savedViewsLayout;

        [Header("Prefabs")]
        [SerializeField] private BuildPreviewUi _buildPreviewPrefab;
        [SerializeField] private WellPreviewUi _wellPreviewPrefab;
        [SerializeField] private PlotTypeIcon _plotTypeIconPrefab;

        [Header("Stylables")]
        [SerializeField] private TMP_Text[] _headers;
        [SerializeField] private TMP_Text[] _text;
        [SerializeField] private Image[] _borders;
        [SerializeField] private ScrollRect[] _scrollRects;

        [Space]
        [SerializeField] private RectTransform _poolContainer;

        private Pool<BuildPreviewUi> _buildPool;
        private Pool<WellPreviewUi> _wellPreviewPool;
        private Pool<PlotTypeIcon> _iconsPool;

        private readonly List<BuildPreviewUi> _activeBuildUi = new List<BuildPreviewUi>();

        private WellpathViewHandler _viewHandler;
        private DataTypeContent _wellsContent;

        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        /// <summary>
        /// Lazily yields the well-view build of each slide flagged as one, across every
        /// presentation, passing the presentation's name to the slide. Because this is an iterator,
        /// PresentationManager is only queried when enumeration starts.
        /// </summary>
        private static IEnumerable<WellViewBuildModel> Presets() {
            // PRESENTATIONS
            var presentations = PresentationManager.Instance.GetAll();
            foreach (var presentation in presentations)
            {
                foreach (var slide in presentation.Slides)
                {
                    if (!slide.IsWellViewBuild) continue;
                    var wellViewBuild = slide.GetWellViewBuild(presentation.Name);
                    yield return wellViewBuild;
                }
            }
        }

        public void InitBase(WellpathViewHandler viewHandler) {
            _viewHandler = viewHandler;

            _clearSearchFieldButton.onClick.AddListener(() => _searchField.text = string.Empty);
            _clearSelectedWells.onClick.AddListener(ClearWellboreSelection);
            _enterViewButton.onClick.AddListener(EnterViewWithSelectedWells);

            // The list is fed with the wellbore data type, which is why the selection can later be
            // cast to Wellbore.
            _wellsContent = Singleton<ContentManager>.Instance.EnsureDataType(DataType.Wellbore);
            var wellListSettings = new MapObjectList.Settings(MapObjectList.Type.MultiSelection);

            _mapObjectList.Init(
                _wellsContent.GetWatchableList(),
                wellListSettings,
                searchField: _searchField
            );

            _mapObjectList.OnSelectionChanged += DirtySelectedWells;

            // Pooled icons and previews are instantiated under this container, so deactivating it
            // keeps spare instances hidden.
            _poolContainer.gameObject.SetActive(false);

            // The pools nest: icons feed well previews, and well previews feed build cards. Each
            // release callback first empties its children back into the inner pool and then hides
            // the object, so releasing a card also releases its previews and their icons.
            _iconsPool = new Pool<PlotTypeIcon>(
                () => Instantiate(_plotTypeIconPrefab, _poolContainer),
                _ => { },
                i => i.gameObject.SetActive(false)
            );
            _wellPreviewPool = new Pool<WellPreviewUi>(
                () => Instantiate(_wellPreviewPrefab, _poolContainer).BaseInit(_iconsPool),
                _ => { },
                i => {
                    i.ClearIcons();
                    i.gameObject.SetActive(false);
                }
            );
            // Build cards are instantiated directly under the saved-views layout, not the pool
            // container, so released cards stay in that layout and are only hidden.
            _buildPool = new Pool<BuildPreviewUi>(
                () => Instantiate(_buildPreviewPrefab, _savedViewsLayout).BaseInit(_wellPreviewPool),
                _ => { },
                i => {
                    i.ClearWellPreviews();
                    i.gameObject.SetActive(false);
                }
            );

            // Only the active children of the first child are counted, and each gets 200 units of
            // width. For example, three active panels give a 600 by 400 screen, laid out
            // horizontally.
            var activeChildren = RectTr.GetChild(0)
                .Children()
                .Where(c => c.gameObject.activeSelf)
                .Cast<RectTransform>()
                .ToArray();
            RectTr.sizeDelta = new Vector2(200 * activeChildren.Length, 400);
            UiSetupProvider.SetSimpleHorizontalLayout(8, activeChildren);
        }

        public void Init() {
            // Clearing first resets the selection and returns the cards from any previous call to
            // the pool before the presets are read again.
            Clear();

            var wellContent = _wellsContent.GetWatchableList();

            foreach (var wellView in Presets()) {
                // Presets whose build has no wellbore identifiers get no card.
                if (!wellView.WellBuild.WellboreIdentifiers.HasContent()) continue;
                var next = _buildPool.Get();
                _activeBuildUi.Add(next);
                next.SetPreview(wellView);
                // The delegate captures this iteration's wellView, so each card sets the camera to
                // its own preset.
                next.OnBuild = delegate { CameraManager.Instance.WellpathCamera.SetWellView(wellView); };
                // Pooled cards can come back at any sibling position, so moving each one last
                // keeps the cards in preset order.
                next.RectTr.SetAsLastSibling();
                next.gameObject.SetActive(true);
            }
            // Forces the layout to recalculate now, so the new cards have correct sizes in this
            // frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_savedViewsLayout);
        }

        public void SetTheme(IUiStyle style) {
            _bg.color = style.UiDark;

            ComponentStyling.StyleInputField(_searchField, style, hasPlaceHolder: false);

            ComponentStyling.StyleButton(_enterViewButton, style, SelectableStyle.Standard, hasIcon: true);
            ComponentStyling.StyleButton(_clearSelectedWells, style, SelectableStyle.Medium, hasIcon: true);
            _mapObjectList.SetTheme(style);

            ComponentStyling.StyleText(_headers, TextType.Regular);
            ComponentStyling.StyleText(_text, TextType.Regular);
            ComponentStyling.StyleBorders(_borders, style);

            foreach (var scrollRect in _scrollRects) {
                ComponentStyling.StyleScrollRect(scrollRect, style, hasStandardScrollbar: false);
            }
        }

        private void ClearWellboreSelection() {
            _mapObjectList.ClearSelection();
            // The selection summary is refreshed after clearing, through the same next-frame path
            // used for list selection changes.
            DirtySelectedWells();
        }

        private void DirtySelectedWells()
        {
            // The refresh runs next frame under a fixed id instead of running immediately.
            InputHandler.Instance.CallNextFrameId("well-view_entry-screen_selection", RefreshSelectedWells);
        }

        private void RefreshSelectedWells()
        {
            // With nothing selected, the counter, the names, the border, and the clear and enter
            // buttons are all hidden.
            var hasSelected = _mapObjectList.HasSelectedMapObjects;

            _selectedCounterText.gameObject.SetActive(hasSelected);
            _selectedWellsText.gameObject.SetActive(hasSelected);
            _borderContainer.SetActive(hasSelected);
            if (hasSelected)
            {
                // Takes a single snapshot so the count and the names come from the same set. For
                // example, two selected wells show "2 wells" and their NameRef values joined with
                // ", ".
                var selected = _mapObjectList.SelectedMapObjects.ToArray();
                _selectedCounterText.text = $"{selected.Length} wells";
                _selectedWellsText.text = string.Join(", ", selected.Select(w => w.NameRef));
            }

            _clearSelectedWells.gameObject.SetActive(hasSelected);
            _enterViewButton.gameObject.SetActive(hasSelected);
        }

        private void EnterViewWithSelectedWells()
        {
            // The first argument is passed as null. Cast<Wellbore> throws if a selected object is
            // not a Wellbore.
            CameraManager.Instance.WellpathCamera.SetWellbores(null,
                _mapObjectList.SelectedMapObjects.Cast<Wellbore>().ToArray());
        }

        public void SetVisible(bool visible) => gameObject.SetActive(visible);

        public void Clear() {
            ClearWellboreSelection();

            // Hands the active cards to the build pool through ReturnToPoolAndClear. The pool's
            // release callback empties each card's well previews first.
            _activeBuildUi.ReturnToPoolAndClear(_buildPool);
        }
    }
}
