/*
 * Keeps track of the map's measuring and drawing tools. It allows one active tool at a time and
 * fires that tool's start action from mouse input in Update. It creates linear rulers, radius
 * rulers and polygons, and runs the editing of one existing polygon at a time. Saved settings are
 * turned back into tools in LoadTools, and SaveAllTools writes them back later. Most changes call
 * DirtySaveAllTools, which schedules the save under a named timer instead of saving at once. The
 * static helpers style labels and line renderers using the colours that the theme handler stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJSON.Net.Feature;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.ApplicationSettings;
using Dorvorio.Models.ApplicationSettings.Tools;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Input.Tools;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Pres.MonoBehaviours.Container;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.MonoBehaviours.UI.Views.PolygonEditView;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets.ToolsWidget;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Mapbox.Utils;
using TMPro;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using ToolType = Dorvorio.Pres.MonoBehaviours.Map.MapTools.ToolType;
using MainCanvasUtility = Dorvorio.Pres.MonoBehaviours.UI.Canvases.MainCanvasUtility;

namespace Dorvorio.Core.Managers.AppManagers {
    /// <summary>
    /// Reached through the static Instance property. Init connects the input, theme and
    /// tool-creation events that the rest of the class relies on.
    /// </summary>
    public class ToolsManager : AbstractManager {
        private IDataSettings _dataSettings;

        /// <summary>
        /// Holds polygon tools and linear and radius rulers registered through OnToolCreated. Tag
        /// tools are never added. SaveAllTools reads the rulers from this list.
        /// </summary>
        private readonly List<ToolObject> _toolObjects = new List<ToolObject>();

        public IEnumerable<ToolObject> ToolObjects => _toolObjects;

        private OEInput _input => InputHandler.Input;

        /// <summary>
        /// Set only by RefreshIsInEditMode. Init uses its changes to show or hide the edit-view
        /// indicator.
        /// </summary>
        public readonly BoolWatchable IsInEditMode = new BoolWatchable();
        public bool EditingIsActive => ActiveTool != null && ActiveTool.EditMode;

        public DorvorioTool ActiveTool { get; private set; }

        public Action<ToolObject> OnToolAdded;
        public Action<ToolObject> OnToolRemoved;
        public Action OnToolsCollectionChanged;

        public static Color BaseLineColor;
        public static Color EditLineColor;

        private static readonly BaseOrthoScale BaseScale = new BaseOrthoScale(0.015f);

        private TooltipUser _readyToolToolip;
        /// <summary>
        /// Makes StartToolAction fire at most once per activation for tools that are not Tag tools.
        /// FinishTool clears it so the next tool can start.
        /// </summary>
        private bool _toolStarterActionTriggered;
        public Action<DorvorioTool> OnNewToolReady;
        public Action OnToolEnded;
        /// <summary>
        /// Remembers the last input state, so the state handler can tell when ToolEdit has just
        /// ended.
        /// </summary>
        private InputHandler.State _previousInputState;
        private ContentManager _contentManager;
        private PolygonEditViewUi _polygonEditViewUi;
        private EditViewInteractionBlock _editViewIndicator;

        private static ToolsManager _instance;
        /// <summary>
        /// The polygon being drawn, set by NewPolygonTool. FinishTool turns it into a map object on
        /// PolygonsLayer and destroys it.
        /// </summary>
        private PolygonToolObject _currentActiveNewPolygonTool;
        /// <summary>
        /// Set together with _polygonTool in SetPolygonMapObjectToEdit and cleared together in
        /// ExitMapObjectEdit. While it is set, IsInEditMode stays true.
        /// </summary>
        private AbstractPolygonMapObject _currentEditMapObject;
        private PolygonToolObject _polygonTool;
        /// <summary>
        /// Largest vertex count accepted for editing. A polygon with 501 vertices is rejected; one
        /// with 500 is accepted.
        /// </summary>
        private const int maxPoints = 500;

        private ToolsContent ToolsContent => _contentManager.RulersContent;
        /// <summary>
        /// The 'as' cast gives null when the layer is not a ToolsMainLayer, and reading the
        /// sub-layer then throws. The same applies to RadiusRulersLayer.
        /// </summary>
        private ToolsSubLayer LinearRulersLayer => (ToolsContent.Layer as ToolsMainLayer).LinearRulersLayer;
        private ToolsSubLayer RadiusRulersLayer => (ToolsContent.Layer as ToolsMainLayer).RadiusRulersLayer;

        /// <summary>
        /// The first child layer of the custom polygons content. Finished polygons are added here,
        /// deleted polygon tools remove their objects here, and SaveAllTools reads custom polygons
        /// from here.
        /// </summary>
        public MapObjectSubLayer PolygonsLayer =>
            Singleton<ContentManager>.Instance.CustomPolygonsContent.Layer
                .ChildLayers.FirstOrDefault() as MapObjectSubLayer;

        public static int ToolsGameObjectLayer => LayerMask.NameToLayer("Tools");

        /// <summary>
        /// Edit mode is true when any one of three things holds: the input state is ToolEdit, the
        /// active tool is in edit mode, or an existing polygon is being edited.
        /// </summary>
        private void RefreshIsInEditMode() {
            IsInEditMode.Value = InputHandler.InputState.Value == InputHandler.State.ToolEdit
                                 || EditingIsActive || _currentEditMapObject != null;
        }

        private ToolsWidget Tools => UiManager.Instance.UiContainer.Widgets.Tools;

        public static ToolsManager Instance => GetInstance(ref _instance);

        /// <summary>
        /// This reduces to ActiveTool != null: a tool in edit mode fulfils the first term and any
        /// other tool fulfils the second. So CancelTool and FinishTool do nothing when no tool is
        /// active.
        /// </summary>
        private bool HasPendingToolActions => EditingIsActive || ActiveTool != null && !ActiveTool.EditMode;

        protected override void Init() {
            _contentManager = Singleton<ContentManager>.Instance;
            // Clicking any selectable UI element cancels the active tool.
            InputHandler.OnAnySelectableUiClicked += CancelTool;
            InputHandler.InputState.OnValueChanged += RefreshIsInEditMode;
            LineToolObjectBase.OnCreated += OnToolCreated;
            // Any change to a line tool schedules a save.
            LineToolObjectBase.OnChanged += _ => DirtySaveAllTools();

            _polygonEditViewUi = UiManager.Instance.Canvases.MainCanvas.PolygonEditView;
            _editViewIndicator =
                UnityEngine.Object.Instantiate(UnityEngine.Object.FindObjectOfType<PrefabContainer>().ModelContainer.EditViewIndicatorPrefab);
            _editViewIndicator.SetActive(false);
            IsInEditMode.OnChanged += _editViewIndicator.SetActive;

            // The save is scheduled on the first state change after ToolEdit. SaveAllTools skips
            // saving while the state is still ToolEdit, so this covers saves missed during that
            // time.
            InputHandler.InputState.OnChanged += (state) => {
                if (_previousInputState == InputHandler.State.ToolEdit) {
                    //just finished tool editing
                    DirtySaveAllTools();
                }

                _previousInputState = state;
            };

            ApplicationSettings.OnSetTheme += theme => SetTheme(theme.UiStyle);
            // Applies the current theme at once, so BaseLineColor and EditLineColor are set before
            // any line renderer or label is created.
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }


        /// <summary>
        /// Keeps the settings object so that later SaveAllTools calls write into it. Then recreates
        /// linear rulers, radius rulers and custom polygons from it; null or empty arrays are
        /// skipped.
        /// </summary>
        public void LoadTools(IDataSettings dataSettings) {
            _dataSettings = dataSettings;

            // Reads RulersContent only for whatever its getter does; the value is thrown away.
            var _ = Singleton<ContentManager>.Instance.RulersContent;

            if (dataSettings.LinearRulers != null && dataSettings.LinearRulers.Length > 0) {
                foreach (var feature in dataSettings.LinearRulers) {
                    var data = LinearRulerDataDto.ParseFeature(feature);
                    NewRulerTool().Init(data);
                }
            }

            if (dataSettings.RadiusRulers != null && dataSettings.RadiusRulers.Length > 0) {
                foreach (var feature in dataSettings.RadiusRulers) {
                    var data = RadiusRulerDataDto.ParseFeature(feature);
                    // A radius ruler with null or empty segments is logged and skipped, and no
                    // tool object is created for it.
                    if (data.RadiusSegments == null || data.RadiusSegments.Length == 0) {
                        Debug.LogError("radius ruler has 0 segments");
                        continue;
                    }

                    var tool = NewRadiusRuler().Init(false, true);

                    tool.Name.Value = data.Name;
                    tool.GeoPosition = data.Position;
                    tool.SetRadiusSegments(data.RadiusSegments);
                }
            }

            if (dataSettings.CustomPolygons != null && dataSettings.CustomPolygons.Length > 0) {
                var layer = PolygonsLayer;

                // The local iterator builds each GenericPolygonMapObject lazily while
                // AddMapObjects enumerates it. Every object is given the same layer it is added
                // to.
                IEnumerable<MapObject> Polygons(SubLayer layer) {
                    foreach (var polygon in dataSettings.CustomPolygons) {
                        yield return new GenericPolygonMapObject(polygon, layer);
                    }
                }

                layer.AddMapObjects(Polygons(layer));
            }
        }

        [UsedImplicitly]
        private void Update() {
            // Escape is checked before the pending-action test. It is harmless with no active tool
            // because CancelTool returns at once.
            if (_input.Escape.IsJustPressed) {
                CancelTool();
            }

            if (!HasPendingToolActions) {
                return;
            }

            // The start action fires only when the pointer is over the map. It fires on the
            // left-button press or release, depending on the tool's StartInput.
            if (InputHandler.MouseSpace == InputHandler.Space.OverMap &&
                ((ActiveTool.StartInput == StartActionInput.OnPress && _input.MouseLeft.IsJustPressed) ||
                 (ActiveTool.StartInput == StartActionInput.OnRelease &&
                  _input.MouseLeft.IsJustReleased))) {
                // Tag tools skip the once-per-activation guard, so their start action runs on
                // every click that qualifies.
                if (ActiveTool.Type == Dorvorio.Pres.Input.Tools.ToolType.Tag) {
                    ActiveTool.StartToolAction.Invoke();
                    return;
                }

                // For all other tools, later clicks are ignored until FinishTool resets the flag.
                if (_toolStarterActionTriggered) {
                    return;
                }

                ActiveTool.StartToolAction.Invoke();
                _toolStarterActionTriggered = true;
            }
        }

        /// <summary>
        /// Only BaseLineColor is read by the helpers in this class, and only when a line renderer
        /// is set up. Lines created before a theme change keep their old colour.
        /// </summary>
        private void SetTheme(IUiStyle style) {
            BaseLineColor = style.IconColor;
            EditLineColor = style.UiActiveSecondary;
        }

        /// <summary>
        /// Cancelling first makes sure only one tool is active. The previous tool gets its OnCancel
        /// call before the new one takes over.
        /// </summary>
        public void ActivateTool(DorvorioTool tool) {
            CancelTool();

            ActiveTool = tool;
            // Auto-panning is turned on only for edit-mode tools that do not block panning.
            CameraManager.Instance.SetAutoPanningActive(tool.EditMode && !tool.BlockPan);
            // Any tooltip from the previous tool is removed. A new tooltip that follows the
            // pointer is shown only when the tool has tooltip text.
            KillTooltip();
            if (!string.IsNullOrEmpty(tool.TooltipText)) {
                _readyToolToolip =
                    Tooltip.SetTooltip(
                        TooltipState.FollowPointer(tool.TooltipText, Dorvorio.Core.Utils.Alignment.None));
            }

            OnNewToolReady?.Invoke(tool);

            RefreshIsInEditMode();
        }

        public void CancelTool() {
            if (!HasPendingToolActions) {
                return;
            }

            // The cancel callback runs before the shared finish steps. A polygon being drawn is
            // therefore still turned into a map object when its tool is cancelled.
            ActiveTool?.OnCancel.Invoke();
            FinishTool();
        }

        public void FinishTool() {
            if (!HasPendingToolActions) {
                return;
            }

            // ActiveTool is cleared before the polygon is converted. If the conversion fails, the
            // tool is put back so the tool stays active.
            var finishingTool = ActiveTool;
            ActiveTool = null;

            if (_currentActiveNewPolygonTool != null) {
                // A polygon that fails to convert is logged, and its drawing object, reference and
                // active tool are kept, so a later FinishTool tries again.
                try {
                    // A fresh Guid is made each time a polygon is finished.
                    var drawingData = _currentActiveNewPolygonTool.GetDrawingData(Guid.NewGuid());
                    var polygonsLayer = PolygonsLayer;
                    polygonsLayer.AddMapObjects(new GenericPolygonMapObject(drawingData, polygonsLayer));
                    Destroy(_currentActiveNewPolygonTool.gameObject);
                    _currentActiveNewPolygonTool = null;
                } catch (Exception e) {
                    Debug.LogError($"Failed finishing polygon. {e}");
                    ActiveTool = finishingTool;
                    return;
                }
            }

            // Shared shutdown: auto-panning stops, the start guard resets, the tooltip is removed,
            // the toolbar returns to Idle, and listeners are told the tool has ended.
            CameraManager.Instance.DeactivateAutoPanning();
            _toolStarterActionTriggered = false;
            KillTooltip();
            Tools.SetButtonActive(Dorvorio.Pres.Input.Tools.ToolType.Idle);
            OnToolEnded?.Invoke();
            RefreshIsInEditMode();
        }

        /// <summary>
        /// Creates a polygon tool that draws by dragging; ReadyClickDrawTool below does the same
        /// but draws by clicking.
        /// </summary>
        public void ReadyDragDrawTool() {
            NewPolygonTool(LineToolObjectBase.DrawType.Drag);
        }

        public void ReadyClickDrawTool() {
            NewPolygonTool(LineToolObjectBase.DrawType.Click);
        }


        public void ReadyRulerTool() {
            NewRulerTool().Init().SetEditingActive(LineToolObjectBase.DrawType.Click);
        }

        /// <summary>
        /// Places a radius ruler with three rings at the centre of the screen, sized automatically.
        /// </summary>
        public void NewAutoRulerTool() {
            NewAutoRadiusRulerMultiSegments();
        }

        public void ReadyRadiusRulerTool() {
            // The new radius ruler is placed at the world point under the mouse.
            NewRadiusRuler().Init(true).WorldPosition = MapManager.Instance.ScreenRayToWorldPosition(_input.MousePosition);
        }

        private void NewPolygonTool(LineToolObjectBase.DrawType drawType) {
            // Replaces the reference to any polygon still being drawn with the new tool.
            var polygonTool = new GameObject("Polygon Tool").AddComponent<PolygonToolObject>();
            polygonTool.Init().SetEditingActive(drawType);
            _currentActiveNewPolygonTool = polygonTool;
        }

        private RulerToolObject NewRulerTool() {
            var newRulerTool = new GameObject("Ruler Tool").AddComponent<RulerToolObject>();
            // The layer is assigned one frame later, so in the frame it is created the returned
            // tool has no ruler layer yet.
            InputHandler.Instance.CallNextFrame(() => { newRulerTool.AssignLayer(LinearRulersLayer); });
            return newRulerTool;
        }

        private RadiusRulerToolObject NewRadiusRuler() {
            var newRadiusRuler = new GameObject("Radius Ruler Tool").AddComponent<RadiusRulerToolObject>();
            InputHandler.Instance.CallNextFrame(() => { newRadiusRuler.AssignLayer(RadiusRulersLayer); });
            // Radius rulers are registered here directly, so each one joins _toolObjects and
            // triggers a save as soon as it is created.
            OnToolCreated(newRadiusRuler);
            return newRadiusRuler;
        }

        /// <summary>
        /// A negative outerRadius asks for an automatic length. Each inner radius is worked out
        /// from 90% of the one outside it. For example, an outer radius of 1000 gives a second
        /// radius based on 900, and a third based on 90% of that second result.
        /// </summary>
        private RadiusRulerToolObject NewAutoRadiusRulerMultiSegments(double outerRadius = -1, bool isSegment = false) {
            var newRadiusRuler = NewRadiusRuler().Init(false, true);
            var worldPosition = MapManager.Instance.ScreenRayToWorldPosition(
                new Vector2(Screen.width / 2, Screen.height / 2));
            newRadiusRuler.WorldPosition = worldPosition;

            if (outerRadius < 0) {
                outerRadius = RulerExtensions.GetAutoGeoLength();
            }

            var eventualRadius1 = RulerExtensions.GetAutoGeoLength(maxPixelLength: -1, outerRadius * 0.9f);
            var eventualRadius2 = RulerExtensions.GetAutoGeoLength(maxPixelLength: -1, eventualRadius1 * 0.9f);

            newRadiusRuler.SetRadiusSegments(new[] {
                outerRadius, eventualRadius1, eventualRadius2
            });
            return newRadiusRuler;
        }

        /// <summary>
        /// Expects at least one polygon, because Polygons[0] is read. A multipolygon, a polygon
        /// with holes, or one with more than maxPoints vertices ends any current edit and shows an
        /// error instead.
        /// </summary>
        public void SetPolygonMapObjectToEdit(AbstractPolygonMapObject polygonMapObject) {
            if (polygonMapObject.Polygons.Length > 1 || polygonMapObject.Polygons[0].Holes.Count > 0) {
                CancelMapObjectEdit();
                UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage(
                    "Multipolygons and polygons with holes are not supported for editing", MainCanvasUtility.ActionType
                        .Error);
                return;
            }

            // Only the number of vertices in this array is used, for the size check.
            var vertices = polygonMapObject.Polygons[0].Vertices.Select(v => new Vector2((float)v.x, (float)v.y))
                .ToArray();
            if (vertices.Length > maxPoints) {
                CancelMapObjectEdit();
                UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage(
                    "Polygon has too many points. " +
                    $"Please reduce the number of points to {maxPoints} or less.",
                    MainCanvasUtility.ActionType.Error);
                return;
            }

            // Ends any earlier edit first, which destroys its edit tool and closes the edit view.
            // Only one polygon is edited at a time.
            CancelMapObjectEdit();

            _currentEditMapObject = polygonMapObject;
            polygonMapObject.SetToEditMode(true);
            _polygonTool = new GameObject("Edit polygon")
                .AddComponent<PolygonToolObject>()
                .Init(polygonMapObject);
            _polygonEditViewUi.SetToEdit(_polygonTool);

            // Label override is switched off during editing and switched back on in
            // ExitMapObjectEdit.
            MapObjectLabelManager.SetOverrideLabelsOn(false);
            RefreshIsInEditMode();
        }

        public void CancelMapObjectEdit() {
            ExitMapObjectEdit(false);
        }

        /// <summary>
        /// When saveChanges is true, the geometry is copied from the edit tool to the map object.
        /// The edit tool, the view and the labels are restored, and a save is scheduled, whether or
        /// not saving was asked for.
        /// </summary>
        public void ExitMapObjectEdit(bool saveChanges) {
            if (_currentEditMapObject != null) {
                if (saveChanges) {
                    _currentEditMapObject.UpdateGeometry(_polygonTool.GetGeometry());
                }

                _currentEditMapObject.SetToEditMode(false);
                _currentEditMapObject = null;
            } else if (saveChanges) {
                // Saving with no polygon being edited logs an error and shows a popup. Cleanup
                // still runs after this.
                Debug.LogError("Trying to exit map object editing, but _currentEditMapObject is null and nothing can be saved");
                UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage("Failed saving changes. \nPlease contact support", MainCanvasUtility.ActionType.Error);
            }

            if (_polygonTool != null) {
                Destroy(_polygonTool.gameObject);
                _polygonTool = null;
            }

            _polygonEditViewUi.ExitView();

            MapObjectLabelManager.SetOverrideLabelsOn(true);
            DirtySaveAllTools();
            RefreshIsInEditMode();
        }

        /// <summary>
        /// Tag tools are not stored but still trigger a save. Other tools are listened to for
        /// deletion, added to the list, and announced to listeners.
        /// </summary>
        private void OnToolCreated(ToolObject tool) {
            if (tool.ToolType == ToolType.Tag) {
                //map pin, should ignore
                DirtySaveAllTools();
                return;
            }

            tool.OnDeleting += () => OnDeletingTool(tool);
            _toolObjects.Add(tool);
            OnToolAdded?.Invoke(tool);
            OnToolsCollectionChanged?.Invoke();

            DirtySaveAllTools();
        }

        /// <summary>
        /// Deleting a polygon tool also removes and deletes its map object from PolygonsLayer. Any
        /// tool type other than Tag, Polygon or the two rulers throws ArgumentOutOfRangeException.
        /// </summary>
        private void OnDeletingTool(ToolObject tool) {
            if (tool.ToolType == ToolType.Tag) {
                //map pin, should ignore
                return;
            }

            switch (tool.ToolType) {
                case ToolType.Polygon:
                case ToolType.LinearRuler:
                case ToolType.RadiusRuler:
                    if (tool.ToolType == ToolType.Polygon) {
                        var polygonTool = tool as PolygonToolObject;
                        if (polygonTool.PolygonMapObject != null) {
                            PolygonsLayer.RemoveAndDeleteMapObjects(polygonTool.PolygonMapObject);
                        }
                    }

                    _toolObjects.Remove(tool);
                    OnToolRemoved?.Invoke(tool);
                    OnToolsCollectionChanged?.Invoke();
                    DirtySaveAllTools();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void DirtySaveAllTools() {
            // Passes SaveAllTools to InputHandler's named timer with id "SaveAllTools" and a 5f
            // argument, instead of saving at once.
            InputHandler.Instance.CallTimerId("SaveAllTools", 5f, SaveAllTools);
        }

        private void SaveAllTools() {
            // Nothing is written before scene start-up has finished or while tool editing is going
            // on.
            if (!Dorvorio.Startup.SceneInitBase.InitializationFinished ||
                InputHandler.InputState.Value == InputHandler.State.ToolEdit) {
                return;
            }

            print("SaveAllTools");

            // Each of the three arrays replaces the earlier contents completely. Custom polygons
            // come from the map layer, not from _toolObjects.
            _dataSettings.CustomPolygons = PolygonsLayer
                .MapObjects
                .Select(m => m.Feature)
                .ToArray();

            // Every save gives each ruler's drawing data a new Guid.
            _dataSettings.LinearRulers = _toolObjects
                .Where(t => t.ToolType == ToolType.LinearRuler)
                .Select(r => r.GetDrawingData(Guid.NewGuid()))
                .ToArray();

            _dataSettings.RadiusRulers = _toolObjects
                .Where(t => t.ToolType == ToolType.RadiusRuler)
                .Select(r => r.GetDrawingData(Guid.NewGuid()))
                .ToArray();
        }

        private void KillTooltip() {
            _readyToolToolip?.Kill();
        }

        /// <summary>
        /// Creates a text label as a child object on the parent's layer. Its scale comes from
        /// BaseScale, and it is turned 90 degrees around X so the text lies flat in the horizontal
        /// plane.
        /// </summary>
        public static TextMeshPro NewLabel(GameObject targetParent, Vector3 offsetPosition, string text) {
            var labelObject = targetParent.AddChildObject("_label_" + targetParent.name);
            labelObject.AddComponent<NonUiElement>();
            labelObject.layer = targetParent.layer;

            var label = labelObject.AddComponent<TextMeshPro>();
            label.StyleTextCustomSize(12);
            // Sets the world position, not a position relative to the parent.
            label.transform.position = offsetPosition;
            label.transform.localScale = Vector3.one * BaseScale.Value;
            label.transform.Rotate(new Vector3(90f, 0, 0));
            label.alignment = TextAlignmentOptions.Center;
            label.text = text;
            label.font = ApplicationSettings.Theme.MapStyle.BoldLabelFont;
            return label;
        }

        /// <summary>
        /// Sets up a line renderer that draws in local space with a width of 1. It uses a solid or
        /// dotted material in the current BaseLineColor; any other material type throws.
        /// </summary>
        public static LineRenderer InitLineRenderer(LineRenderer lineRenderer, Transform parent = null,
            LineRendererMaterialType materialType = LineRendererMaterialType.Solid) {
            lineRenderer.widthMultiplier = 1;
            lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lineRenderer.receiveShadows = false;
            switch (materialType) {
                case LineRendererMaterialType.Solid:
                    lineRenderer.material = MaterialFactory.UnlitColor(BaseLineColor);
                    lineRenderer.textureMode = LineTextureMode.Stretch;
                    break;
                case LineRendererMaterialType.Dotted:
                    MaterialFactory.AssignDottedLineRendererMaterial(lineRenderer, BaseLineColor);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(materialType), materialType, null);
            }

            lineRenderer.useWorldSpace = false;
            lineRenderer.SetWidth(1);
            lineRenderer.numCornerVertices = 2;
            lineRenderer.numCapVertices = 2;
            lineRenderer.alignment = LineAlignment.View;

            // The parent is changed only when one is given; otherwise the transform keeps its
            // current parent.
            if (parent) {
                lineRenderer.transform.SetParent(parent);
            }

            // Scale is reset after re-parenting, so the line is not scaled by the parent.
            lineRenderer.transform.localScale = Vector3.one;
            lineRenderer.transform.position = Vector3.zero;
            lineRenderer.transform.ResetLocalPositionY();

            return lineRenderer;
        }
    }
}
