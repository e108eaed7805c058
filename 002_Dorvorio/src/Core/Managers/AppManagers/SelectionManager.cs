/*
 * Manages which map objects are selected, whether by a single click, a drawn box, a lasso or a
 * radius ruler, and which objects are shown or hidden based on that selection. StartSelection
 * begins an interactive selection, Update feeds it mouse positions each frame, and a left-button
 * release ends it through EndSelection, which also schedules a coroutine to clear the drawing.
 * Every path that changes the selection goes through the watchable list `_selectedMapObjects`,
 * whose callbacks keep each object's IsSelected flag, AnySelected and OnSelectionChanged in step.
 * The collection paths share the `_mapObjects` scratch list, and the data-type filter applies only
 * to tool selections. SetSelectionVisibility copies the selection into a private tag and switches
 * all loaded objects between showing only the selection, hiding it, or resetting.
 */
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Input.Selection;
using Dorvorio.Pres.Input.Tools;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.ViewModes;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Mapbox.Map;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using PrimitiveUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Graphic = UnityEngine.UI.Graphic;

namespace Dorvorio.Core.Managers.AppManagers
{
  public class SelectionManager : AbstractManager
  {
    /// <summary>
    /// Box and Lasso are drawn by a SelectionShape on the primitive canvas, while Radius is driven
    /// by the `_radiusMeasureShape` ruler object.
    /// </summary>
    private enum SelectionType
    {
      Box,
      Lasso,
      Radius
    }

    /// <summary>
    /// The Radius entry maps to null, so `_activeSelectionShape` is only used in the Box and Lasso
    /// branches.
    /// </summary>
    private Dictionary<SelectionType, SelectionShape> _selectionShapes;
    private SelectionShape _activeSelectionShape;
    private PrimitiveCanvas _selectionDrawingCanvas;
    private static MeshCollider _selectionCollider;

    private Transform _selectionObjectsParent;
    private RadiusRulerToolObject _radiusMeasureShape;

    public Collider SelectionCollider => _selectionCollider;

    /// <summary>
    /// True from StartSelection until EndSelection or CancelSelection; EndSelection returns early
    /// while it is false, so a selection is only completed once.
    /// </summary>
    public bool SelectionActive { get; private set; }
    private SelectionType _activeSelectionType;
    public Action OnSelectionChanged;

    public bool TableViewActive;

    /// <summary>
    /// The add and remove callbacks set and clear `Reference.IsSelected`, so an object's flag
    /// matches its membership as long as changes go through this list.
    /// </summary>
    private WatchableList<IMapObjectIdentifier> _selectedMapObjects;
    public IEnumerable<IMapObjectIdentifier> SelectedMapObjects => _selectedMapObjects;
    public int SelectionCount => _selectedMapObjects.Count;

    public Action OnSelectionEnded;

    private bool _dataTypeToolFilterOn;
    private DataType[] _dataTypeToolFilter;

    /// <summary>
    /// Scratch buffer shared by BoxSelection, SelectablesInRadius and LassoSelection; each call
    /// clears or replaces it before filling it.
    /// </summary>
    private List<MapObject> _mapObjects = new List<MapObject>();

    #region Singleton

    private static SelectionManager _instance;

    public static SelectionManager Instance => GetInstance(ref _instance);

    /// <summary>
    /// Set from the mouse when a box or lasso starts, and reset to zero when a radius selection
    /// starts.
    /// </summary>
    private Vector3 _worldStartPosition = Vector3.zero;
    /// <summary>
    /// Reset to zero at the start of every Update and set only in the frame the left button is
    /// released, just before EndSelection runs.
    /// </summary>
    private Vector3 _worldEndPosition = Vector3.zero;

    private MapObjectTag SelectionVisibilityTag { get; set; }
    #endregion

    protected override void Init()
    {
      _selectionObjectsParent = new GameObject("Selection objects").transform;
      _selectionObjectsParent.position = Vector3.up * 100;

      _selectionDrawingCanvas = UiSetupProvider.CreatePrimitiveCanvas("Selection Border", UiManager.Instance.Canvases.MainCanvas.UiBehind);
      _selectionDrawingCanvas.rectTransform.Stretch().SetAsLastSibling();

      // Putting this object on Unity's Ignore Raycast layer keeps default raycasts from hitting
      // the selection collider added below.
      gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
      _selectionCollider = gameObject.AddComponent<MeshFilter>().gameObject.AddComponent<MeshCollider>();
      _selectionCollider.gameObject.AddComponent<MeshRenderer>();
      // Unity only allows a MeshCollider to be a trigger when it is convex.
      _selectionCollider.convex = true;
      _selectionCollider.isTrigger = true;
      // Unity raises trigger events only when a Rigidbody is involved; a kinematic body without
      // gravity keeps the collider from moving under physics.
      _selectionCollider.gameObject.AddComponent<Rigidbody>().useGravity = false;
      _selectionCollider.GetComponent<Rigidbody>().isKinematic = true;

      _selectionShapes = new Dictionary<SelectionType, SelectionShape>()
      {
        { SelectionType.Box, new SelectionRectangle(_selectionDrawingCanvas) },
        { SelectionType.Lasso, new SelectionLasso(_selectionDrawingCanvas) },
        { SelectionType.Radius, null },
      };

      // The ruler stays inactive until a radius selection starts, and it is created non-editable;
      // StartSelection makes it editable.
      _radiusMeasureShape = new GameObject("Radius Selection Object")
       .AddComponent<RadiusRulerToolObject>()
       .Init(editable: false, showRadiusLine: true);
      _radiusMeasureShape.gameObject.SetActive(false);
      _radiusMeasureShape.transform.SetParent(_selectionObjectsParent);

      // The first callback runs when an item is added and the second when it is removed.
      _selectedMapObjects = new WatchableList<IMapObjectIdentifier>(
        m => m.Reference.IsSelected.Value = true,
        m => m.Reference.IsSelected.Value = false);

      _selectedMapObjects.OnValueChanged += () =>
      {
        // AnySelected is derived here on every change, so code that reads it must not set it
        // directly.
        AnySelected.Value = _selectedMapObjects.HasContent();
        OnSelectionChanged?.Invoke();
      };

      // Pressing and releasing Ctrl starts and cancels a box selection through TryStartSelection.
      InputHandler.CtrlIsPressed.OnChanged += TryStartSelection;

      SelectionVisibilityTag = new MapObjectTag(Guid.NewGuid(), "Selection visibility", string.Empty, Color.clear, 0);

      // Subscribe to theme changes
      ApplicationSettings.OnSetTheme += theme => SetTheme(theme.UiStyle);
      // This must run after `_radiusMeasureShape` exists, because SetTheme themes it.
      SetTheme(ApplicationSettings.Theme.UiStyle);

      IsInitialized = true;
      // Runs every callback that was queued through OnInitialized before initialization finished.
      _onInitialized?.Invoke();
    }

      public static bool IsInitialized { get; private set; }

      private static Action _onInitialized;
      /// <summary>
      /// Runs the callback at once if Init has already finished; otherwise it is queued until Init
      /// completes.
      /// </summary>
      public static void OnInitialized(Action callAction)
      {
          if (IsInitialized)
          {
              callAction.Invoke();
                  return;
          }

        _onInitialized += callAction;
      }

        private void SetTheme(IUiStyle style)
    {
      // Update Selection Shape Stroke Style
      SelectionShape.SetStrokeStyle(new StrokeStyle(style.IconColor, 1f, StrokeScaleMode.Absolute));
      // Uses the whole current theme from ApplicationSettings instead of the style argument.
      _radiusMeasureShape.SetTheme(ApplicationSettings.Theme);
    }

    public void StartBoxSelection()
    {
      StartSelection(SelectionType.Box, InputHandler.MousePositionLatLong);
    }

    public void StartRadiusSelection()
    {
      StartSelection(SelectionType.Radius, InputHandler.MousePositionLatLong);
    }

    public void StartLassoSelection()
    {
      StartSelection(SelectionType.Lasso, InputHandler.MousePositionLatLong);
    }

    private void StartSelection(SelectionType type, Vector2d startPositionLatLong)
    {
      // Stops a HideSelectionVisualization still waiting from the previous selection; otherwise it
      // would null the new active shape, clear the canvas and hide the ruler partway through this
      // selection.
      StopAllCoroutines();

      _worldStartPosition = Vector3.zero;
      SelectionActive = true;

      _activeSelectionType = type;
      _activeSelectionShape = _selectionShapes[type];

      switch (type)
      {
        case SelectionType.Box:
        case SelectionType.Lasso:
          _activeSelectionShape.StartSelection(startPositionLatLong);
          // Kept so BoxSelection can build a world-space rectangle from this point and
          // `_worldEndPosition`.
          _worldStartPosition = CameraManager.Instance.Camera.ScreenToWorldPoint(InputHandler.MousePosition);
          _selectionDrawingCanvas.transform.SetAsLastSibling();
          break;
        case SelectionType.Radius:
          _radiusMeasureShape.GeoPosition = startPositionLatLong;
          _radiusMeasureShape.gameObject.SetActive(true);
          _radiusMeasureShape.SetEdiatble(true);
          // In edit mode the InputHandler drives the ruler, which is why Update does nothing for
          // Radius; HideSelectionVisualization later calls FinishEdit.
          InputHandler.Instance.SetToEdit(_radiusMeasureShape);
            _radiusMeasureShape.SetTheme(ApplicationSettings.Theme);
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(type), type, null);
      }
    }

    private void EndSelection(Vector2d endPositionLatLong)
    {
      if (!SelectionActive) return;
      SelectionActive = false;

      switch (_activeSelectionType)
      {
        case SelectionType.Box:
        case SelectionType.Lasso:
          _activeSelectionShape.EndSelection(endPositionLatLong);
          break;
        case SelectionType.Radius:
          // Uses the ruler's first segment radius, with the filter in effect (toolSelection true)
          // and inactive objects left out.
          AddSelection(
            SelectablesInRadius(_radiusMeasureShape.GeoPosition, _radiusMeasureShape.SegmentRadiuses.FirstOrDefault()),
            includeDisabled: false,
            toolSelection: true);
          _radiusMeasureShape.SetEdiatble(false);
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      // Leaves the finished shape visible for 1.5 seconds before it is cleared.
      StartCoroutine(HideSelectionVisualization(1.5f));
    }

    public void EndSelection()
    {
      EndSelection(InputHandler.MousePositionLatLong);
    }

    public void CancelSelection()
    {
      SelectionActive = false;
      // Clears right away without adding anything to the selection, because no shape's
      // EndSelection and no AddSelection runs.
      StartCoroutine(HideSelectionVisualization(0));
    }

    private IEnumerator HideSelectionVisualization(float timer = 1.5f)
    {
      yield return new WaitForSeconds(timer);
      // Nulling the shape makes the null-conditional call in Update a no-op until a new selection
      // starts.
      _activeSelectionShape = null;
      _selectionDrawingCanvas.Clear();
      InputHandler.Instance.FinishEdit();
      _radiusMeasureShape.gameObject.SetActive(false);
    }

    [UsedImplicitly]
    private void Update()
    {
      _worldEndPosition = Vector3.zero;
      if (SelectionActive)
      {
        switch (_activeSelectionType)
        {
          case SelectionType.Box:
          case SelectionType.Lasso:
            // The shape is redrawn each frame to the current mouse position, given in
            // latitude/longitude.
            _activeSelectionShape?.UpdateSelection(InputHandler.MousePositionLatLong);
            break;
          case SelectionType.Radius:
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }
        if (InputHandler.Input.MouseLeft.IsJustReleased)
        {
          // Recorded before EndSelection so the end of the box in world space is available while
          // the selection completes.
          _worldEndPosition = CameraManager.Instance.Camera.ScreenToWorldPoint(InputHandler.MousePosition);
          EndSelection();

          // Ends the tool only after the selection has been applied.
          ToolsManager.Instance.FinishTool();
        }
      }
    }

    /// <summary>
    /// Remembers that the current tool was started by Ctrl, so releasing Ctrl cancels only a tool
    /// that Ctrl started.
    /// </summary>
    private bool _selectionActiveByCtrl = false;
    private void TryStartSelection(bool ctrlPressed)
    {
      // The flag stops repeated press events from activating the tool again, and IsOverMap keeps
      // Ctrl from starting a selection while the pointer is over UI.
      if (ctrlPressed && !_selectionActiveByCtrl && InputHandler.IsOverMap)
      {
        _selectionActiveByCtrl = true;
        ToolsManager.Instance.ActivateTool(new BoxSelectionTool());
      }

      if (!ctrlPressed && _selectionActiveByCtrl)
      {
        _selectionActiveByCtrl = false;
        ToolsManager.Instance.CancelTool();
      }
    }
    public void PointSelection(Vector2 screenPosition, bool toolSelection)
    {
      switch (CameraManager.Instance.ActiveCamera.ViewType)
      {
        case ViewType.Map:
          {
            // A click on empty map selects nothing. Among several hits, the one with the lowest
            // layer OrderIndex wins.
            MapObject mapObject = SelectablesInArea(RectExtensions.CreateFrom(screenPosition))
              .OrderBy(m => m.Layer.Settings.OrderIndex)
              .FirstOrDefault();

            // Adds to the current selection without clearing it; an object that is already
            // selected is left as it is.
            if (mapObject != null) SelectMapObject(mapObject, toolSelection);
          }
          break;
        case ViewType.Wellbore:
        default:
          // Only the map view is handled; a wellbore view throws.
          throw new NotImplementedException();
      }
    }

    public void BoxSelection(Rect screenBounds, bool clearFirst = true, bool toolSelection = true)
    {
      // With clearFirst false, the box adds to the existing selection, because AddSelection unions
      // with it.
      if (clearFirst) ClearSelection();

      switch (CameraManager.Instance.ActiveCamera.ViewType)
      {
        case ViewType.Map:
          // view regions are clustered, but only the leaf level within the rect has to be iterated
          Rect cameraSelectionBounds = RectExtensions.CreateFrom(new[] { _worldStartPosition, _worldEndPosition });
          if (ContentManager.Instance.ClusterRenderer.GetLeafMapObject(cameraSelectionBounds) != null)
            _mapObjects = ContentManager.Instance.ClusterRenderer.GetLeafMapObject(cameraSelectionBounds).ToList();
          else
            _mapObjects.Clear();

          // Objects found through cluster leaves and through the view's screen query may overlap,
          // and AddSelection's union removes duplicates.
          _mapObjects.AddRange(SelectablesInArea(screenBounds));

          IEnumerable<MapObject> mapObjects = _mapObjects;

          AddSelection(mapObjects, false, toolSelection);
          Debug.Log(SelectedMapObjects.Count() + " objects selected");
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private Vector2dBounds GetGeoBounds(RectBounds worldBounds)
    {
      // Each screen corner is cast onto the map to get a world position, which is then converted
      // to geographic coordinates.
      return new Vector2dBounds(
        MapManager.Instance.WorldToGeoPosition(MapManager.Instance.ScreenRayToWorldPosition(worldBounds.LeftTop)),
        MapManager.Instance.WorldToGeoPosition(MapManager.Instance.ScreenRayToWorldPosition(worldBounds.RightBottom)));
    }

    private IEnumerator DoColliderSelection()
    {
      // Enables the trigger collider at the world origin for half a second, then disables it.
      _selectionCollider.enabled = true;
      transform.position = Vector3.zero;
      yield return new WaitForSeconds(0.5f);
      _selectionCollider.enabled = false;
    }

    private void AddSelection(IEnumerable<MapObject> mapObjects, bool includeDisabled = false, bool toolSelection = false)
    {
      // Keeps everything already selected and adds the new objects that pass the tool filter and
      // are active (or any of them when includeDisabled is set). For example, with A selected and
      // incoming A, B (inactive) and C (type not in an active filter), a tool selection leaves
      // {A}, while a non-tool selection gives {A, C}.
      _selectedMapObjects.ReplaceAllWith(
        SelectedMapObjects.Union(mapObjects.Where(m => MatchesDataTypeFilter(m, toolSelection) && (includeDisabled || m.IsActive))).Distinct(), false);
    }

    public IEnumerable<MapObject> SelectablesInArea(Rect screenBounds)
    {
      // With no current view type, this returns an empty collection rather than null.
      return ContentManager.Instance.CurrentViewType?.ScreenBoxSelect(screenBounds) ?? MapObject.EmptyCollection;
    }

    /// <summary>
    /// Returns the shared `_mapObjects` list itself, so its content stays valid only until the next
    /// call that clears or refills it.
    /// </summary>
    private IEnumerable<MapObject> SelectablesInRadius(Vector2d coord, double radius)
    {
      _mapObjects.Clear();

      // Radius selection works only in the 2D view mode; in any other mode nothing is found.
      if (ContentManager.Instance.CurrentViewType is ViewMode2D vm2d)
      {
        if (ContentManager.Instance.ClusterRenderer.GetLeafForRadius(coord, radius) != null)
          _mapObjects = ContentManager.Instance.ClusterRenderer.GetLeafForRadius(coord, radius).ToList();
        else
          _mapObjects.Clear();

        _mapObjects.AddRange(vm2d.RadiusSelect(coord, radius));
        return _mapObjects;
      }

      return MapObject.EmptyCollection;
    }

    public void LassoSelection(Vector2[] lassoMousePoints, bool toolSelection = true)
    {
      // Clears the buffer up front because the non-2D branch never refills it.
      _mapObjects.Clear();

      // Each lasso point is converted screen to world with the camera, then world to geographic
      // coordinates, in the same order as the input points.
      Vector3[] worldPoints = new Vector3[lassoMousePoints.Length];
      for (int i = 0; i < lassoMousePoints.Length; i++)
      {
        worldPoints[i] = CameraManager.Instance.Camera.ScreenToWorldPoint(lassoMousePoints[i]);
      }
      Vector2d[] geoPoints = new Vector2d[worldPoints.Length];
      for (int i = 0; i < worldPoints.Length; i++)
      {
        geoPoints[i] = MapManager.Instance.WorldToGeoPosition(worldPoints[i]);
      }

      if (ContentManager.Instance.CurrentViewType is ViewMode2D vm2d)
      {
        if (ContentManager.Instance.ClusterRenderer.GetLeafForLasso(geoPoints) != null)
          _mapObjects = ContentManager.Instance.ClusterRenderer.GetLeafForLasso(geoPoints).ToList();
        else
          _mapObjects.Clear();

        _mapObjects.AddRange(vm2d.LassoSelect(geoPoints));

        IEnumerable<MapObject> mapObjects = _mapObjects;
        // Adds to the current selection; unlike BoxSelection, the lasso never clears it first.
        AddSelection(mapObjects, toolSelection: toolSelection);
      }
      else
      {
        // Outside the 2D view, the selection is rewritten with its own content and nothing is
        // added.
        AddSelection(MapObject.EmptyCollection, toolSelection: toolSelection);
      }
    }

    /// <summary>
    /// This public entry is not a tool selection, so the data-type filter never blocks it.
    /// </summary>
    public void SelectMapObject(MapObject mapObject)
    {
      SelectMapObject(mapObject, false);
    }

    private void SelectMapObject(MapObject mapObject, bool toolSelection)
    {
      // Already-selected objects are skipped, so the list never holds one object twice through
      // this path.
      if (!mapObject.IsSelected && MatchesDataTypeFilter(mapObject, toolSelection))
      {
        _selectedMapObjects.Add(mapObject);
      }
    }

    private bool MatchesDataTypeFilter(MapObject mapObject, bool toolSelection)
    {
      // A linear scan of the filter array.
      bool Match()
      {
        foreach (DataType type in _dataTypeToolFilter)
        {
          if (mapObject.DataType == type)
          {
            return true;
          }
        }

        return false;
      }

      // Match runs only when the call is a tool selection and the filter is on; because of this
      // short-circuit, the filter array, which is null until SetSelectionToolFilter is called, is
      // never read while it is null.
      return !toolSelection || !_dataTypeToolFilterOn || Match();
    }

    private void RemoveMapObject(MapObject mapObject)
    {
      if (mapObject.IsSelected)
      {
        // While only the selection is shown, the object is hidden by tags while it is still part
        // of the selection, and then removed.
        if (VisibilityButtonVal.Value == TagVisibilityControlType.ExclusivelyVisible) mapObject.SetActiveByTags(false);

        _selectedMapObjects.Remove(mapObject);
      }
    }

    public void ToggleSelect(MapObject mapObject)
    {
      // Selecting goes through the public overload, so toggling ignores the tool filter.
      if (!mapObject.IsSelected)
        SelectMapObject(mapObject);
      else
        RemoveMapObject(mapObject);
    }

    /// <summary>
    /// Holds the visibility mode last applied by SetSelectionVisibility, or None after
    /// ClearSelection.
    /// </summary>
    public readonly SWatchable<TagVisibilityControlType> VisibilityButtonVal = new SWatchable<TagVisibilityControlType>();
    public readonly BoolWatchable AnySelected = new BoolWatchable();

    public void ReplaceSelection(IEnumerable<IMapObjectIdentifier> selection)
    {
      // Replaces the selection as given, without the data-type filter or the active check that
      // AddSelection applies.
      _selectedMapObjects.ReplaceAllWith(selection, false);
    }

    public void ClearSelection()
    {
      // Returns early when nothing is selected, so the visibility mode is left unchanged in that
      // case.
      if (!AnySelected) return;
      _selectedMapObjects.ReplaceAllWith(MapObject.EmptyCollection, false);
      // Resetting the stored mode means a later SetSelectionVisibility call with a non-None mode
      // is not skipped as unchanged.
      VisibilityButtonVal.Value = TagVisibilityControlType.None;
    }

    public void SetSelectionVisibility(TagVisibilityControlType type)
    {
      // The tag's members are rebuilt from the current selection on every call, even when the mode
      // is unchanged, and the Contains check keeps out duplicates.
      SelectionVisibilityTag.ReferencedTaggedMapObjects.Clear();
      foreach (IMapObjectIdentifier mapObject in SelectedMapObjects)
      {
        if (!SelectionVisibilityTag.ReferencedTaggedMapObjects.Contains(mapObject))
        {
          SelectionVisibilityTag.ReferencedTaggedMapObjects.Add(mapObject);
        }
      }

      // Only the tag members are updated when the requested mode is already active.
      if (VisibilityButtonVal.Value == type) return;

      VisibilityButtonVal.Value = type;

      switch (VisibilityButtonVal.Value)
      {
        case TagVisibilityControlType.None:
          ResetMapObjectVisual(SelectionVisibilityTag);
          break;
        case TagVisibilityControlType.ExclusivelyVisible:
          // Tagged objects get true and all other loaded objects get false, so only the selection
          // stays shown.
          EnableSelectionVisibility(true, SelectionVisibilityTag);
          break;
        case TagVisibilityControlType.Hidden:
          // Only tagged objects get false; untagged objects keep their tag-based activity and only
          // have their override reset.
          DisableSelectionVisibility(false, SelectionVisibilityTag);
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(VisibilityButtonVal), VisibilityButtonVal, null);
      }
    }

    private void EnableSelectionVisibility(bool visibility, MapObjectTag currentTagObject)
    {
      foreach (IMapObjectIdentifier mapObject in ContentManager.Instance.AllLoadedMapObjects)
      {
        if (currentTagObject.ReferencedTaggedMapObjects.Contains(mapObject))
        {
          mapObject.Reference.SetActiveByTags(visibility);
        }
        else
        {
          mapObject.Reference.SetActiveByTags(!visibility);
        }
        // Every loaded object gets the Secondary override, whether it is in the selection or not.
        SetMapObjectOverrideState(mapObject.Reference, MapObject.OverrideStateType.Secondary);
      }
    }

    private void DisableSelectionVisibility(bool visibility, MapObjectTag currentTagObject)
    {
      foreach (IMapObjectIdentifier mapObject in ContentManager.Instance.AllLoadedMapObjects)
      {
        if (currentTagObject.ReferencedTaggedMapObjects.Contains(mapObject))
        {
          mapObject.Reference.SetActiveByTags(visibility);
          SetMapObjectOverrideState(mapObject.Reference, MapObject.OverrideStateType.Secondary);
        }
        else
        {
          SetMapObjectOverrideState(mapObject.Reference, MapObject.OverrideStateType.None);
        }
      }
    }

    private void ResetMapObjectVisual(MapObjectTag currentTagObject)
    {
      // Empties the tag, then gives every loaded object false and removes its override.
      currentTagObject.ReferencedTaggedMapObjects.Clear();
      foreach (IMapObjectIdentifier mapObject in ContentManager.Instance.AllLoadedMapObjects)
      {
        mapObject.Reference.SetActiveByTags(false);

        SetMapObjectOverrideState(mapObject.Reference, MapObject.OverrideStateType.None);
      }
    }

    private static void SetMapObjectOverrideState(MapObject mapObject, MapObject.OverrideStateType setOverride)
    {
      // An object with a Custom override state is never overwritten here.
      if (mapObject.GetOverrideState != MapObject.OverrideStateType.Custom)
        mapObject.RefreshOverrideState(setOverride);
    }
    public void SetSelectionToolFilter(IEnumerable<DataType> dataTypes)
    {
      // Avoids a copy when an array is passed, so the caller's array itself becomes the filter. An
      // empty sequence turns the filter off, which lets every tool selection through.
      DataType[] arr = dataTypes as DataType[] ?? dataTypes.ToArray();
      _dataTypeToolFilterOn = arr.Length != 0;
      _dataTypeToolFilter = arr;
    }
  }
}
