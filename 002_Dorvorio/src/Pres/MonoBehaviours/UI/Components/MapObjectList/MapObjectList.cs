/*
 * Shows a list of map objects in a Unity table view, with optional search and an optional
 * attributes view of per-data-type columns. Row building and selection are handed to a
 * ListController. Init must run before the list is used: it finds or creates the TableView, builds
 * a GridModel from the Settings, forwards the controller's selection and refresh events, and hooks
 * TryRefresh to changes in the object list, the active object count and the search text. When the
 * attributes view is used, a draggable divider sets the left pane width each frame while held, and
 * columns outside the visible horizontal span are marked not visible.
 */
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Tacticsoft;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Object = UnityEngine.Object;
using RectTransform = UnityEngine.RectTransform;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList
{
    public class MapObjectList : MonoBehaviour
    {
        // const
        public static readonly int Spacing = 0;
        /// <summary>
        /// Used both as the smallest left pane width and as the space kept free on the right when
        /// the divider is dragged in Update.
        /// </summary>
        public static readonly float LeftContainerMinSize = 120;
        /// <summary>
        /// The attributes view counts as active only while the list is at least this wide, as
        /// checked in OnRectTransformDimensionsChange.
        /// </summary>
        public static readonly float AttributesViewVisibleMinSize = 280;

        // local references
        [SerializeField] private TableView _tableView;
        [SerializeField] private RectTransform _stickyHeaderParent;
        [SerializeField] private RectTransform _rowsContainer;

        [Header("Attributes-view elements")]
        [SerializeField] private RectTransform _attributesSizeController;
        [SerializeField] private RectTransform _horizontalActionIndicator;

        public GameObject DataTable;

        // internal
        private ListController _controller;
        private WatchableList<IMapObjectIdentifier> _allMapObjects;
        private RectTransform _rectTr;
        private bool _isInspector;
        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

        private Settings _settings;
        private GridModel _gridModel;

        private TMP_InputField _searchField;
        private Button _clearSearchButton;

        public int ListItemCount => _controller.ListItemCount;
        public int FullListItemCount => _controller.FullListItemCount;
        /// <summary>
        /// Assumes 20 units per item, so 15 items give 300.
        /// </summary>
        public float MaxHeight => FullListItemCount * 20;

        /// <summary>
        /// A new RectOffset on each read, with 4 units of bottom padding. Init copies it onto the
        /// content's VerticalLayoutGroup.
        /// </summary>
        public static RectOffset Padding => new RectOffset(0, 0, 0, 4);
        public System.Action OnSelectionChanged;
        public System.Action OnRefreshed;

        public bool HasSelectedMapObjects => _controller.SelectedMapObjects.HasContent();
        public IEnumerable<IMapObjectIdentifier> SelectedMapObjects => _controller.SelectedMapObjects;

        public MapObjectList Init(WatchableList<IMapObjectIdentifier> allMapObjects, Settings settings, Func<IMapObjectIdentifier, bool> filter = null, TMP_InputField searchField = null, Button clearSearchButton = null)
        {
            // This is a reference comparison, so the list counts as the inspector list only when
            // it is the same instance the ContentManager holds.
            _isInspector = allMapObjects == AppManagers.ContentManager.Instance.AllLoadedMapObjects;

            _settings = settings;
            _gridModel = new GridModel(settings.UseAttributesView, settings.Type, _isInspector);
            _searchField = searchField;
            _clearSearchButton = clearSearchButton;

            // A missing clear button only logs. Search still works without it.
            if (_searchField != null && _clearSearchButton == null) {
                Debug.Log("MapObjectList is initialized with a search field, but no button for clearing search. " +
                    "This is required for maintaining proper UX");
            }

            // With no serialized TableView, the prefab is created under this object and stretched,
            // and the TableView is taken from its first child.
            if (!_tableView)
            {
                var newTableView = Instantiate(AppManagers.UiManager.Instance.UiContainer.TableViewPrefab, transform);
                newTableView.Stretch();
                _tableView = newTableView.transform.GetChild(0).GetComponent<TableView>();
            }

            var vlg = _tableView.GetComponent<ScrollRect>().content.GetComponent<VerticalLayoutGroup>();
            vlg.padding = Padding;
            vlg.spacing = Spacing;
            // Applies the width check once now, since Unity calls this only on later size changes.
            OnRectTransformDimensionsChange();

            _controller = new ListController(allMapObjects, this, _tableView, filter, searchField, clearSearchButton, _gridModel, settings, _stickyHeaderParent);
            _controller.OnSelectionChanged += () => OnSelectionChanged?.Invoke();

            // Subscribing before the direct call keeps the divider's visibility in step with later
            // width changes as well.
            _gridModel.AttributesViewActive.OnChanged += UpdateAttributesVisible;
            UpdateAttributesVisible(_gridModel.AttributesViewActive);

            if (_settings.UseAttributesView)
            {
                // The drop indicator stays hidden until the controller reports a column drag with
                // a non-negative index.
                _horizontalActionIndicator.gameObject.SetActive(false);
                _attributesSizeController.anchoredPosition = Vector2.right * _gridModel.LeftViewSize;
                var eventTrigger = _attributesSizeController.EnsureComponent<EventTrigger>();
                eventTrigger.SetHoverEvents(() => InputHandler.SetCursor(InputHandler.MouseSprite.ScaleHorizontal), () => InputHandler.SetCursor(InputHandler.MouseSprite.Idle));
                eventTrigger.SetDragEvents(GrabResize, DropResize);
                _controller.OnColumnDragged += SetColumnDraggedIndicator;
            }

            // These subscriptions are removed again in OnDestroy.
            _allMapObjects = allMapObjects;
            allMapObjects.OnValueChanged += TryRefresh;

            searchField?.onValueChanged.AddListener(_ => TryRefresh());
            clearSearchButton?.onClick.AddListener(ClearSearch);

            AppManagers.ContentManager.Instance.ActiveMapObjectCount.OnValueChanged += TryRefresh;

            SceneInitBase.CallOnInitialized(TryRefresh);
            _controller.OnRefreshed += () => OnRefreshed?.Invoke();

            // Runs after the controller exists, so the final _controller?.SetTheme call reaches
            // it.
            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        /// <summary>
        /// Restyles the scroll rect, the table background, and the divider and indicator when the
        /// attributes view is on. It then styles the search controls and passes the style on to the
        /// controller.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            var scrollRect = _tableView.GetComponent<ScrollRect>();
            scrollRect.StyleScrollRect(style, false);
            scrollRect.horizontalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            _tableView.transform.parent.EnsureComponent<Image>().color = style.UiLight;

            if (_settings.UseAttributesView)
            {
                _horizontalActionIndicator.GetComponent<Image>().color = style.IconColor.Alpha(0.5f);
                _attributesSizeController.GetComponent<Image>().color = style.UiMedium;
                _attributesSizeController.GetChild(0).GetComponent<Image>().color = style.UiLight;
            }

            if (_searchField) _searchField.StyleInputField(style, false);
            if (_clearSearchButton) _clearSearchButton.SetSelectableColors(SelectableStyle.Icon);
            _controller?.SetTheme(style);
        }

        public void ClearSearch()
        {
            _searchField.text = string.Empty;
            TryRefresh();
        }

        public void TryRefresh()
        {
            // An inactive list skips the refresh; OnEnable catches up when it is shown again.
            if (!isActiveAndEnabled) { return; }

            // With no search field, the text lookup yields null, !null stays null, and ?? false
            // hides the button. With text "ab" the button is shown.
            _clearSearchButton?.gameObject.SetActive(!_searchField?.text.IsNullOrEmpty() ?? false);
            // Data type settings are refreshed first so the rebuild uses them.
            _controller?.RefreshDataTypeSettings();
            _controller?.Refresh();
            _tableView.RequestVisibleRowRefresh();
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            _controller?.RefreshDataTypeSettings();
            _controller?.Refresh();

            // These direct calls bypass the isActiveAndEnabled check in TryRefresh, and a full
            // TryRefresh is also queued through CallNextFrame.
            InputHandler.Instance.CallNextFrame(() => TryRefresh(), 1);
        }

        private bool _resizeIsGrabbed;
        private float _leftTableBounds;

        private void GrabResize()
        {
            _resizeIsGrabbed = true;
            // The table's left edge is stored as the origin for the mouse x used in Update.
            _leftTableBounds = _tableView.RectTr().GetRectBounds().Left;
        }

        private void DropResize()
        {
            _resizeIsGrabbed = false;
        }

        [UsedImplicitly]
        private void LateUpdate()
        {
            _controller?.LateUpdate();
        }

        [UsedImplicitly]
        private void Update()
        {
            if (_resizeIsGrabbed)
            {
                // Example: left edge at 100, list width 600, mouse x at 500 gives 400, inside the
                // range 120 to 480. A mouse x of 650 gives 550, which is clamped to 480.
                var leftWidth = Mathf.Clamp(UnityEngine.Input.mousePosition.x - _leftTableBounds, LeftContainerMinSize, RectTr.rect.width - LeftContainerMinSize);
                _attributesSizeController.anchoredPosition = Vector2.right * leftWidth;
                // The width goes into the GridModel watchable, and visibility is then recomputed
                // for the new width.
                _gridModel.LeftViewSize.Value = leftWidth;

                CheckVisibleColumns();
            }
        }

        /// <summary>
        /// Called from the controller's OnColumnDragged. A negative colIndex hides the indicator.
        /// </summary>
        private void SetColumnDraggedIndicator(DataType dataType, int colIndex)
        {
            var enabled = colIndex >= 0;
            _horizontalActionIndicator.gameObject.SetActive(enabled);
            if (!enabled) return;

            // Adds up the sizes of non-hidden columns ordered before colIndex. For sizes 50, 80
            // (hidden) and 60 with colIndex 2, xPos is 50, and the indicator sits at 50 plus the
            // left view size.
            var xPos = 0f;
            foreach (var column in _gridModel.DataTypeSettings[dataType].ColumnsSorted)
            {
                if (column.OrderIndex >= colIndex) break; //  we can just break because ordered

                if (!column.IsHidden) xPos += column.Size;
            }
            _horizontalActionIndicator.anchoredPosition = Vector2.right * (xPos + _gridModel.LeftViewSize);
        }

        [UsedImplicitly]
        private void OnRectTransformDimensionsChange()
        {
            // Before Init, _settings is the default struct, so UseAttributesView is false and
            // nothing happens.
            if (_settings.UseAttributesView)
            {
                var width = RectTr.rect.width;
                _gridModel.AttributesViewActive.Value = width >= AttributesViewVisibleMinSize;

                if (_gridModel.AttributesViewActive)
                {
                    CheckVisibleColumns();
                }
            }
        }

        /// <summary>
        /// For each data type group, the visible window starts at the negated horizontal scroll of
        /// that section's header. A non-hidden column is visible when its span overlaps the window.
        /// Hidden columns are skipped without moving x. Example: scroll -100 and width 300 give a
        /// window from 100 to 400. With three columns of 80, the spans are 0–80 (not visible),
        /// 80–160 and 160–240 (visible).
        /// </summary>
        private void CheckVisibleColumns()
        {
            foreach (var group in _gridModel.DataTypeSettings.Values)
            {
                var leftSide  = -_controller.SectionHeaders[group.DataType].Ui.AttributesViewScrollX;
                var rightSide = leftSide + RectTr.rect.width;
                var columns = group.ColumnsSorted;

                var lastXPos = 0f;
                var xPos = 0f;
                foreach (var column in columns)
                {
                    if (column.IsHidden) continue;

                    xPos += column.Size;
                    column.IsVisible.Value = xPos > leftSide && lastXPos < rightSide;
                    lastXPos = xPos;
                }
            }
        }

        private void UpdateAttributesVisible(bool active)
        {
            // The change is applied one frame later, and only if the divider object still exists.
            InputHandler.Instance.CallNextFrame(() => { if (_attributesSizeController) _attributesSizeController.gameObject.SetActive(active); }, 1);
        }

        /// <summary>
        /// This is a case-insensitive substring test on NameRef, and null or empty text matches
        /// every object.
        /// </summary>
        public static bool MatchesText(IMapObjectIdentifier mapObject, string text)
            => string.IsNullOrEmpty(text) || mapObject.NameRef.ToLower().Contains(text.ToLower());

        public void SelectAll()
        {
            _controller?.SelectAll();
        }

        public void SetSelection(IEnumerable<IMapObjectIdentifier> mapObjects)
        {
            _controller?.SetSelection(mapObjects);
        }

        public void ClearSelection()
        {
            _controller?.ClearSelection(null);
        }

        public void ClearAllSelection()
        {
            _controller?.ClearAllSelection();
        }

        /// <summary>
        /// Only direct children of _rowsContainer are checked, and children without a ListRow are
        /// skipped.
        /// </summary>
        IEnumerable<ListRow> GetActiveListRows()
        {
            foreach (RectTransform child in _rowsContainer)
            {
                var listRow = child.gameObject.GetComponent<ListRow>();
                if (listRow) yield return listRow;
            }
        }

        /// <summary>
        ///  A non-exhaustive and expensive way to check if there are open option menus
        /// </summary>
        public bool HasOptionsOpen()
        {
            // An unassigned container logs an error and reports no open menus.
            if (!_rowsContainer)
            {
                Debug.LogError("HasOptionsOpen _rowsContainer is not assigned");
                return false;
            }

            foreach (var listRow in GetActiveListRows())
            {
                if (listRow.IsUsingOptionsPopup)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Hides the OptionsPopup from the main canvas at most once, as soon as any row reports
        /// that it is using it.
        /// </summary>
        public void TryCloseOpenMenus()
        {
            foreach (var listRow in GetActiveListRows())
            {
                if (listRow.IsUsingOptionsPopup)
                {
                    AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<OptionsPopup>().Hide();
                    return;
                }
            }
        }

        [UsedImplicitly]
        private void OnDestroy()
        {
            // _allMapObjects is set only in Init, so this skips removing the handlers when Init
            // never ran.
            if (_allMapObjects != null)
            {
                _allMapObjects.OnValueChanged -= TryRefresh;
                AppManagers.ContentManager.Instance.ActiveMapObjectCount.OnValueChanged -= TryRefresh;
            }
            _controller?.Dispose();
        }

        public struct Settings
        {
            /// <summary>
            /// Same values as the single-argument constructor with Type.Standard.
            /// </summary>
            public static readonly Settings Simple = new Settings(Type.Standard, true, false, true);

            public Type Type;
            public bool HideEmptyDataTypes;
            public bool UseAttributesView;
            public bool StartDrawersOpen;
            public bool HideDrawerHeaders;
            public bool SortAlphabetically;

            /// <summary>
            /// The list type with the Simple options: empty data types hidden, no attributes view,
            /// drawers open.
            /// </summary>
            public Settings(Type type) : this(type, true, false, true)
            {
            }

            public Settings(Type type, bool hideEmptyDataTypes, bool useAttributesView, bool startDrawersOpen, bool hideDrawerHeaders = false)
            {
                Type = type;
                HideEmptyDataTypes = hideEmptyDataTypes;
                UseAttributesView = useAttributesView;
                StartDrawersOpen = startDrawersOpen;
                HideDrawerHeaders = hideDrawerHeaders;
                // Sorting is derived rather than passed in: it is on exactly when drawer headers
                // are shown.
                SortAlphabetically = !hideDrawerHeaders;
            }
        }

        public enum Type
        {
            Standard,
            SingleSelection,
            MultiSelection
        }
    }
}
