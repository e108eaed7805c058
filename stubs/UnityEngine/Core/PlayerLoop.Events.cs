// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class PlayerLoop
    {
        private static readonly Dictionary<MonoBehaviour, Vector2> s_RectSizes = new Dictionary<MonoBehaviour, Vector2>();
        private static GameObject s_MouseOver;
        private static GameObject s_MousePressed;

        private static readonly string[] MouseMessages = { "OnMouseEnter", "OnMouseExit", "OnMouseOver", "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton", "OnMouseDrag" };

        /// <summary>OnRectTransformDimensionsChange on scripts whose RectTransform changed size since last seen.</summary>
        private static void RunRectDimensionChecks()
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                // Sizes are polled here once per frame, after LateUpdate. A script is therefore
                // told only of a net change since the last poll, and nothing is sent on the first
                // sighting. Unity sends OnRectTransformDimensionsChange when the RectTransform's
                // dimensions change.
                if (!mb.m_Awoken || !Messages.Has(mb.GetType(), "OnRectTransformDimensionsChange")) continue;
                if (!mb.isActiveAndEnabled || !(mb.transform is RectTransform rt))
                {
                    s_RectSizes.Remove(mb);
                    continue;
                }
                Vector2 size = rt.rect.size;
                if (s_RectSizes.TryGetValue(mb, out Vector2 last))
                {
                    if (last == size) continue;
                    s_RectSizes[mb] = size;
                    Messages.Call(mb, "OnRectTransformDimensionsChange");
                }
                else
                {
                    s_RectSizes[mb] = size;
                }
            }
            if (s_RectSizes.Count > 0)
            {
                List<MonoBehaviour> dead = null;
                foreach (MonoBehaviour mb in s_RectSizes.Keys)
                    if (!Object.IsAlive(mb)) (dead = dead ?? new List<MonoBehaviour>()).Add(mb);
                if (dead != null) foreach (MonoBehaviour mb in dead) s_RectSizes.Remove(mb);
            }
        }

        /// <summary>Unity's collider mouse messages, from a ray of the main camera through Input.mousePosition.</summary>
        private static void RunMouseEvents()
        {
            bool any = false;
            foreach (MonoBehaviour mb in Behaviours())
            {
                foreach (string m in MouseMessages)
                {
                    if (Messages.Has(mb.GetType(), m))
                    {
                        any = true;
                        break;
                    }
                }
                if (any) break;
            }
            if (!any) return;
            Camera cam = Camera.main;
            GameObject over = null;
            // Only the main camera and 3D Physics colliders are tested here. Unity's mouse
            // messages also consider 2D colliders.
            if (cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, cam.farClipPlane, cam.eventMask & Physics.DefaultRaycastLayers))
                over = hit.collider.gameObject;
            if (!Object.IsAlive(s_MouseOver)) s_MouseOver = null;
            if (!Object.IsAlive(s_MousePressed)) s_MousePressed = null;
            if (!ReferenceEquals(over, s_MouseOver))
            {
                if (s_MouseOver != null) SendMouse(s_MouseOver, "OnMouseExit");
                s_MouseOver = over;
                if (over != null) SendMouse(over, "OnMouseEnter");
            }
            if (s_MouseOver != null) SendMouse(s_MouseOver, "OnMouseOver");
            if (Input.GetMouseButtonDown(0) && s_MouseOver != null)
            {
                s_MousePressed = s_MouseOver;
                SendMouse(s_MousePressed, "OnMouseDown");
            }
            if (s_MousePressed != null && Input.GetMouseButton(0)) SendMouse(s_MousePressed, "OnMouseDrag");
            if (Input.GetMouseButtonUp(0) && s_MousePressed != null)
            {
                GameObject pressed = s_MousePressed;
                s_MousePressed = null;
                SendMouse(pressed, "OnMouseUp");
                if (ReferenceEquals(pressed, s_MouseOver)) SendMouse(pressed, "OnMouseUpAsButton");
            }
        }

        private static void SendMouse(GameObject go, string message)
        {
            foreach (Component c in go.ComponentList.ToArray())
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled && Messages.Has(mb.GetType(), message)) Messages.Call(mb, message);
        }
    }
}
