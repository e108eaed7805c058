/*
 * A polygon drawing tool on the map. The line-tool base holds the vertices and draws the outline
 * as a closed loop, and a child mesh is re-triangulated from the vertices whenever a point moves
 * or the point list changes. Init can load the first ring of an existing polygon map object;
 * renames and SaveGeometryToMapObject then write back to that object. GetGeometry turns the
 * vertices into a closed GeoJSON polygon, and PolygonToolState snapshots the fill material for
 * undo.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Undoables;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.MapTools
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer), typeof(LineRenderer))]
    public class PolygonToolObject : LineToolObjectBase, IPolygonTool
    {
        private MeshObject _meshObject;

        /// <summary>
        /// Null until Init has created the mesh object, so FillColor and GetPolygonState need Init
        /// to have run first.
        /// </summary>
        internal MeshRenderer MeshRenderer => _meshObject?.GetComponent<MeshRenderer>();

        public override ToolType ToolType => ToolType.Polygon;
        protected override int MinPointsCount => 3;
        public string LayerName => Layer.Name;
        public string ToolName => Name.Value;
        public Vector3[] ToolPoints => GetPointsVector3().ToArray();
        public Color FillColor => MeshRenderer.material.color;
        public Color OutlineColor => LineColor;
        public DataType DataType;
        public AbstractPolygonMapObject PolygonMapObject { get; private set; }

        public PolygonToolObject Init(AbstractPolygonMapObject polygonMapObject = null)
        {
            InitBase();
            PolygonMapObject = polygonMapObject;
            HideNewPoints = false;
            Name.Value = polygonMapObject?.Name ?? "New polygon";
            Label?.gameObject.SetActive(false);
            LineCount = 1;

            // UpdateMesh writes into this mesh object, so it has to exist before the handlers
            // below are attached.
            _meshObject = VisualizerFactory.GetMeshObject(transform);
            MeshRenderer.material = MaterialFactory.UnlitColor(AppManagers.ToolsManager.EditLineColor);
            LineMaterial = MaterialFactory.UnlitColor(AppManagers.ToolsManager.BaseLineColor);
            LoopLine = true;

            OnPointUpdate += UpdateMesh;
            OnPointsCollectionChanged += UpdateMesh;
            
            if (polygonMapObject != null)
            {
                // Name changes are mirrored to the map object only when one was given.
                Name.OnChanged += (AssignName);
                var polyPoints = polygonMapObject.Polygons[0].Vertices as Mapbox.Utils.Vector2d[];

                // An edited closed ring drops its repeated last vertex, so the looped line
                // does not draw a zero-length edge.
                var loopedPoly = ToolType switch
                {
                    _ when polyPoints.FirstOrDefault().Equals(polyPoints.LastOrDefault()) => polyPoints
                        .Select(p => p.Reverse()).Take(polyPoints.Length - 1),
                    _ => polyPoints.Select(p => p.Reverse())
                };

                // Loaded vertices pass through Reverse before they become tool points, and the
                // mesh is then rebuilt once directly.
                SetPoints(loopedPoly.ToList());
                DirtyOrthoGraphics();
                UpdateMesh();
            }
            // These are assignments, not +=, so they replace any edit callbacks set earlier.
            OnEditStart = StartEdit;
            OnEditEnd = EndEdit;
            return this;
        }

        private void AssignName(string newName)
        {
            PolygonMapObject.Name.Value = newName;
        }

        private void StartEdit()
        {
            // While points are being appended the loop is opened, so the outline does not close
            // back to the first vertex until EndEdit.
            if (CurrentEditType == EditType.AddPoints)
            {
                LoopLine = false;
            }
        }

        private void EndEdit()
        {
            LoopLine = true;
        }

        public IRevertableState GetPolygonState() => new PolygonToolState(this);

        private void UpdateMesh()
        {
            // Triangulates the vertices' 2D positions with an empty hole list.
            _meshObject.MeshData = PolygonGeneration.GenerateMeshDataWithHoles(GetPointsVector2().ToArray(), new());
        }

        public override GeoJSON.Net.Geometry.IGeometryObject GetGeometry()
        {
            var positions = new List<GeoJSON.Net.Geometry.IPosition>();
            foreach (var point in Points.Select(p => p.GeoPosition))
            {
                GeoJSON.Net.Geometry.IPosition p = new GeoJSON.Net.Geometry.Position(point.x, point.y);
                positions.Add(p);
            }

            // GeoJSON polygon rings must end with their first position, so the first position is
            // appended when the ring is open. A list that is already closed is left as it is.
            if (!positions.First().Equals(positions.Last()))
            {
                var initialPosition = positions.First();
                positions.Add(initialPosition);
            }

            return new GeoJSON.Net.Geometry.Polygon(
                new List<GeoJSON.Net.Geometry.LineString> { new(positions) });
        }

        public override Dictionary<string, object> GetCustomProperties()
        {
            // Returns null, the default value for a dictionary.
            return default;
        }

        public void SaveGeometryToMapObject()
        {
            // Needs a map object from Init; without one PolygonMapObject is null.
            PolygonMapObject.UpdateGeometry(GetGeometry());
        }
    }

    /// <summary>
    /// Undo snapshot that holds only the fill material captured when it was created.
    /// </summary>
    internal class PolygonToolState : IRevertableState
    {
        private readonly PolygonToolObject _polygonToolObject;
        private readonly Material _fillMaterial;
        public IRevertableObject RevertableObject => _polygonToolObject;

        public PolygonToolState(PolygonToolObject polygonToolObject)
        {
            _polygonToolObject = polygonToolObject;
            _fillMaterial = polygonToolObject.MeshRenderer.material;
        }

        public IRevertableState SetState()
        {
            // The current state is captured before the material is swapped back, so it can be
            // returned as the inverse step.
            var current = _polygonToolObject.GetPolygonState();
            _polygonToolObject.MeshRenderer.material = _fillMaterial;
            return current;
        }

        public bool CancelState()
        {
            // True once the tool object has been destroyed, through Unity's overloaded bool check.
            return !_polygonToolObject;
        }
    }
}
