// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// A component the EventSystem raycasts the pointer through.
    /// </summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        /// <summary>Adds the hits under the event's position.</summary>
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        /// <summary>Camera the hits are seen through.</summary>
        public abstract Camera eventCamera { get; }

        /// <summary>Priority of the raycaster's sort order.</summary>
        public virtual int sortOrderPriority => int.MinValue;

        /// <summary>Priority of the raycaster's render order.</summary>
        public virtual int renderOrderPriority => int.MinValue;

        /// <inheritdoc />
        protected override void OnEnable()
        {
            base.OnEnable();
            RaycasterManager.AddRaycaster(this);
        }

        /// <inheritdoc />
        protected override void OnDisable()
        {
            RaycasterManager.RemoveRaycasters(this);
            base.OnDisable();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return "Name: " + gameObject + "\neventCamera: " + eventCamera;
        }
    }

    /// <summary>
    /// The enabled raycasters.
    /// </summary>
    internal static class RaycasterManager
    {
        private static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        public static void AddRaycaster(BaseRaycaster baseRaycaster)
        {
            if (!s_Raycasters.Contains(baseRaycaster))
            {
                s_Raycasters.Add(baseRaycaster);
            }
        }

        public static List<BaseRaycaster> GetRaycasters()
        {
            s_Raycasters.RemoveAll(r => r == null);
            return new List<BaseRaycaster>(s_Raycasters);
        }

        public static void RemoveRaycasters(BaseRaycaster baseRaycaster)
        {
            s_Raycasters.Remove(baseRaycaster);
        }
    }
}
