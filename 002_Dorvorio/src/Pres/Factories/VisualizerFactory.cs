/*
 * Lends out pooled map geometry components and map-object visualizers and takes them back, with
 * one lazily created pool per type. Each pool's creation delegate clones a prefab taken from
 * UiManager's visualizer container. For the four visualizer types it also runs InitBase on the
 * clone. Get calls take an instance, reparent it under the caller's transform, rename it, zero its
 * local position and activate it. Return calls deactivate it, park it under a hidden pool
 * container, reset map-object visualizer state and give it back to the same pool. Each instance
 * should go back through the Return call matching the Get call that produced it.
 */
using System;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.MapObjects.GeoJson;
using Dorvorio.Pres.MapObjects.GeoJson.Visualizers;
using Dorvorio.Pres.MonoBehaviours.Container;
using Dorvorio.Pres.MonoBehaviours.Map;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dorvorio.Pres.Factories
{
    public static class VisualizerFactory
    {

        /// <summary>
        /// The container is read on first use and cached, so every prefab accessor below goes
        /// through this one reference.
        /// </summary>
        private static VisualizerPrefabContainer _prefabs;
        private static VisualizerPrefabContainer Prefabs => _prefabs ??= UiManager.Instance.PrefabContainer.VisualizerContainer;

        private static Transform _poolContainer;

        private static Transform PoolContainer => _poolContainer ??= CreatePoolContainer();

        /// <summary>
        /// The container is created on first use, either by the first return or by the first new
        /// instance a visualizer's InitBase parks here.
        /// </summary>
        private static Transform CreatePoolContainer()
        {
            var container = new GameObject("VisualizerPool");
            // The parent stays inactive, so anything parked under it is inactive in the hierarchy,
            // whatever its own active flag says.
            container.SetActive(false);
            return container.transform;
        }
        #region Prefabs
        /// <summary>
        /// These accessors are only read inside the pools' creation delegates, so a prefab is
        /// looked up only when a pool needs a new instance.
        /// </summary>
        private static MeshObject MeshObjectPrefab => Prefabs.MeshObject;
        private static LineObject LineObjectPrefab => Prefabs.LineObject;
        private static TubeObject TubeObjectPrefab => Prefabs.TubeObject;
        private static LineRenderer LineRendererPrefab => Prefabs.LineRenderer;
        private static SpriteRenderer SpriteRendererPrefab => Prefabs.SpriteRenderer;
        private static PolygonVisualizer PolygonVisualizerPrefab => Prefabs.PolygonMapObjectVisualizer;
        private static SurfaceVisualizer SurfaceVisualizerPrefab => Prefabs.SurfaceMapObjectVisualizer;
        private static LineVisualizer LineVisualizerPrefab => Prefabs.LineMapObjectVisualizer;
        private static PointVisualizer PointVisualizerPrefab => Prefabs.PointMapObjectVisualizer;
        #endregion

        #region Pools
        /// <summary>
        /// Each pool is built on first access and stored in its backing field at the bottom of the
        /// class; its delegate clones the prefab whenever the pool has to produce a new instance.
        /// </summary>
        private static Pool<MeshObject> MeshObjectPool => _meshObjectPool ??= new Pool<MeshObject>(() => UnityEngine.Object.Instantiate(MeshObjectPrefab));
        private static Pool<LineObject> LineObjectPool => _lineObjectPool ??= new Pool<LineObject>(() => UnityEngine.Object.Instantiate(LineObjectPrefab));
        private static Pool<TubeObject> TubeObjectPool => _tubeObjectPool ??= new Pool<TubeObject>(() => UnityEngine.Object.Instantiate(TubeObjectPrefab));
        private static Pool<LineRenderer> LineRendererPool => _lineRendererPool ??= new Pool<LineRenderer>(() => UnityEngine.Object.Instantiate(LineRendererPrefab));
        private static Pool<SpriteRenderer> SpriteRendererPool => _spriteRendererPool ??= new Pool<SpriteRenderer>(() => UnityEngine.Object.Instantiate(SpriteRendererPrefab));
        /// <summary>
        /// Visualizer clones get InitBase run once, at creation, before the pool hands them out;
        /// pooled instances that are reused skip it.
        /// </summary>
        private static Pool<PolygonVisualizer> PolygonVisualizerPool => _polygonVisualizerPool ??= new Pool<PolygonVisualizer>(() => UnityEngine.Object.Instantiate(PolygonVisualizerPrefab).InitBase() as PolygonVisualizer);
        private static Pool<SurfaceVisualizer> SurfaceVisualizerPool => _surfaceVisualizerPool ??= new Pool<SurfaceVisualizer>(() => UnityEngine.Object.Instantiate(SurfaceVisualizerPrefab).InitBase() as SurfaceVisualizer);
        private static Pool<LineVisualizer> LineVisualizerPool => _lineVisualizerPool ??= new Pool<LineVisualizer>(() => UnityEngine.Object.Instantiate(LineVisualizerPrefab).InitBase() as LineVisualizer);
        private static Pool<PointVisualizer> PointVisualizerPool => _pointVisualizerPool ??= new Pool<PointVisualizer>(() => UnityEngine.Object.Instantiate(PointVisualizerPrefab).InitBase() as PointVisualizer);
        #endregion
        
        #region Get Calls

        /// <summary>
        /// Every Get call follows the same pattern: take an instance from the matching pool, then
        /// place and activate it through OnGet.
        /// </summary>
        public static MeshObject GetMeshObject(Transform parent)
        {
            var mo = MeshObjectPool.Get();
            return OnGet(mo, parent);
        }

        public static LineObject GetLineObject(Transform parent)
        {
            var lo = LineObjectPool.Get();
            return OnGet(lo, parent);
        }

        public static TubeObject GetTubeObject(Transform parent)
        {
            var to = TubeObjectPool.Get();
            return OnGet(to, parent);
        }

        public static LineRenderer GetLineRenderer(Transform parent)
        {
            var lr = LineRendererPool.Get();
            return OnGet(lr, parent);
        }

        public static SpriteRenderer GetSpriteRenderer(Transform parent)
        {
            var sr = SpriteRendererPool.Get();
            return OnGet(sr, parent);
        }


        public static SurfaceVisualizer GetSurfaceVisualizer(Transform parent)
        {
            var sv = SurfaceVisualizerPool.Get();

            return OnGet(sv, parent);
        }

        public static PolygonVisualizer GetPolygonVisualizer(Transform parent)
        {
            var pv = PolygonVisualizerPool.Get();

            return OnGet(pv, parent);
        }

        public static LineVisualizer GetLineVisualizer(Transform parent)
        {
            var lv = LineVisualizerPool.Get();

            return OnGet(lv, parent);
        }

        public static PointVisualizer GetPointVisualizer(Transform parent)
        {
            var pv = PointVisualizerPool.Get();

            return OnGet(pv, parent);
        }
        #endregion
        #region Return Calls

        /// <summary>
        /// Every Return call pairs the instance with its own pool; a null argument is ignored by
        /// OnReturned.
        /// </summary>
        public static void ReturnMeshObject(MeshObject vis)
        {
            OnReturned(vis, MeshObjectPool);
        }

        public static void ReturnLineObject(LineObject vis)
        {
            OnReturned(vis, LineObjectPool);
        }

        public static void ReturnTubeObject(TubeObject vis)
        {
            OnReturned(vis, TubeObjectPool);
        }

        public static void ReturnLineRenderer(LineRenderer vis)
        {
            OnReturned(vis, LineRendererPool);
        }

        public static void ReturnSpriteRenderer(SpriteRenderer vis)
        {
            OnReturned(vis, SpriteRendererPool);
        }
        public static void ReturnPolygonVisualizer(PolygonVisualizer vis)
        {
            OnReturned(vis, PolygonVisualizerPool);
        }
        public static void ReturnSurfaceVisualizer(SurfaceVisualizer vis)
        {
            OnReturned(vis, SurfaceVisualizerPool);
        }
        public static void ReturnLineVisualizer(LineVisualizer vis)
        {
            OnReturned(vis, LineVisualizerPool);
        }
        public static void ReturnPointVisualizer(PointVisualizer vis)
        {
            OnReturned(vis, PointVisualizerPool);
        }
        #endregion

        /// <summary>
        /// Cleanup runs before pool.Return, so the pool never holds an instance that is still
        /// active or still attached to its old parent.
        /// </summary>
        private static void OnReturned<TVisualizer>(TVisualizer vis, Pool<TVisualizer> pool) where TVisualizer : Component
        {
            if(vis == null) return;
            vis.gameObject.SetActive(false);
            vis.transform.SetParent(PoolContainer);
            SetName(vis);
            // Only MapObjectVisualizer subclasses carry state to reset; plain components such as
            // LineRenderer or SpriteRenderer skip this step. Clearing IsInitialized and the parts
            // means the next Get starts from an empty visualizer.
            if(vis is MapObjectVisualizer mapObjVis)
            {
                mapObjVis.IsInitialized = false;
                mapObjVis.ClearParts();
            }

            pool.Return(vis);
        }
        private static TVisualizer OnGet<TVisualizer>(TVisualizer vis, Transform parent) where TVisualizer : Component
        {
            // SetParent keeps the world position by default, so the local position still holds an
            // offset from the previous parent until the next lines reset it.
            vis.transform.SetParent(parent);
            SetName(vis);
            vis.transform.localPosition = Vector3.zero; //prevent floating point precision problems for very far away objects
            // Activation comes last, so the object only appears once it sits under its new parent
            // at that parent's origin.
            vis.gameObject.SetActive(true);

            return vis;
        }

        /// <summary>
        /// Names the GameObject after the runtime type's short name, so a subclass gets its own
        /// name. For example "Dorvorio.Pres.MapObjects.GeoJson.Visualizers.PolygonVisualizer"
        /// becomes "PolygonVisualizer". Generic or nested type names keep whatever follows their
        /// last dot.
        /// </summary>
        private static void SetName(Component vis)
        {
            string fullClassName = vis.GetType().ToString();
            string[] parts = fullClassName.Split('.');
            string className = parts[parts.Length - 1];
            vis.gameObject.name = className;
        }

        /// <summary>
        /// These are static fields, so all callers share the pools and the idle instances they
        /// hold.
        /// </summary>
        private static Pool<MeshObject> _meshObjectPool;
        private static Pool<LineObject> _lineObjectPool;
        private static Pool<TubeObject> _tubeObjectPool;
        private static Pool<LineRenderer> _lineRendererPool;
        private static Pool<SpriteRenderer> _spriteRendererPool;
        private static Pool<PolygonVisualizer> _polygonVisualizerPool;
        private static Pool<SurfaceVisualizer> _surfaceVisualizerPool;
        private static Pool<LineVisualizer> _lineVisualizerPool;
        private static Pool<PointVisualizer> _pointVisualizerPool;
    }
}
