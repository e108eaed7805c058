/*
 * Base map object for polygon features. Polygons are parsed from the feature geometry, and fill
 * meshes and outline lines are built from them when first read. When the geometry changes, the
 * polygons are parsed again, only the caches that already exist are rebuilt, and OnMeshDataCreated
 * notifies listeners.
 */
using Dorvorio.Core.Managers;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.Utils;
using GeoJSON.Net.Feature;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.GeoJson.Models
{
    public abstract class AbstractPolygonMapObject : MapObject, IPolygonModel
    {
        private MeshData[] _geoMeshData;
        public LatLonPolygon[] Polygons { get; private set; }
        
        private Line[] _lines;

        public float LineWidth { get; } = 3;
        public bool LoopLine { get; } = true;
        protected AbstractPolygonMapObject(Feature f, SubLayer layer) : base(f, layer)
        {
            Polygons = LatLonPolygon.FromGeometry(f.Geometry);
            OnGeometryUpdated += GenerateGeometryData;
        }

        /// <summary>
        /// Caches that have never been read stay null, so they are still built lazily later; only
        /// those already in use are rebuilt right away.
        /// </summary>
        private void GenerateGeometryData()
        {
            Polygons = LatLonPolygon.FromGeometry(Feature.Geometry);

            if (_geoMeshData != null)
            {
                _geoMeshData = MeshData.Create(Polygons);
            }

            if (_lines != null)
            {
                _lines = Line.Create(Polygons);
            }
            OnMeshDataCreated?.Invoke();
        }

        public MeshData[] GeoMeshData => _geoMeshData ??= MeshData.Create(Polygons);

        public Line[] LineData => _lines ??= Line.Create(Polygons);

        /// <summary>
        /// Entering edit mode deactivates the object and leaving it reactivates it, because the
        /// flag is set to the inverse of edit.
        /// </summary>
        public void SetToEditMode(bool edit)
        {
            IsActiveByEditMode.Value = !edit;
        }
        
        /// <summary>
        /// The cheap bounding-box check runs first; the mesh test runs only inside the box, and
        /// that first mesh test builds GeoMeshData if it does not exist yet.
        /// </summary>
        public override bool IntersectsGeo(Vector2 worldPosition, float pointSize) =>
            BoundingBox.ContainsWorld(worldPosition) && MeshData.Intersects(GeoMeshData, worldPosition);
    }
}
