/*
 * Draws an editable map line through a list of geo points and handles how the user builds and
 * reshapes it. The visible line comes from a pool of LineRenderers, and one more renderer serves
 * as a temporary edit line. InitBase must run first: it builds the pool and subscribes the
 * handlers for zoom, map clicks, the name, the theme, point changes and teardown. Point changes
 * flow into PointUpdate, which redraws and raises OnChanged, and into DirtyOrthoGraphics, which
 * rescales widths on the next frame. GeoPointsToolState records the points and colour for undo,
 * and restoring it returns the state it replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.SettingsPanels;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Dorvorio.Undoables;
using JetBrains.Annotations;
using Mapbox.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.Map.MapTools
{
    public abstract class LineToolObjectBase : AbstractGeoPointObject, IEditable, IRevertableObject
    {
        /// <summary>
        /// Raised once from InitBase for every tool that initialises.
        /// </summary>
        public static Action<ToolObject> OnCreated;
        /// <summary>
        /// Raised from PointUpdate, from SetLineColor and whenever the name value changes, so
        /// listeners see every visible change of any line tool.
        /// </summary>
        public static Action<LineToolObjectBase> OnChanged;

        public Action OnAnyPointChange;
        public Action OnPointApplied;
        internal Action<ITheme> OnSetTheme;

        /// <summary>
        /// EditEnd deletes the tool when it has fewer points than this. A value of 2 also tells the
        /// segment builder in InitBase to leave out the closing segment from the last point back to
        /// the first.
        /// </summary>
        protected abstract int MinPointsCount { get; }

        public EditType CurrentEditType;
        public DrawType InteractiveDrawType;

        /// <summary>
        /// Passed to BaseOrthoScale to get the line width; the edit line is drawn at twice that
        /// result.
        /// </summary>
        protected float LineWidthMultiplier = 0.01f;

        /// <summary>
        /// One hover collider per segment, disposed and rebuilt whenever the point collection
        /// changes.
        /// </summary>
        private readonly List<AddPointCollider> _addPointControllers = new List<AddPointCollider>();
        protected ToolSettingsPanel SettingsPanel;

        private ObjectLabel _label;
        private ToolEditIndicator _editIndicator;
        private UnityEngine.Camera _mapCamera;

        public Action OnEditStart { get; set; }
        public Action OnEditEnd { get; set; }

        private Dorvorio.Core.Utils.Pool<LineRenderer> _linePool;
        private LineRenderer _editLine;
        /// <summary>
        /// The first entry is the main line used by _line. In geo-projected mode
        /// RulerExtensions.DrawPath fills this list from the pool.
        /// </summary>
        protected readonly List<LineRenderer> _activeLines = new List<LineRenderer>();
        private Material _material;
        private Color _color;
        private bool _loop;
        private float _width;

        /// <summary>
        /// Computed again on each read, so it follows the current zoom when UpdateOrthoGraphics
        /// runs.
        /// </summary>
        protected float BaseScale => new BaseOrthoScale(LineWidthMultiplier).Value;

        public SubLayer Layer { get; private set; }
        /// <summary>
        /// Creates the label on first access, but only when a UI manager instance exists; otherwise
        /// the field stays unset and is returned as it is.
        /// </summary>
        public ObjectLabel Label
        {
            get
            {
                if (!_label && AppManagers.UiManager.Instance) {
                    _label = Instantiate(AppManagers.UiManager.Instance.PrefabContainer.UiContainer.ObjectLabelPrefab, MapObjectLabelManager.Parent).InitLabel();
                    _label.SetLabel("", Vector3.zero, null, null);
                    _label.IsVisible = LabelVisible;
                }
                return _label;
            }
        }

        private bool LabelVisible()
        {
            return Layer != null && Layer.Settings.IsEnabled && Layer.Settings.LabelSettings.IsEnabled;
        }

        /// <summary>
        /// Throws if no line is active, so it is only valid after InitBase has added the first
        /// line.
        /// </summary>
        private LineRenderer _line => _activeLines[0];
        protected int LineCount
        {
            get => _activeLines.Count;
            // Negative counts are clamped to 0. Shrinking returns lines from the end of the list
            // to the pool, and growing pulls new ones, so going from 3 to 1 returns the third line
            // and then the second.
            set
            {
                var newLineCount = Mathf.Max(0, value);
                while (LineCount > newLineCount)
                {
                    var lastLine = _activeLines.Last();
                    _activeLines.Remove(lastLine);
                    _linePool.Return(lastLine);
                }
                while (LineCount < newLineCount) _activeLines.Add(_linePool.Get());
            }
        }
        /// <summary>
        /// Run by the pool on every Get, so a reused line picks up the current material, colour and
        /// width.
        /// </summary>
        private void SetLineSettings(LineRenderer line)
        {
            line.material = _material;
            line.startColor = _color;
            line.endColor = _color;
            line.widthMultiplier = _width;
        }

        protected Material LineMaterial
        {
            get => _material;
            set
            {
                _material = value;
                foreach (var l in _activeLines)
                    l.material = value;
            }
        }
        protected bool LoopLine
        {
            get => _loop;
            set
            {
                _loop = value;
                foreach (var line in _activeLines)
                    line.loop = value;
            }
        }
        public Color LineColor
        {
            get => _color;
            protected set
            {
                _color = value;
                foreach (var line in _activeLines)
                {
                    line.startColor = value;
                    line.endColor = value;
                }
            }
        }
        private float Width
        {
            get => _width;
            set
            {
                _width = value;
                foreach (var line in _activeLines)
                    line.widthMultiplier = value;
            }
        }

        private OEInput _input => InputHandler.Input;
        public bool IsBeingEdited { get; set; }
        /// <summary>
        /// False draws one LineRenderer straight through the points and uses the edit line. True
        /// draws a path over the geo positions with RulerExtensions.DrawPath and never shows the
        /// edit line.
        /// </summary>
        protected virtual bool GeoProjectPoints => false;

        public void InitBase()
        {
            // The pool doubles as the initialised flag, so a second call changes nothing.
            if (_linePool != null)
                return;

            _editIndicator = AppManagers.UiManager.Instance.Canvases.MainCanvas.ToolEditIndicator;
            _mapCamera = CameraManager.Instance.MapCamera.Camera;

            // Keeps the label at the line's centre whenever a point moves.
            OnPointUpdate += () => Label.WorldPosition = WorldCenter();


            #region Lines

            // The create step seeds the cached material, colour and width from the first
            // renderer's own settings while no material is cached. Get applies the cached settings
            // and shows the line; Return hides it and clears its positions.
            _linePool = new Core.Utils.Pool<LineRenderer>(
                () => {
                    var l = AppManagers.ToolsManager.InitLineRenderer(new GameObject("Line").AddComponent<LineRenderer>(), transform);
                    if (_material == null)
                    {
                        _material = l.sharedMaterial;
                        _color = l.startColor;
                        _width = l.widthMultiplier;
                    }
                    l.gameObject.SetActive(false);
                    l.transform.ResetLocalPositionY();
                    return l;
                },
                (l) => {
                    SetLineSettings(l);
                    l.gameObject.SetActive(true);
                },
                (l) => {
                    l.gameObject.SetActive(false);
                    l.positionCount = 0;
                }
            );

            _activeLines.Clear();
            _activeLines.Add(_linePool.Get());

            // The edit line also comes from the pool but is kept out of _activeLines, so changing
            // LineCount never returns it.
            _editLine = _linePool.Get();
            _editLine.name = "edit_LineRenderer";

            // The cached material and colour are then replaced by those of the edit line's
            // material, and later lines inherit them through SetLineSettings.
            _material = _editLine.material;
            _color = _material.color;

            transform.localPosition = Vector3.up * 100;
            #endregion

            CameraManager.Instance.OnZoomChanged += DirtyOrthoGraphics;
            InputHandler.OnMapClick += OnMouseClick;
            Name.OnValueChanged += () => OnChanged?.Invoke(this);
            Name.OnChanged += OnNameChanged;
            // Applied once here so the label and panel start with the current name and not just
            // later changes.
            OnNameChanged(Name);
            OnPointUpdate += PointUpdate;
            OnPointsCollectionChanged += PointUpdate;
            OnPointsCollectionChanged += DirtyOrthoGraphics;
            OnCreated?.Invoke(this);
            OnPointHoverEnter += (_ => PointHoverEnter());
            OnPointHoverExit += PointHoverExit;
            // Rebuilds a collider for each segment from a snapshot of the points.
            OnPointsCollectionChanged += () =>
            {
                foreach (var collider in _addPointControllers)
                {
                    collider.Dispose();
                }

                _addPointControllers.Clear();

                var array = Points.ToArray();
                for (var i = 0; i < array.Length; i++)
                {
                    // For an open line the last point starts no segment. Otherwise the last
                    // segment wraps to index 0, so four points give 0-1, 1-2 and 2-3, plus 3-0
                    // when closed.
                    if (MinPointsCount == 2 && i == array.Length - 1)
                        continue;

                    var start = i;
                    var end = i + 1;
                    if (end > array.Length - 1)
                        end = 0;

                    var collider = new AddPointCollider(array[start], array[end], transform);
                    collider.OnHover = pos => OnLineHovered(collider, pos);
                    collider.OnHoverExit = OnLineHoverExit;
                    _addPointControllers.Add(collider);

                }
            };

            // Kept in a variable so the teardown can unsubscribe the same delegate instance.
            Action<ITheme> setThemeAction = SetTheme;
            ApplicationSettings.OnSetTheme += setThemeAction;
            // Teardown releases the colliders, the settings panel, the input and zoom
            // subscriptions and the label.
            OnDestroying += () =>
            {
                ApplicationSettings.OnSetTheme -= setThemeAction;
                foreach (var collider in _addPointControllers)
                {
                    collider.Dispose();
                }

                _addPointControllers.Clear();

                if (SettingsPanel)
                {
                    SettingsPanel.RemoveListeners();
                    Destroy(SettingsPanel.gameObject);
                }
                RemoveListeners();
                Destroy(Label.gameObject);
                _editIndicator.HideIndicator();
            };

            // Applies the current theme once, since only later theme changes arrive through the
            // event.
            SetTheme(ApplicationSettings.Theme);
        }

        /// <summary>
        /// Restyles each point's position input and tints the edit line with the theme's icon
        /// colour.
        /// </summary>
        private void SetTheme(ITheme theme)
        {
            foreach (var point in Points)
            {
                point.GeoPositionInput.SetTheme(theme.UiStyle);
            }
            _editLine.material.color = theme.UiStyle.IconColor;
            OnSetTheme?.Invoke(theme);
        }

        /// <summary>
        /// Starts the first drawing session; _initialDrawing stops EditStart from logging an undo
        /// state for a tool that is still being created.
        /// </summary>
        public void SetEditingActive(DrawType drawType)
        {
            _initialDrawing = true;
            InteractiveDrawType = drawType;
            CurrentEditType = EditType.AddPoints;
            InputHandler.Instance.SetToEdit(this);
        }

        /// <summary>
        /// Picks the behaviour from CurrentEditType, and in AddPoints mode from
        /// InteractiveDrawType.
        /// </summary>
        public void EditUpdate()
        {
            switch (CurrentEditType)
            {
                case EditType.AddPoints:
                    switch (InteractiveDrawType)
                    {
                        case DrawType.Drag:
                            // In Drag mode a zero vector marks that no point has been added yet.
                            // After that, a point is added only once the mouse has moved more than
                            // NextPointDistance screen units from where the last point was added.
                            if (_mousePositionOnLastPoint == Vector2.zero ||
                                Vector2.Distance(_mousePositionOnLastPoint, _input.MousePosition) > NextPointDistance)
                            {
                                _mousePositionOnLastPoint = _input.MousePosition;
                                ApplyPoint(AppManagers.MapManager.Instance.ScreenRayToWorldPosition(_input.MousePosition));
                            }

                            if (_input.MouseLeft.IsJustReleased)
                                InputHandler.Instance.FinishEdit();
                            break;
                        case DrawType.Click:
                            // Shows a rubber band from the last point to the cursor, but only
                            // after ApplyPoint has given the edit line two positions.
                            if (PointsCount > 0 && _editLine.positionCount > 1 && !GeoProjectPoints)
                            {
                                _editLine.SetPosition(0, Points.Last().WorldPosition.ToVector3x0z());
                                _editLine.SetPosition(1, AppManagers.MapManager.Instance.ScreenRayToWorldPosition(_input.MousePosition).ToVector3x0z());
                            }

                            var isDoubleClick = false;
                            // A double click only ends drawing when it lands within 1 screen unit
                            // of the last point's screen position; a cursor at (100,200) with that
                            // point at (100.5,200) is 0.5 away and qualifies.
                            if (_input.MouseLeft.IsJustDoubleClicked && PointsCount > 1)
                            {
                                var last2Dpoint = Camera.main.WorldToScreenPoint(Points.Last().WorldPosition);
                                isDoubleClick = Vector2.Distance(_input.MousePosition, new Vector2(last2Dpoint.x, last2Dpoint.y)) < 1;
                            }

                            if (_input.MouseLeft.IsJustPressed)
                            {
                                // Finishing skips adding a point at the double-click spot.
                                if (isDoubleClick && InputHandler.IsNonDrag)
                                {
                                    InputHandler.Instance.FinishEdit();
                                    break;
                                }

                                ApplyPoint(AppManagers.MapManager.Instance.ScreenRayToWorldPosition(_input.MousePosition));
                            }
                            break;
                    }
                    break;
                case EditType.Reposition:
                    // Moves every point by the world offset the pointer covered since the previous
                    // position.
                    var moveDistanceWorld = InputHandler.WorldPositionGeo - InputHandler.PreviousWorldPosition;
                    MoveAllGeoPoints(moveDistanceWorld);
                    break;
            }
        }

        /// <summary>
        /// Adds the point and links its later edits to the edit-line visuals. The 2-position edit
        /// line set here is what the Click branch of EditUpdate checks for.
        /// </summary>
        private void ApplyPoint(Vector3 position)
        {
            var newPoint = AddPoint(position);
            newPoint.OnEditEnd += DeactivateEditLine;
            newPoint.OnGeoPointUpdate += SetVertexEditVisuals;
            newPoint.transform.localScale = Vector3.one;

            if (!GeoProjectPoints)
            {
                _editLine.gameObject.SetActive(true);
                _editLine.positionCount = 2;
            }

            OnPointApplied?.Invoke();

            Refresh();
        }

        /// <summary>
        /// Logs the undo state before any edits, except during the first drawing session.
        /// </summary>
        public void EditStart()
        {
            OnEditStart?.Invoke();
            if (!_initialDrawing)
                LogState();
        }

        public void EditEnd()
        {
            // With too few points the tool deletes itself and skips the normal finish.
            if (PointsCount < MinPointsCount)
            {
                DeleteTool();
                return;
            }

            _initialDrawing = false;

            DeactivateEditLine();
            Refresh();

            OnEditEnd?.Invoke();
            AppManagers.ToolsManager.Instance.FinishTool();
        }

        public bool CanSetToEdit()
        {
            return true;
        }

        public void LogState()
        {
            AppManagers.UndoManager.Instance.LogRevertableState(GetState());
        }

        /// <summary>
        /// Records the current points and colour, later used by undo.
        /// </summary>
        public IRevertableState GetState()
        {
            return new GeoPointsToolState(this);
        }

        private void OnNameChanged(string newName)
        {
            Label.Text = newName;
            if (SettingsPanel)
            {
                SettingsPanel.PanelName.Value = newName;
            }
        }

        /// <summary>
        /// Leaving reposition mode goes through FinishEdit, so the usual edit-end handling runs.
        /// </summary>
        public void SetRepositioningActive(bool active)
        {
            if (active)
            {
                CurrentEditType = EditType.Reposition;
                InputHandler.Instance.SetToEdit(this);
            }
            else
            {
                InputHandler.Instance.FinishEdit();
            }
        }

        /// <summary>
        /// Moves each point by the same world offset, keeping the line's shape.
        /// </summary>
        public void MoveAllGeoPoints(Vector3 moveDistanceWorld)
        {
            foreach (var geoPoint in Points)
                geoPoint.SetWorldPosition(geoPoint.WorldPosition + moveDistanceWorld);
        }

        /// <summary>
        /// Gives every call to CallNextFrameId from this tool the same key.
        /// </summary>
        private readonly Guid _dirtyGuid = Guid.NewGuid();

        private bool _initialDrawing;
        private bool _pointHovered;

        /// <summary>
        /// Screen distance that Drag mode requires between added points.
        /// </summary>
        private const float NextPointDistance = 1f;
        private Vector2 _mousePositionOnLastPoint;
        private AddPointCollider _hoveredLine;
        private Vector3 _hoveredLinePoint;

        /// <summary>
        /// Draws a three-position edit line from the previous point through the edited point to the
        /// next one. An end point of a looped line wraps to the other end. On an open line the end
        /// point stands in for its missing neighbour, so editing the first point gives first,
        /// first, second.
        /// </summary>
        public void SetVertexEditVisuals(GeoPoint geoPoint)
        {
            if (!geoPoint)
                return;
            if (!geoPoint.IsEditing)
                return;
            var index = GetGeoPointIndex(geoPoint);
            // The index guard and the two-point minimum keep the neighbour lookups inside the
            // list.
            if (index >= PointsCount || PointsCount <= 1)
                return;

            if (!GeoProjectPoints)
            {
                _editLine.gameObject.SetActive(true);
            }

            var previousPosition = Points.First() == geoPoint
                ? _line.loop
                    ? Points.Last()
                    : geoPoint
                : _points[index - 1];
            var nextPosition = Points.Last() == geoPoint
                ? _line.loop
                    ? Points.First()
                    : geoPoint
                : _points[index + 1];

            _editLine.positionCount = 3;
            _editLine.SetPosition(0, previousPosition.WorldPosition.ToVector3x0z());
            _editLine.SetPosition(1, geoPoint.WorldPosition.ToVector3x0z());
            _editLine.SetPosition(2, nextPosition.WorldPosition.ToVector3x0z());
        }

        private void DeactivateEditLine()
        {
            if (_editLine == null)
                return;
            _editLine.positionCount = 0;
            _editLine.gameObject.SetActive(false);
        }

        public void Refresh()
        {
            DirtyOrthoGraphics();
            PointUpdate();
        }

        public void DirtyOrthoGraphics()
        {
            InputHandler.Instance.CallNextFrameId(_dirtyGuid.ToString(), UpdateOrthoGraphics);
        }

        /// <summary>
        /// If the main line has been destroyed, this only unsubscribes. Otherwise lines get the
        /// base width, the edit line twice that, and colliders the edit-line width. A base of 0.5
        /// gives 0.5, then 1.0, then a collider x-scale of 3.
        /// </summary>
        private void UpdateOrthoGraphics()
        {
            if (!_line)
            {
                RemoveListeners();
                return;
            }

            var baseScale = BaseScale;
            Width = baseScale;
            _editLine.widthMultiplier = baseScale * 2;

            foreach (var point in Points)
                point.UpdateOrthoScale();

            foreach (var collider in _addPointControllers)
            {
                collider.UpdateOrtho(_editLine.widthMultiplier);
            }
        }

        /// <summary>
        /// Redraws from the current points, then notifies both the static and the per-instance
        /// listeners.
        /// </summary>
        public void PointUpdate()
        {
            if (!GeoProjectPoints)
            {
                _line.positionCount = PointsCount;
                _line.SetPositions(GetPointsVector3().ToArray());
            }
            else
            {
                // In projected mode DrawPath rebuilds the line set from the pool and the geo
                // positions, not from a single renderer.
                RulerExtensions.DrawPath(Points.Select(pt => pt.GeoPosition).ToArray(), _linePool, _activeLines);
            }
            OnChanged?.Invoke(this);
            OnAnyPointChange?.Invoke();
        }

        /// <summary>
        /// Does nothing while a point is hovered or no segment is. Otherwise the new point goes in
        /// at the index of the segment's end point, so hovering 2-3 inserts at index 3, and the
        /// closing segment inserts at 0.
        /// </summary>
        private void OnMouseClick()
        {
            if (_hoveredLine == null || _pointHovered)
                return;
            var position = GetIndex(_hoveredLine.EndPoint);
            InsertPoint(_hoveredLinePoint, position);
            DirtyOrthoGraphics();
        }

        private void PointHoverEnter()
        {
            _pointHovered = true;
            _editIndicator.HideIndicator();
        }

        private void PointHoverExit()
        {
            _pointHovered = false;
        }
        /// <summary>
        /// A hovered point takes priority, so the add indicator is hidden and the segment is not
        /// recorded.
        /// </summary>
        private void OnLineHovered(AddPointCollider lineCollider, Vector3 worldPosition)
        {
            if (_pointHovered)
            {
                _editIndicator.HideIndicator();
                return;
            }

            _hoveredLine = lineCollider;
            _hoveredLinePoint = worldPosition;
            // Places the add indicator on screen at the closest point on the segment.
            _editIndicator.RectTr.position = _mapCamera.WorldToScreenPoint(worldPosition);
            _editIndicator.SetIndicator(ToolEditIndicator.IndicatorType.Add);
        }

        private void OnLineHoverExit()
        {
            _hoveredLine = null;
            _editIndicator.HideIndicator();
        }

        /// <summary>
        /// Changes the colour and notifies listeners, unlike setting LineColor directly.
        /// </summary>
        public void SetLineColor(Color color)
        {
            LineColor = color;
            OnChanged?.Invoke(this);
        }

        /// <summary>
        /// Does nothing when no input handler instance exists.
        /// </summary>
        public void RemoveListeners()
        {
            if (InputHandler.Instance)
            {
                CameraManager.Instance.OnZoomChanged -= DirtyOrthoGraphics;
                InputHandler.OnMapClick -= OnMouseClick;
            }
        }

        /// <summary>
        /// Invisible hover target laid along one segment. It follows both end points through
        /// OnPositionUpdate and must be disposed to drop those subscriptions and destroy its
        /// object.
        /// </summary>
        internal class AddPointCollider: IDisposable
        {
            public readonly GeoPoint StartPoint;
            public readonly GeoPoint EndPoint;
            private ColliderMouseActionController _collider;
            public Action<Vector3> OnHover;
            public Action OnHoverExit;
            private float _width;

            public AddPointCollider(GeoPoint start, GeoPoint end, Transform colliderParent)
            {
                _collider = new GameObject("collider").AddComponent<ColliderMouseActionController>();
                _collider.transform.SetParent(colliderParent);
                StartPoint = start;
                EndPoint = end;
                _collider.OnHover = () => OnHover?.Invoke(GetClosestPoint());
                _collider.OnHoverExit = () => OnHoverExit.Invoke();

                start.OnPositionUpdate += RefreshCollider;
                end.OnPositionUpdate += RefreshCollider;
                RefreshCollider();
            }

            /// <summary>
            /// Turns from the start point toward the end point, moves to the midpoint and stretches
            /// z to the segment length, so (0,0,0) to (4,0,0) gives a collider at (2,0,0) with
            /// z-scale 4.
            /// </summary>
            private void RefreshCollider()
            {
                var tr = _collider.transform;
                tr.position = StartPoint.WorldPosition;
                tr.LookAt(EndPoint.WorldPosition);
                tr.position = StartPoint.WorldPosition.Center(EndPoint.WorldPosition);
                tr.localScale = new Vector3(1, 1, Vector3.Distance(StartPoint.WorldPosition, EndPoint.WorldPosition));
                // Setting the scale above reset the width, so the stored width is applied again;
                // it is 0 until UpdateOrtho is first called.
                UpdateOrtho(_width);
            }

            public void UpdateOrtho(float width)
            {
                _width = width;
                var localScale = _collider.transform.localScale;
                // Width is three times the given value, height is 0 and the length along z is
                // kept.
                _collider.transform.localScale = new Vector3(width * 3, 0, localScale.z);
            }

            /// <summary>
            /// Projects the pointer onto the line through both points without clamping to the
            /// segment. Start (0,0,0), end (4,0,0) and pointer (1,0,2) give d = 1 and a result of
            /// (1,0,0). For a zero-length segment Normalize gives a zero vector and the result is
            /// the start point.
            /// </summary>
            private Vector3 GetClosestPoint()
            {
                var point = InputHandler.WorldPositionGeo;
                var lineVec = EndPoint.WorldPosition - StartPoint.WorldPosition;
                lineVec.Normalize();

                var d = Vector3.Dot(point - StartPoint.WorldPosition, lineVec);

                return StartPoint.WorldPosition + lineVec * d;
            }

            public void Dispose()
            {
                StartPoint.OnPositionUpdate -= RefreshCollider;
                EndPoint.OnPositionUpdate -= RefreshCollider;
                Destroy(_collider.gameObject);
            }
        }

        public enum DrawType
        {
            Drag,
            Click
        }

        public enum EditType
        {
            AddPoints,
            Reposition
        }
    }

    /// <summary>
    /// Undo snapshot of a line tool's point positions and line colour.
    /// </summary>
    internal class GeoPointsToolState : IRevertableState
    {
        private readonly LineToolObjectBase _toolObject;
        private readonly string _name;
        private readonly List<Vector3> _points;
        private readonly Color _outlineColor;

        public IRevertableObject RevertableObject => _toolObject;

        public GeoPointsToolState(LineToolObjectBase toolObject)
        {
            _toolObject = toolObject;
            _points = toolObject.GetPointsVector3(false);
            _outlineColor = _toolObject.LineColor;
        }

        /// <summary>
        /// Captures the current state before restoring this one and returns it, so undo and redo
        /// can swap states back and forth.
        /// </summary>
        public IRevertableState SetState()
        {
            var stateNow = RevertableObject.GetState();

            _toolObject.SetPoints(_points);
            _toolObject.SetLineColor(_outlineColor);

            return stateNow;
        }

        public bool CancelState()
        {
            // Cancelled once the tool object has been destroyed.
            return !_toolObject;
        }
    }
}
