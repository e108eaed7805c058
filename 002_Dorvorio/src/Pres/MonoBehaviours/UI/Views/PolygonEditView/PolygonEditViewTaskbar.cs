/*
 * Runs the taskbar shown while a polygon map object is being edited: name field, camera focus
 * button, coordinate drawer with format dropdown, options popup and exit. SetEditMode is the entry
 * point. It runs the one-time setup in InitBase, moves the event subscriptions from any previous
 * polygon to the new one, focuses the camera and snapshots the point positions. Events from the
 * polygon then keep the name, the coordinate count and height, and the delete button state in
 * sync. On exit, the snapshot is compared with the current points to decide whether a save prompt
 * is shown before ToolsManager ends the edit.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Mapbox.Unity.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.PolygonEditView
{
    public class PolygonEditViewTaskbar : MonoBehaviour
    {
        [Header("Name")]
        [SerializeField]
        private TMP_InputField _nameInputField;
        [SerializeField]
        private EventTrigger _nameTrigger;
        [SerializeField]
        private Image _editNameIcon;
        [SerializeField]
        private FadeableElement _editNameIconFader;
        [SerializeField]
        private Button _focusButton;
        [Header("Coordinates drawer")]
        [SerializeField]
        private DrawerRect _coordinatesDrawer;
        [SerializeField]
        private GeoPointsLayout _coordinatesLayout;
        [SerializeField]
        private TMP_Dropdown _coordinateFormatDropdown;
        /// <summary>
        /// Static, so the chosen format is shared by all instances and persists between edit
        /// sessions. It is cast to and from the dropdown index, so the enum order must match the
        /// "DD", "DDM", "DMS" option order.
        /// </summary>
        public static CoordinateFormatting CurrentCoordinateFormat;
        [Header("Exit")]
        [SerializeField]
        private Button _optionsButton;
        [SerializeField]
        private Button _exitButton;
        [Header("Stylables")]
        [SerializeField]
        private Image _bg;
        [SerializeField]
        private Image _DrawerContentBg;
        [SerializeField]
        private TMP_Text[] _latLongHeaders;
        [SerializeField]
        private Image[] _borders;
        /// <summary>
        /// Polygon currently being edited; null when none is set.
        /// </summary>
        private PolygonToolObject _polygon;
        private OptionsPopup _optionsPopup;
        /// <summary>
        /// Guards InitBase so that the button, hover and popup listeners are added only once,
        /// however often SetEditMode runs.
        /// </summary>
        private bool _baseInited;

        private void InitBase()
        {
            if (_baseInited)
                return;
            _baseInited = true;
            // Hovering the name area fades the edit icon in and out; it starts hidden.
            _nameTrigger.SetHoverEvents(_editNameIconFader.SetVisible);
            _editNameIconFader.HideImmediate();
            _focusButton.onClick.AddListener(FocusPolygon);
            _exitButton.onClick.AddListener(ExitView);
            _optionsPopup =
                UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<OptionsPopup>();
            // EnsureComponent adds an EventTrigger to the options button if it lacks one; the
            // shared popup is filled by SetOptionsPopup when triggered.
            _optionsPopup.AddTrigger(_optionsButton.EnsureComponent<EventTrigger>(), SetOptionsPopup);
            InitCoordinateDropdown();
        }

        public void SetTheme(IUiStyle style)
        {
            _bg.color = style.UiActivePrimary;
            _nameInputField.StyleInputField(style);
            _editNameIcon.color = style.IconColor;
            _focusButton.StyleSelectable(style, DropdownStyle.Regular);
            _coordinatesDrawer.SetTheme(style);
            _DrawerContentBg.color = style.UiMedium;
            _coordinatesLayout.SetTheme(style);
            _optionsButton.SetSelectableColors(SelectableStyle.Icon);
            _exitButton.SetSelectableColors(SelectableStyle.Icon);
            _latLongHeaders.StyleText(TextType.Regular);
            _coordinateFormatDropdown.StyleDropdown(style, DropdownStyle.Regular);
            foreach (var border in _borders)
            {
                border.color = style.IconColor.Alpha(0.5f);
            }
        }

        private void InitCoordinateDropdown()
        {
            if (_coordinateFormatDropdown == null)
            {
                return;
            }
            _coordinateFormatDropdown.ClearOptions();
            _coordinateFormatDropdown.AddOptions(new List<string> { "DD", "DDM", "DMS" });
            // The value is set before the listener is attached, so this initial selection does not
            // run OnCoordinatesDropdownChanged.
            _coordinateFormatDropdown.value = (int)CurrentCoordinateFormat;
            // The handler is removed before it is added so that it is never registered twice.
            _coordinateFormatDropdown.onValueChanged.RemoveListener(OnCoordinatesDropdownChanged);
            _coordinateFormatDropdown.onValueChanged.AddListener(OnCoordinatesDropdownChanged);
        }

        private void OnCoordinatesDropdownChanged(int index)
        {
            CurrentCoordinateFormat = (CoordinateFormatting)index;
            if (_polygon != null)
            {
                // Re-inits the layout with the same polygon so its rows are rebuilt after the
                // format changes.
                _coordinatesLayout.Init(_polygon);
            }
        }

        /// <summary>
        /// Point positions captured by StoreInitialState when editing starts; HasPolygonChanged
        /// compares against them.
        /// </summary>
        private List<Mapbox.Utils.Vector2d> _initialPoints;

        private void StoreInitialState()
        {
            if (_polygon == null)
                return;
            // The GeoPosition values are copied into a new list, so later moves of the points do
            // not alter the snapshot.
            _initialPoints = _polygon.Points.Select(point => point.GeoPosition).ToList();
        }

        private bool HasPolygonChanged()
        {
            if (_polygon == null)
                return false;

            List<Mapbox.Utils.Vector2d> currentPoints = _polygon.Points.Select(point => point.GeoPosition).ToList();

            // A different point count means the polygon changed. For example, 4 points in the
            // snapshot and 5 now returns true without comparing positions.
            if (_initialPoints != null && currentPoints.Count != _initialPoints.Count)
                return true;

            for (int i = 0; i < currentPoints.Count; i++)
            {
                // Points are compared pairwise by index. A shift of 0.0000005 in GeoPosition units
                // counts as unchanged, while 0.00001 counts as changed.
                double tolerance = 0.000001;
                if (Mapbox.Utils.Vector2d.Distance(currentPoints[i], _initialPoints[i]) > tolerance)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Passing null detaches from the previous polygon, empties the coordinate layout and skips
        /// the camera focus.
        /// </summary>
        public void SetEditMode(PolygonToolObject polygon)
        {
            InitBase();
            SubscribePolygon(polygon);
            if (polygon != null)
            {
                FocusPolygon();
            }
            // Runs after subscribing, so the snapshot reflects the polygon as editing begins; with
            // null it leaves the previous snapshot in place.
            StoreInitialState();
        }

        private void SubscribePolygon(PolygonToolObject polygon)
        {
            // Detaches from the previous polygon first, so its events no longer drive this
            // taskbar.
            UnsubscribePolygon();
            _polygon = polygon;
            if (polygon != null)
            {
                polygon.Name.OnChanged += SyncName;
                polygon.OnPointsCollectionChanged += SyncCoordinates;
                polygon.OnAnyPointChange += OnAnyGeometryChange;
                // If the map object is removed during editing, the view exits.
                polygon.PolygonMapObject.IsRemoved.OnTrue += ExitView;
                // Initial sync, since the subscribed events only report later changes.
                SyncName(polygon.Name);
                SyncCoordinates();
                // All listeners are removed first, so only the current polygon receives
                // keystrokes; each edit is written straight into polygon.Name.
                _nameInputField.onValueChanged.RemoveAllListeners();
                _nameInputField.onValueChanged.AddListener(polygon.Name.Set);
                _nameInputField.onEndEdit.RemoveAllListeners();
                _nameInputField.onEndEdit.AddListener(_ => SetEditName(false));
                // The handler is removed and re-added so the drawer holds exactly one handler
                // across repeated polygons.
                _coordinatesDrawer.OnOpenedManually -= CheckGeomtryChange;
                _coordinatesDrawer.OnOpenedManually += CheckGeomtryChange;
            }
            _coordinatesLayout.Init(polygon);
        }

        private void CheckGeomtryChange()
        {
            // Defers the delete-button check to the next frame through InputHandler.
            InputHandler.Instance.CallNextFrame(() => OnAnyGeometryChange());
        }

        private void ExitView()
        {
            // Subscriptions are dropped before the change check and the modal, so this taskbar
            // stops reacting to the polygon once exit begins.
            UnsubscribePolygon();
            if (HasPolygonChanged())
            {
                // The modal is themed before it is shown. Its first callback ends the edit with
                // true and its second with false; an unchanged polygon goes straight to false.
                UiManager.Instance.Modals.GetModal<WarningModal>()
                    .SetTheme(ApplicationSettings.Theme.UiStyle);
                UiManager.Instance.Modals.GetModal<WarningModal>().SetWarning(
                    "The polygon has been modified. Do you want to save the changes?",
                    () => ToolsManager.Instance.ExitMapObjectEdit(true),
                    () => ToolsManager.Instance.ExitMapObjectEdit(false));
            }
            else
            {
                ToolsManager.Instance.ExitMapObjectEdit(false);
            }
        }

        private void TrySaveChanges()
        {
            _polygon.SaveGeometryToMapObject();
        }

        /// <summary>
        /// With true, the field is selected and a click outside it ends editing. With false, the
        /// field text is written to the polygon name and the edit icon is hidden.
        /// </summary>
        private void SetEditName(bool edit)
        {
            if (edit)
            {
                EventSystem.current.SetSelectedGameObject(_nameInputField.gameObject);
                InputHandler.Instance.SetClickOutside(() => SetEditName(false), _nameInputField.RectTr());
            }
            else
            {
                _polygon?.Name.Set(_nameInputField.text);
                _editNameIconFader.SetVisible(false);
            }
        }

        private void SyncName(string newName)
        {
            _nameInputField.text = newName;
            // Marks the parent layout for rebuild so the container resizes to fit the new name
            // length.
            LayoutRebuilder.MarkLayoutForRebuild(_nameInputField.transform.parent.RectTr());
        }

        private void FocusPolygon()
        {
            var vectorPoints = _polygon.GetDrawingData(System.Guid.NewGuid());
            BoundingBox bBox = new(vectorPoints);
            var rect = bBox.BoundsWorld;
            // The camera target is the rectangle spanning the points' world positions projected
            // onto the XZ plane.
            var geoRect = RectExtensions.CreateFrom(_polygon.Points.Select(p => p.WorldPosition.ToVector2xz()));
            CameraManager.Instance.MoveToRect(geoRect);
        }

        private void OnAnyGeometryChange()
        {
            // With no polygon the count is 0. The delete button is enabled only above 3 points: 4
            // points enables it, 3 disables it.
            var count = _polygon?.Points.Count() ?? 0;
            _coordinatesLayout.SetDeleteButtonState(count > 3);
        }


        private void SyncCoordinates()
        {
            var count = _polygon?.Points.Count() ?? 0;
            var haspoints = count > 0;

            // The header shows "Coordinates" and appends the count only when there are points,
            // e.g. "Coordinates (5)".
            _coordinatesDrawer.Header.Label.text = "Coordinates";
            if (haspoints)
                _coordinatesDrawer.Header.Label.text += $" ({count})";
            float rowHeight = 25;
            float headerHeight = 25;
            // The height is a 25 header plus 25 per row, capped at 360. For example, 5 points give
            // 150, while 20 points give 525, which is capped to 360.
            float height = Mathf.Min(360, headerHeight + rowHeight * count);
            // Vector2.up * height sets only the y size; the x sizeDelta becomes 0.
            _coordinatesLayout.RectTr.sizeDelta = Vector2.up * height;

            bool show = _polygon != null;
            // The coordinate layout is hidden while no polygon is being edited.
            _coordinatesLayout.gameObject.SetActive(show);

            OnAnyGeometryChange();
        }

        private void SetOptionsPopup()
        {
            // Takes the map object's options and drops any whose label contains "Edit"; options
            // with null or empty labels are kept.
            var options = _polygon.PolygonMapObject.GetOptions(false, _optionsPopup.RectTr)
                .Where(o => o.Label.IsNullOrEmpty() || !o.Label.Contains("Edit"));
            _optionsPopup.Init(options, Alignment.Left, 130);
        }

        private void UnsubscribePolygon()
        {
            // Null check so that exiting or switching with no current polygon does nothing.
            if (_polygon != null)
            {
                _polygon.Name.OnChanged -= SyncName;
                _polygon.OnPointsCollectionChanged -= SyncCoordinates;
                _polygon.OnAnyPointChange -= OnAnyGeometryChange;
                _polygon.PolygonMapObject.IsRemoved.OnTrue -= ExitView;
            }
        }
    }
}
