/*
 * A Unity map tool that measures a polyline, with a distance label on each segment and a label for
 * the total. Init hooks the tool to zoom, point and edit events, and replays any saved positions
 * through AddPoint and NewSectionLabel. Segment distances are kept in _distances, next to the
 * label list _labels. Changing the unit recomputes all label text, while zoom changes only rescale
 * the labels. When the ruler is destroyed, its labels, its settings panel and the zoom
 * subscription are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Models.ApplicationSettings.Tools;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.SettingsPanels;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using GeoJSON.Net.Geometry;
using Mapbox.Utils;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.MapTools
{
    [RequireComponent(typeof(LineRenderer))]
    public class RulerToolObject : LineToolObjectBase
    {
        /// <summary>
        /// Holds the section labels in creation order and, once InitFinalLabel has run, the total
        /// label.
        /// </summary>
        private readonly List<TMP_Text> _labels = new List<TMP_Text>();
        /// <summary>
        /// Holds the rounded distance of each segment at the index of the segment's first point;
        /// their sum is the total that is shown.
        /// </summary>
        private readonly List<double> _distances = new List<double>();

        /// <summary>
        /// Set by casting a dropdown index to the enum; until then it is the enum's zero value.
        /// </summary>
        private RulerExtensions.Units _currentUnit;
        private TMP_Text _totalLengthLabel;
        private TMP_Dropdown _unitsDropdown;

        protected override int MinPointsCount { get => 2; }
        protected override bool GeoProjectPoints { get => true; }

        public override ToolType ToolType => ToolType.LinearRuler;

        public RulerToolObject Init(LinearRulerData data = null)
        {
            InitBase();

            Name.Value = data?.Name ?? "New Ruler";

            // Init settings panel
            SetSettingsPanel();
            SettingsPanel.HideSaveButton();

            // Events
            CameraManager.Instance.OnZoomChanged += UpdateLineOrthoGraphics;
            OnPointUpdate += UpdateLineGeoPoints;
            OnPointApplied += NewSectionLabel;
            OnEditStart += StartEdit;
            OnEditEnd += EndEdit;
            OnDestroying += OnDestroyCleanup;

            // Data
            if (data != null)
            {
                
                foreach (Vector2d point in data.Positions)
                {
                    AddPoint(point);
                    
                    // Points equal to the first position get no section label, so three distinct
                    // positions give two section labels.
                    if(data.Positions[0] == point)
                        continue;
                    
                    NewSectionLabel();
                }
                
                // The total label is made after all section labels, which puts it last in _labels;
                // UpdateLineGeoPoints relies on that order.
                InitFinalLabel();
                DirtyOrthoGraphics();
            }
            
            OnSetTheme += SetTheme;
            SetTheme(ApplicationSettings.Theme);

            return this;
        }

        private void SetTheme(ITheme theme)
        {
            LineMaterial = MaterialFactory.UnlitColor(AppManagers.ToolsManager.BaseLineColor);
            
            foreach (TextMeshPro label in _labels)
            {
                label.color = theme.MapStyle.LabelColor;
                label.font = theme.MapStyle.BoldLabelFont;
            }

            if (_unitsDropdown)
                _unitsDropdown.StyleDropdown(theme.UiStyle, DropdownStyle.Regular);
        }

        private void SetSettingsPanel()
        {
            // Only one panel is made per ruler. EndEdit also calls this method, and without the
            // guard it would add a second dropdown.
            if (SettingsPanel)
                return;

            SettingsPanel = new GameObject("Ruler settings").AddComponent<ToolSettingsPanel>();
            SettingsPanel.InitSettingsPanel(this, SettingsOpened);
            SettingsPanel.transform.position = UnityEngine.Input.mousePosition;


            // Custom fields

            LabeledElement elem = Instantiate(AppManagers.UiManager.Instance.UiContainer.LabeledDropdownTmp, SettingsPanel.Content);
            _unitsDropdown = elem.DropdownTmp;
            elem.Label = "Units";
            elem.RectTr().SetLayoutElement(minHeight: 40, preferredHeight: 40);

            // The options follow the order of Enum.GetNames, and SetUnit casts the chosen index
            // straight back to the enum, so the two must stay in step.
            _unitsDropdown.SetOptions(System.Enum.GetNames(typeof(RulerExtensions.Units)));
            _unitsDropdown.onValueChanged.AddListener(SetUnit);
            elem.transform.SetSiblingIndex(2);

            SettingsPanel.AddGeoPointsLayout();
        }

        private void SettingsOpened(bool open = true)
        {
        }

        public void SetUnit(int unitIndex)
        {
            _currentUnit = (RulerExtensions.Units) unitIndex;
            // Stored distances stay unconverted and only the label text is converted, so
            // refreshing the labels is enough to show the new unit.
            UpdateLineGeoPoints();
        }

        private void StartEdit()
        {
        }

        private void EndEdit()
        {
            InitFinalLabel();
            UpdateLineOrthoGraphics();
            
            if(!SettingsPanel)
                SetSettingsPanel();
        }

        private void InitFinalLabel()
        {
            if(_totalLengthLabel)
                return;
            
            _totalLengthLabel = AppManagers.ToolsManager.NewLabel(transform.gameObject, Vector3.zero, "");
            // Top when the last point is higher in world y than the one before it, Bottom
            // otherwise, and Top when there are no points.
            _totalLengthLabel.alignment = PointsCount > 0 ? Points.Last().WorldPosition.y > _points[PointsCount - 2].WorldPosition.y ? TextAlignmentOptions.Top : TextAlignmentOptions.Bottom : TextAlignmentOptions.Top;

            _labels.Add(_totalLengthLabel);

            UpdateTotalLabel();
        }

        private void NewSectionLabel()
        {
            // A section needs two ends, so the first point adds no label.
            if (PointsCount <= 1)
                return;
            
            TextMeshPro label = AppManagers.ToolsManager.NewLabel(transform.gameObject, Vector3.zero, "");
            label.transform.ResetLocalPositionY();
            label.alignment = TextAlignmentOptions.Top;

            _labels.Add(label);
            // Reserves a slot for the new segment, which SetSectionLabel fills by the first
            // point's index; with three points, the segment from point 1 to point 2 writes
            // _distances[1].
            _distances.Add(0);

            SetSectionLabel(_points[PointsCount - 2], _points[PointsCount - 1], label);
        }

        private void SetSectionLabel(GeoPoint vert1, GeoPoint vert2, TMP_Text label)
        {
            // Rounded to a whole number before it is stored, so 1234.6 becomes 1235, and the total
            // is a sum of rounded sections.
            double dist = Math.Round(GetDistance(vert1, vert2));

            _distances[GetGeoPointIndex(vert1)] = dist;

            Vector2d mid = RulerExtensions.GetMidPoint(vert1.GeoPosition, vert2.GeoPosition);
            Vector3 midWorld = AppManagers.MapManager.Instance.GeoToWorldPosition(mid);

            label.transform.position = midWorld;
            label.transform.ResetLocalPositionY();

            // Conversion is only for display: three decimals followed by the short unit name.
            double d = RulerExtensions.ConvertTo(dist, _currentUnit);
            label.text = $"{Math.Round(d, 3)} {RulerExtensions.UnitNameShort[_currentUnit]}";

            // Aiming at the end with the larger world x gives the label the same orientation
            // whichever way the segment was drawn.
            Vector3 rightEnd = vert1.WorldPosition.x < vert2.WorldPosition.x ? vert2.WorldPosition : vert1.WorldPosition;

            label.transform.LookAt(rightEnd, Vector3.forward);
            // Shifts the label by BaseScale along its local up axis, turns it 90 degrees about y,
            // and sets its size to twice BaseScale, which matches UpdateLineOrthoGraphics.
            label.transform.Translate(Vector3.up * BaseScale, Space.Self);
            label.transform.Rotate(new Vector3(0, -90, 0));
            label.transform.localScale = Vector3.one * BaseScale * 2;
            label.transform.ResetLocalPositionY();
        }

        // TOTAL LENGTH / UPDATE GEO POINT

        private void UpdateTotalLabel()
        {
            if (!_totalLengthLabel)
                return;

            // Converts the sum of the stored section distances and puts the label at the last
            // point.
            var d = RulerExtensions.ConvertTo(_distances.Sum(), _currentUnit);
            var dd = RulerExtensions.GetGeoDistance(Points.First().GeoPosition, Points.Last().GeoPosition);
            _totalLengthLabel.text = $"Total: {Math.Round(d, 3)} {RulerExtensions.UnitNameShort[_currentUnit]}";
            _totalLengthLabel.transform.position = Points.Last().WorldPosition;
            _totalLengthLabel.transform.ResetLocalPositionY();
        }

        // Line styling 
        
        public void UpdateLineOrthoGraphics()
        {
            // Runs on each zoom change and resets every label, the total included, to twice
            // BaseScale.
            foreach (TMP_Text label in _labels)
                label.transform.localScale = Vector3.one * BaseScale * 2;
        }

        /// <summary>
        /// Runs on point updates and unit changes. It measures each section again from the current
        /// points, then refreshes the total.
        /// </summary>
        public void UpdateLineGeoPoints()
        {
            // Stops one short when the total label exists, because it is the last label in _labels.
            for (var i = 0; i < (_totalLengthLabel ? _labels.Count - 1 : _labels.Count); i++)
                SetSectionLabel(_points[i], _points[i + 1], _labels[i]);

            UpdateTotalLabel();
        }
        
        public override IGeometryObject GetGeometry()
        {
            var positions = new List<IPosition>();
            IEnumerable<Vector2d> geoPositions = Points.Select(p => p.GeoPosition);
            foreach (var position in geoPositions)
            {
                IPosition pos = new Position(position.x, position.y);
                positions.Add(pos);
            }

            // Appends the first position if it differs from the last one, so points A, B, C are
            // exported as A, B, C, A.
            if (!positions.First().Equals(positions.Last()))
            {
                IPosition first = positions.First();
                positions.Add(first);
            }

            return new LineString(positions);
        }

        public override Dictionary<string, object> GetCustomProperties()
        {
            return null;
        }

        private void OnDestroyCleanup()
        {
            foreach (TMP_Text label in _labels)
                Destroy(label.gameObject);

            if (SettingsPanel)
                Destroy(SettingsPanel.gameObject);

            // Checks that CameraManager still exists before unsubscribing, since it may already
            // have been destroyed during teardown.
            if(CameraManager.Instance)
                CameraManager.Instance.OnZoomChanged -= UpdateLineOrthoGraphics;
        }
    }
}
