// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// Runs the layout: sizes bottom-up (CalculateLayoutInput...), then positions top-down
    /// (SetLayout...), horizontal before vertical. Roots marked for rebuild are laid out at the end
    /// of the frame and on Canvas.ForceUpdateCanvases; ForceRebuildLayoutImmediate does it at once.
    /// </summary>
    public class LayoutRebuilder
    {
        private static readonly List<RectTransform> s_Pending = new List<RectTransform>();
        private static bool s_Rebuilding;
        private static LayoutUpdateRunner s_Runner;

        static LayoutRebuilder()
        {
            Canvas.willRenderCanvases += RebuildPending;
        }

        /// <summary>Whether a layout pass is running.</summary>
        internal static bool isRebuilding => s_Rebuilding;

        /// <summary>
        /// Lays out the given root and everything under it now.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
            {
                return;
            }

            bool wasRebuilding = s_Rebuilding;
            s_Rebuilding = true;
            try
            {
                PerformLayoutCalculation(layoutRoot, e => e.CalculateLayoutInputHorizontal());
                PerformLayoutControl(layoutRoot, c => c.SetLayoutHorizontal());
                PerformLayoutCalculation(layoutRoot, e => e.CalculateLayoutInputVertical());
                PerformLayoutControl(layoutRoot, c => c.SetLayoutVertical());
            }
            finally
            {
                s_Rebuilding = wasRebuilding;
            }
        }

        /// <summary>
        /// Marks the outermost layout group above the rect (or the rect itself, if it has a layout
        /// controller) to be laid out at the end of the frame.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null || rect.gameObject == null)
            {
                return;
            }

            RectTransform layoutRoot = rect;
            var parent = layoutRoot.parent as RectTransform;
            bool validLayoutGroup = true;
            while (validLayoutGroup && parent != null)
            {
                validLayoutGroup = false;
                foreach (var c in parent.GetComponents<Component>())
                {
                    if (c is ILayoutGroup && c is Behaviour b && b.isActiveAndEnabled)
                    {
                        validLayoutGroup = true;
                        layoutRoot = parent;
                        break;
                    }
                }

                parent = parent.parent as RectTransform;
            }

            if (layoutRoot == rect && !HasEnabledController(layoutRoot))
            {
                return;
            }

            if (!s_Pending.Contains(layoutRoot))
            {
                s_Pending.Add(layoutRoot);
            }

            EnsureRunner();
        }

        /// <summary>Lays out the roots marked for rebuild (called at the end of each frame).</summary>
        internal static void RebuildPending()
        {
            for (int pass = 0; pass < 4 && s_Pending.Count > 0; pass++)
            {
                var roots = s_Pending.ToArray();
                s_Pending.Clear();
                foreach (var root in roots)
                {
                    if (root != null && root.gameObject.activeInHierarchy)
                    {
                        ForceRebuildLayoutImmediate(root);
                    }
                }
            }
        }

        private static void EnsureRunner()
        {
            if (s_Runner != null)
            {
                return;
            }

            var go = new GameObject("UI LayoutUpdateRunner");
            s_Runner = go.AddComponent<LayoutUpdateRunner>();
        }

        private static bool HasEnabledController(RectTransform rect)
        {
            foreach (var c in rect.GetComponents<Component>())
            {
                if (c is ILayoutController && (!(c is Behaviour b) || b.isActiveAndEnabled))
                {
                    return true;
                }
            }

            return false;
        }

        private static List<Component> EnabledComponents<T>(RectTransform rect)
        {
            var list = new List<Component>();
            foreach (var c in rect.GetComponents<Component>())
            {
                if (c is T && (!(c is Behaviour b) || b.isActiveAndEnabled))
                {
                    list.Add(c);
                }
            }

            return list;
        }

        private static void PerformLayoutControl(RectTransform rect, Action<ILayoutController> action)
        {
            if (rect == null)
            {
                return;
            }

            var components = EnabledComponents<ILayoutController>(rect);
            if (components.Count == 0)
            {
                return;
            }

            foreach (var c in components)
            {
                if (c is ILayoutSelfController)
                {
                    action((ILayoutController)c);
                }
            }

            foreach (var c in components)
            {
                if (c is ILayoutSelfController)
                {
                    continue;
                }

                if (c is ScrollRect scrollRect && scrollRect.content == rect)
                {
                    continue;
                }

                action((ILayoutController)c);
            }

            for (int i = 0; i < rect.childCount; i++)
            {
                PerformLayoutControl(rect.GetChild(i) as RectTransform, action);
            }
        }

        private static void PerformLayoutCalculation(RectTransform rect, Action<ILayoutElement> action)
        {
            if (rect == null)
            {
                return;
            }

            var components = EnabledComponents<ILayoutElement>(rect);
            bool hasGroup = false;
            foreach (var c in rect.GetComponents<Component>())
            {
                if (c is ILayoutGroup)
                {
                    hasGroup = true;
                    break;
                }
            }

            if (components.Count == 0 && !hasGroup)
            {
                return;
            }

            for (int i = 0; i < rect.childCount; i++)
            {
                PerformLayoutCalculation(rect.GetChild(i) as RectTransform, action);
            }

            foreach (var c in components)
            {
                action((ILayoutElement)c);
            }
        }
    }

    /// <summary>
    /// Lays out the marked roots at the end of each frame (Unity does this before the canvases render).
    /// </summary>
    internal class LayoutUpdateRunner : MonoBehaviour
    {
        private void LateUpdate()
        {
            LayoutRebuilder.RebuildPending();
        }
    }

    /// <summary>
    /// Reads the layout sizes of a RectTransform from its layout elements.
    /// </summary>
    public static class LayoutUtility
    {
        /// <summary>Minimum size on an axis (0 horizontal, 1 vertical).</summary>
        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);

        /// <summary>Preferred size on an axis.</summary>
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);

        /// <summary>Flexible size on an axis.</summary>
        public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);

        /// <summary>Minimum width.</summary>
        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0);

        /// <summary>Preferred width (at least the minimum).</summary>
        public static float GetPreferredWidth(RectTransform rect) => Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0), GetLayoutProperty(rect, e => e.preferredWidth, 0));

        /// <summary>Flexible width.</summary>
        public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0);

        /// <summary>Minimum height.</summary>
        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0);

        /// <summary>Preferred height (at least the minimum).</summary>
        public static float GetPreferredHeight(RectTransform rect) => Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0), GetLayoutProperty(rect, e => e.preferredHeight, 0));

        /// <summary>Flexible height.</summary>
        public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0);

        /// <summary>The value of the highest-priority enabled layout element that sets it (negative means unset).</summary>
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            return GetLayoutProperty(rect, property, defaultValue, out _);
        }

        /// <summary>As GetLayoutProperty, also giving the element the value came from.</summary>
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
        {
            source = null;
            if (rect == null)
            {
                return 0;
            }

            float min = defaultValue;
            int maxPriority = int.MinValue;
            foreach (var component in rect.GetComponents<Component>())
            {
                if (!(component is ILayoutElement layoutComp))
                {
                    continue;
                }

                if (component is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }

                int priority = layoutComp.layoutPriority;
                if (priority < maxPriority)
                {
                    continue;
                }

                float prop = property(layoutComp);
                if (prop < 0)
                {
                    continue;
                }

                if (priority > maxPriority)
                {
                    min = prop;
                    maxPriority = priority;
                    source = layoutComp;
                }
                else if (prop > min)
                {
                    min = prop;
                    source = layoutComp;
                }
            }

            return min;
        }
    }
}
