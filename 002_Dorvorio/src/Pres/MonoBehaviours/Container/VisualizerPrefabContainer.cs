/*
 * Holds Inspector-assigned prefabs for the objects and renderers that draw map geometry, including
 * one visualizer prefab for each map object shape: polygon, surface, line and point. Unassigned
 * fields stay null.
 */
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.MapObjects.GeoJson.Visualizers;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Container
{
    public class VisualizerPrefabContainer : MonoBehaviour
    {
        public TubeObject TubeObject;
        public LineRenderer LineRenderer;
        public SpriteRenderer SpriteRenderer;

        [Header("MeshObject")]
        public MeshObject MeshObject;
        
        [Header("LineObject")]
        public LineObject LineObject;
        
        [Header("MapObject visualizers")]
        public PolygonVisualizer PolygonMapObjectVisualizer;
        public SurfaceVisualizer SurfaceMapObjectVisualizer;
        public LineVisualizer LineMapObjectVisualizer;
        public PointVisualizer PointMapObjectVisualizer;
    }
}
