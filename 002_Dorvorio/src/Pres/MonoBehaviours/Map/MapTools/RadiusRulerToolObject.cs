/*
 * A map tool that draws one or more circles around a GeoPoint centre, using one pooled
 * GeoRadiusObject per radius, with labels for the first circle's radius and area. Update hit-tests
 * the circles against the mouse. Pressing on a circle grabs it and hands the tool to the
 * InputHandler, which then drives EditStart, EditUpdate and EditEnd while the grabbed radius
 * follows the cursor. Zoom and position changes rescale the point, circles, labels and dotted edit
 * lines through UpdateGraphics. RadiusRulerState snapshots provide undo, and the tool exports as a
 * GeoJSON point plus a JSON array of radii.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Dorvorio.Undoables;
using Mapbox.Utils;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using Camera = UnityEngine.Camera;

namespace Dorvorio.Pres.MonoBehaviours.Map.MapTools
{
    public class RadiusRulerToolObject : ToolObject, IEditable
    {
        public override ToolType ToolType => ToolType.RadiusRuler;

        /// <summary>
        /// Yields 0.02 × the map camera's orthographic size, e.g. 10 at size 500. It sets the edit
        /// line width and the label size and offset.
        /// </summary>
        private readonly BaseOrthoScale _orthoScaler = new(0.02f);

        private bool _isEditable = true;

        internal GeoPoint _geoPoint;

        private readonly List<GeoRadiusObject> _segments = new();
        private Pool<GeoRadiusObject> _radiusPool;

        private TMP_Text _label;
        private TMP_Text _areaLabel;
        private Pool<LineRenderer> _editLinePool;
        private readonly List<LineRenderer> _editLines = new();
        /// <summary>
        /// True between EditStart and EditEnd; Update skips hover detection during that time.
        /// </summary>
        private bool _isEditing;
        /// <summary>
        /// Whether the dotted line from the centre to the cursor is drawn while a radius is edited.
        /// </summary>
        private bool _showRadiusLine = true;

        private float BaseScale => _orthoScaler.Value;

        public Vector3 WorldPosition
        {
            get => _geoPoint.WorldPosition;
            set => _geoPoint.SetWorldPosition(value);
        }

        public Vector2d GeoPosition
        {
            get => _geoPoint.GeoPosition;
            set => _geoPoint.SetGeoPosition(value);
        }

        /// <summary>
        /// Created on first use. New segments become children at the tool's local origin; taken
        /// segments are activated, and returned ones are hidden and cleared.
        /// </summary>
        private Pool<GeoRadiusObject> RadiusObjectPool => _radiusPool ??= new(
            () =>
            {
                var go = new GameObject("Radius segment");
                var component = go.AddComponent<GeoRadiusObject>().InitBase();
                component.transform.SetParent(transform);
                component.transform.localPosition = Vector3.zero;
                return component;
            },
            i =>
            {
                i.gameObject.SetActive(true);
            },
            i =>
            {
                i.gameObject.SetActive(false);
                i.Clear();
            }
        );

        public IEnumerable<double> SegmentRadiuses => _segments.Select(s => s.Radius.Value);
        private GeoRadiusObject _hoveredSegment;
        private GeoRadiusObject _grabbedSegment;
        /// <summary>
        /// Idle pooled lines plus the ones in use, or only the in-use list before the pool exists.
        /// </summary>
        private IEnumerable<LineRenderer> AllEditLines => _editLinePool?.GetAllPooled().Union(_editLines) ?? _editLines;

        /// <summary>
        /// With editable false the circles cannot be hovered or grabbed until SetEdiatble(true);
        /// with showRadiusLine false no guide line is drawn while editing.
        /// </summary>
        public RadiusRulerToolObject Init(bool drawingRadius = false, bool showPoint = true, bool editable = true, bool showRadiusLine = true)
        {
            // The GeoPoint is added first because SetEdiatble and SetRadiusSegments below read it.
            _geoPoint = gameObject.AddComponent<GeoPoint>().Init(showPoint);
            _showRadiusLine = showRadiusLine;
            if (!editable) SetEdiatble(false);

            // Starts with a single segment of radius 0.
            SetRadiusSegments(new double[1]);

            Name.Value = "Radius ruler";
            
            transform.ResetLocalPositionY();
            
            // The edit line pool exists only from here on. The UpdateGraphics run inside
            // SetRadiusSegments above therefore skipped the edit lines, and RefreshLabel returned
            // early because no label existed yet.
            _editLinePool = new(() => AppManagers.ToolsManager.InitLineRenderer(
                    new GameObject("LineRenderer_edit").AddComponent<LineRenderer>(), transform,
                    AppManagers.LineRendererMaterialType.Dotted),
                i =>
                {
                    i.gameObject.SetActive(true);
                }, i =>
                {
                    i.gameObject.SetActive(false);
                });

            // The radius label sits above the centre and the area label below it, offset by the
            // current BaseScale.
            _label = AppManagers.ToolsManager.NewLabel(gameObject, Vector3.up * BaseScale, "R: 0km");
            _label.alignment = TextAlignmentOptions.Top;
            _label.transform.localScale = Vector3.one;
            _label.transform.ResetLocalPositionY();
            
            _areaLabel = AppManagers.ToolsManager.NewLabel(gameObject, Vector3.down * BaseScale, "A: 0km²");
            _areaLabel.alignment = TextAlignmentOptions.Bottom;
            _areaLabel.transform.localScale = Vector3.one;
            _areaLabel.transform.ResetLocalPositionY();

            // Enters edit mode at once with the first circle grabbed, so the new radius follows
            // the mouse.
            if (drawingRadius)
            {
                _grabbedSegment = _segments[0];
                InputHandler.Instance.SetToEdit(this);
            }

            _geoPoint.OnPositionUpdate += (PositionUpdated);
            // Unsubscribed again in ResetVertex.
            CameraManager.Instance.OnZoomChanged += UpdateGraphics;
            UpdateGraphics();
            
            _geoPoint.OnSetTheme += SetTheme;
            SetTheme(ApplicationSettings.Theme);

            return this;
        }

        public void SetTheme(ITheme theme)
        {
            _label.color = theme.UiStyle.UiMainFontColor;
            _label.font = theme.MapStyle.BoldLabelFont;
            _areaLabel.color = theme.UiStyle.UiMainFontColor;
            _areaLabel.font = theme.MapStyle.BoldLabelFont;

            foreach (var segment in _segments)
            {
                segment.SetTheme(theme.UiStyle);
            }
            
            // Both idle and in-use edit lines are recoloured.
            foreach(var editLine in AllEditLines)
            {
                editLine.SetColor(AppManagers.ToolsManager.EditLineColor);
            }
        }

        public void EditStart()
        {
            _isEditing = true;
            // The snapshot is logged before any radius changes, so undo returns to the values from
            // before the edit.
            AppManagers.UndoManager.Instance.LogRevertableState(new RadiusRulerState(this));

            // When editing began without a grab from hovering, the first circle is edited.
            if (_grabbedSegment == null)
            {
                _grabbedSegment = _segments[0];
            }
        }

        public void EditEnd()
        {
            _isEditing = false;
            _grabbedSegment?.SetIsEditing(false);
            _grabbedSegment = null;
            // All in-use edit lines go back to the pool and the list is emptied.
            _editLines.ReturnToPoolAndClear(_editLinePool);
        }

        public void EditUpdate()
        {
            // On every frame of the edit, the grabbed radius becomes the geo distance from the
            // centre to the cursor. Releasing the left button ends the edit through the
            // InputHandler.
            _grabbedSegment.Radius.Value = GetMouseToCenterDistance();
            TryUpdateEditLine();
            if (InputHandler.Input.MouseLeft.IsJustReleased)
            {
                InputHandler.Instance.FinishEdit();
            }
        }

        public void Update()
        {
            // No hover or grab happens while the tool is not editable, or while this tool or its
            // point is being edited.
            if (!_isEditable) return;
            if (_isEditing || _geoPoint.IsEditing) return;
            
            _hoveredSegment = null;

            // When the mouse is off the map, every hover highlight is cleared.
            if (InputHandler.MouseSpace != InputHandler.Space.OverMap)
            {
                foreach (var segment in _segments)
                {
                    segment.SetHovered(false);
                }
                return;
            }

            // Each circle's hover flag is set. If several circles are hovered, the last one in the
            // list becomes the grab candidate.
            foreach (var segment in _segments)
            {
                var isHoveringSegment = HoversRadius(segment.Radius);
                segment.SetHovered(isHoveringSegment);

                if (isHoveringSegment)
                {
                    _hoveredSegment = segment;
                }
            }

            // A press on a hovered circle grabs it and switches the InputHandler to editing this
            // tool.
            if (_hoveredSegment && InputHandler.Input.MouseLeft.IsJustPressed)
            {
                _grabbedSegment = _hoveredSegment;
                InputHandler.Instance.SetToEdit(this);
            }
        }

        /// <summary>
        /// The gap between the cursor's distance and the radius is turned into a world length and
        /// projected to the screen; under 10 pixels counts as a hit. Example: a gap that spans 6
        /// pixels at the current zoom hovers the circle, while 12 pixels does not.
        /// </summary>
        private bool HoversRadius(double radius)
        {
            var units = RulerExtensions.GeoToWorldLength(GetMouseToCenterDistance() - radius, GeoPosition);
            var cam = CameraManager.Instance.MapCamera.Camera;

            if (Mathf.Abs(Vector2.Distance(
                    cam.WorldToScreenPoint(Vector3.zero),
                    cam.WorldToScreenPoint(Vector3.right * units))) < 10)
            {
                return true;
            }

            return false;
        }

        private double GetMouseToCenterDistance() =>
            RulerExtensions.GetGeoDistance(GeoPosition, InputHandler.MousePositionLatLong);

        public void SetRadiusSegments(IEnumerable<double> radiuses)
        {
            // Reuses the input when it is already an array.
            var radArray = radiuses as double[] ?? radiuses.ToArray();
            int targetCount = radArray.Length;

            // Toss up visual segments to match the radiuses input
            if (_segments.Count != targetCount)
            {
                // Segments are rebuilt only when the count changes. Input of the same length
                // reuses the existing objects and only overwrites their radii.
                _segments.ReturnToPoolAndClear(RadiusObjectPool);

                for (int i = 0; i < targetCount; i++)
                {
                    _segments.Add(RadiusObjectPool.Get());
                }
            }

            // Assing radiuses to segments
            for (int i = 0; i < radArray.Length; i++)
            {
                var radius = radArray[i];
                var segment = _segments[i];
                segment.Radius.Value = radius;

                // Clearing events before subscribing keeps RefreshLabel from being attached twice
                // when a segment is reused.
                segment.ClearEvents();
                segment.Radius.OnValueChanged += RefreshLabel;
            }

            // Ends by moving every segment to the centre and refreshing the graphics.
            PositionUpdated();
        }

        private void PositionUpdated()
        {
            foreach (var segment in _segments)
            {
                segment.Position.Value = GeoPosition;
            }

            UpdateGraphics();
        }

        private void UpdateGraphics()
        {
            // Rescales the point, the edit lines and the circles for the current zoom, then
            // updates the labels.
            _geoPoint.UpdateOrthoScale();
            TryUpdateEditLine();
            foreach (var segment in _segments)
            {
                segment.UpdateOrthoScale();
            }

            RefreshLabel();
        }

        private void TryUpdateEditLine()
        {
            // Nothing is sized before Init has built the pool.
            if (_editLinePool == null) return;
            foreach (var line in AllEditLines)
            {
                line.widthMultiplier = BaseScale;
                // Texture tiling is the inverse of the width, e.g. 0.1 at width 10, so the dots
                // scale with the line.
                line.material.mainTextureScale = new(1 / line.widthMultiplier, 1);
            }

            // While editing, a dotted path is drawn from the centre to the cursor unless the guide
            // line is turned off.
            if (_isEditing && _showRadiusLine)
            {
                RulerExtensions.DrawPath(new[] { GeoPosition, InputHandler.MousePositionLatLong },
                    _editLinePool, _editLines);
            }
        }

        private void RefreshLabel()
        {
            // Does nothing until the radius label exists and is active.
            if (!_label || !_label.gameObject.activeSelf) return;

            var firstSegment = _segments.FirstOrDefault();
            // Only the first circle is reported; with no segments the radius is 0.
            double radius = firstSegment?.Radius.Value ?? 0;

            _label.text = $"R: {System.Math.Round(radius, 2)} km";
            _label.transform.localScale = Vector3.one * BaseScale;

            if (_areaLabel != null && _areaLabel.gameObject.activeSelf)
            {
                // Area is πr², e.g. r = 2 gives A: 12.57 km². Both labels rescale with zoom.
                double area = System.Math.PI * System.Math.Pow(radius, 2);
                _areaLabel.text = $"A: {System.Math.Round(area, 2)} km²";
                _areaLabel.transform.localScale = Vector3.one * BaseScale;
            }
        }

        public void SetEdiatble(bool isEditable)
        {
            _isEditable = isEditable;
            // The centre point gets the same flag.
            _geoPoint.SetIsEditable(isEditable);
        }

        public bool CanSetToEdit() => true;

        public void ResetVertex()
        {
            // During teardown, with the InputHandler or map manager already gone, nothing further
            // is done.
            if (!InputHandler.Instance || !AppManagers.MapManager.Instance) return;
            CameraManager.Instance.OnZoomChanged -= UpdateGraphics;
            // After the zoom subscription is dropped, the centre point is moved to geo zero.
            _geoPoint.SetGeoPosition(Vector2d.zero);
        }

        public override GeoJSON.Net.Geometry.IGeometryObject GetGeometry() =>
            new GeoJSON.Net.Geometry.Point(
                new GeoJSON.Net.Geometry.Position(_geoPoint.GeoPosition.x, _geoPoint.GeoPosition.y));

        public override Dictionary<string, object> GetCustomProperties()
        {
            // Radii are stored as one JSON string under RadiusSegments, e.g. "[1.0,2.5]".
            var radiusSegments = JsonConvert.SerializeObject(SegmentRadiuses.ToArray());
            return
                new Dictionary<string, object>
                {
                    { "RadiusSegments", radiusSegments }
                };
        }

        /// <summary>
        /// Destruction runs ResetVertex, which drops the zoom subscription.
        /// </summary>
        public void OnDestroy() => ResetVertex();
    }
}
