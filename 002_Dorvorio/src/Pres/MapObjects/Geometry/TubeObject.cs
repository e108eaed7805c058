/*
 * Renders a polyline as a tube through TubeRenderer and can attach child sub-tubes taken from a
 * static pool. SetDirty hands Refresh to InputHandler's next-frame call, keyed by an id built from
 * the object's name. Refresh pushes the points to the renderer and returns existing children to
 * the pool. It then builds one sub-tube per SubTubeModel with at least two points, configured
 * while inactive and activated a frame later. Hover enter and exit drive IsHovered; the other
 * click hooks do nothing.
 */
using System;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dorvorio.Pres.MapObjects.Geometry
{
    [RequireComponent(typeof(TubeRenderer), typeof(MeshRenderer), typeof(MeshCollider))]
    public class TubeObject : MonoBehaviour, IClickable
    {
        private TubeRenderer _tubeRenderer;
        private MeshRenderer _meshRenderer;
        
        private TubeRenderer TubeRenderer => _tubeRenderer ??= gameObject.EnsureComponent<TubeRenderer>();
        internal MeshRenderer MeshRenderer => _meshRenderer ??= gameObject.EnsureComponent<MeshRenderer>();
        public Vector3[] Points { get; set; }
        /// <summary>
        /// The setter rebuilds the tube at once, unlike point changes, which wait for Refresh.
        /// </summary>
        public float Radius
        {
            get => TubeRenderer.radius;
            set
            {
                TubeRenderer.radius = value;
                TubeRenderer.ForceUpdate();
            }
        }
        public SubTubeModel[] SubTubes { get; set; }
        /// <summary>
        /// When set, Refresh offsets every sub-tube point by this object's world position at that
        /// moment.
        /// </summary>
        public bool AddPositionToSubTubes;
        public bool ResetLocalPositionSubTubes { get; set; } = true;
        public bool ResetWorldPositionSubTubes { get; set; } = true;
        
        private static Pool<TubeObject> _subTubePool;

        private static Pool<TubeObject> SubTubePool
        {
            get
            {
                // Created on first use. New sub-tubes are flagged IsSubTube and get their
                // MeshCollider disabled, so they do not take raycast hits themselves. Returned
                // tubes are deactivated and renamed; taking one out does nothing extra.
                return _subTubePool ??= new Pool<TubeObject>(
                    () =>
                    {
                        var sub = new GameObject("sub").AddComponent<TubeObject>();
                        sub.IsSubTube = true;
                        sub.GetComponent<MeshCollider>().enabled = false;
                        return sub;
                    },
                    t => { },
                    t =>
                    {
                        t.gameObject.SetActive(false);
                        t.gameObject.name = "pooled";
                    });
            }
        }

        public bool IsSubTube { get; internal set; }

        private bool _isInited;
        public readonly BoolWatchable IsHovered = new BoolWatchable();

        public void Awake()
        {
            if (!_isInited)
            {
                Init();
            }
        }
        /// <summary>
        /// Sets 6 edges and caps on both ends, and keeps any radius already set, falling back to
        /// 0.025 when it is 0. SetDirty also calls Init, since Awake may not have run yet.
        /// </summary>
        void Init()
        {
            if (_isInited)
            {
                return;
            }

            TubeRenderer.edgeCount = 6;
            TubeRenderer.radius = Radius == 0 ? 0.025f : Radius;
            TubeRenderer.caps = global::TubeRenderer.CapMode.Both;
            TubeRenderer.ForceUpdate();

            _isInited = true;
        }

        public void ClearSubTubes(bool resetParent = false)
        {
            // The children are snapshotted with ToList because SetParent(null) changes the child
            // list during the loop. Only children active in the hierarchy are returned to the
            // pool, so nothing is returned while this object is inactive.
            foreach (Transform child in transform.Cast<Transform>().ToList())
            {
                if (child.gameObject.activeInHierarchy)
                {
                    if (resetParent)
                    {
                        child.SetParent(null);
                    }

                    SubTubePool.Return(child.GetComponent<TubeObject>());
                }
            }
        }

        public void SetDirty()
        {
            if (!_isInited)
            {
                Init();
            }

            InputHandler.Instance.CallNextFrameId($"{name}_TubeObject-refresh", Refresh);
        }

        /// <summary>
        /// The closure skips sub-tubes already destroyed. If both reset flags are set, the
        /// world-position reset runs last and wins. Activation is deferred one frame through
        /// InputHandler.
        /// </summary>
        private Action GetRefresh(TubeObject subTube)
        {
            return () =>
            {
                if (!subTube)
                {
                    return;
                }

                if (ResetLocalPositionSubTubes)
                {
                    subTube.transform.localPosition = Vector3.zero;
                }
                
                if (ResetWorldPositionSubTubes)
                {
                    subTube.transform.position = Vector3.zero;
                }

                InputHandler.Instance.CallNextFrame(() => { subTube.gameObject.SetActive(true); }, 1);
            };
        }

        private void Refresh()
        {
            // Invalid points become an empty array, which clears the drawn tube.
            TubeRenderer.points = ValidateTube() ? Points : new Vector3[0];
            TubeRenderer.ForceUpdate();
            ClearSubTubes(true);
            if (SubTubes is null)
            {
                return;
            }

            // A null Points gives a null length, and that comparison is false, so such models are
            // skipped along with those of 0 or 1 point.
            foreach (SubTubeModel sub in SubTubes.Where(t => t.Points?.Length >= 2))
            {
                TubeObject subTube = SubTubePool.Get();
                subTube.gameObject.SetActive(false);
                subTube.transform.SetParent(transform);
                subTube.gameObject.name = sub.Name;
                subTube.Points = sub.Points.Select(p => p + (AddPositionToSubTubes ? transform.position : Vector3.zero)).ToArray();
                subTube.transform.localEulerAngles = Vector3.zero;
                subTube.Radius = sub.Radius;
                subTube.MeshRenderer.material = MaterialFactory.UnlitHighlightable(sub.Color);
                // Called directly rather than through SetDirty, so the sub-tube's geometry is
                // built in this same pass.
                subTube.Refresh();

                GetRefresh(subTube)();
            }
        }

        /// <summary>
        /// Only a null array or exactly two identical points count as invalid. One point, or three
        /// points all alike, still pass.
        /// </summary>
        private bool ValidateTube()
        {
            var valid = Points != null;
            
            if(valid && Points.Length == 2 && Points[0] == Points[1])
            {
                valid = false;
            }

            return valid;
        }

        public Action OnDestroying { get; set; }

        
        #region IHighlightable
        public void HoverEnter()
        {
            IsHovered.Value = true;
        }

        public void HoverExit()
        {
            IsHovered.Value = false;
        }

        public void Hover()
        {
        }

        public void LongPress()
        {
        }

        public void Click()
        {
        }

        public void DoubleClick()
        {
        }

        public void ZoomToCommand()
        {
        }

        #endregion
    }

    public class SubTubeModel
    {
        public string Name;
        public Vector3[] Points;
        public Color Color;
        /// <summary>
        /// Default used when a model gives no radius; slightly above the 0.025 fallback in Init.
        /// </summary>
        public float Radius = 0.03f;
    }
}
