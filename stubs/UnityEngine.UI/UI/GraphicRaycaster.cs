// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Raycasts the pointer against the graphics of its Canvas that take raycasts.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>What kind of objects in front block the UI.</summary>
        public enum BlockingObjects
        {
            /// <summary>Nothing.</summary>
            None = 0,
            /// <summary>2D physics.</summary>
            TwoD = 1,
            /// <summary>3D physics.</summary>
            ThreeD = 2,
            /// <summary>Both.</summary>
            All = 3
        }

        [SerializeField]
        private bool m_IgnoreReversedGraphics = true;

        [SerializeField]
        private BlockingObjects m_BlockingObjects = BlockingObjects.None;

        private Canvas m_Canvas;

        /// <summary>Whether graphics facing away are skipped.</summary>
        public bool ignoreReversedGraphics
        {
            get => m_IgnoreReversedGraphics;
            set => m_IgnoreReversedGraphics = value;
        }

        /// <summary>Objects that block the UI.</summary>
        public BlockingObjects blockingObjects
        {
            get => m_BlockingObjects;
            set => m_BlockingObjects = value;
        }

        private Canvas canvas => m_Canvas != null ? m_Canvas : (m_Canvas = GetComponent<Canvas>());

        /// <inheritdoc />
        public override int sortOrderPriority => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority;

        /// <inheritdoc />
        public override int renderOrderPriority => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.renderOrderPriority;

        /// <inheritdoc />
        public override Camera eventCamera
        {
            get
            {
                // For a Screen Space - Camera canvas with no worldCamera, this stub falls back to
                // Camera.main, while Unity returns null in that case.
                if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    return null;
                }

                return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
            }
        }

        /// <summary>
        /// Adds the graphics of this canvas under the event's position, top-most first.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            if (canvas == null)
            {
                return;
            }

            var cam = eventCamera;
            var hits = new List<Graphic>();
            foreach (var graphic in Graphic.activeGraphics.ToArray())
            {
                if (graphic == null || !graphic.raycastTarget || graphic.canvas != canvas)
                {
                    continue;
                }

                if (graphic.Raycast(eventData.position, cam))
                {
                    hits.Add(graphic);
                }
            }

            var depths = new Dictionary<Graphic, int>();
            foreach (var g in hits)
            {
                depths[g] = g.depth;
            }

            hits.Sort((a, b) => depths[b].CompareTo(depths[a]));
            foreach (var g in hits)
            {
                Vector3 worldPosition = g.transform.position;
                // Unlike Unity, blockingObjects and ignoreReversedGraphics are never read here,
                // and distance and worldPosition come from the graphic's transform position
                // instead of the point where the pointer ray meets the graphic's plane.
                float distance = cam == null ? 0f : Vector3.Distance(cam.transform.position, worldPosition);
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = distance,
                    screenPosition = eventData.position,
                    worldPosition = worldPosition,
                    worldNormal = -g.transform.forward,
                    index = resultAppendList.Count,
                    depth = depths[g],
                    sortingLayer = canvas.sortingLayerID,
                    sortingOrder = canvas.sortingOrder
                });
            }
        }
    }
}
