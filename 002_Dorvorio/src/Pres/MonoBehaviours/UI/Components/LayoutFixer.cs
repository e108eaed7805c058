/*
 * Forces a layout rebuild of this RectTransform one frame after Start and after every enable. It
 * does this by queuing Refresh on InputHandler under a key built from the GameObject's instance
 * ID.
 */
using Dorvorio.Pres.Input;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class LayoutFixer : MonoBehaviour
    {
        private RectTransform _rectTr;
        private int? _id;

        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();
        /// <summary>
        /// The instance ID is read once and cached in _id.
        /// </summary>
        private int Id => _id ?? (int)(_id = gameObject.GetInstanceID());
        
        [UsedImplicitly]
        private void Start()
        {
            Dirty();
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            Dirty();
        }

        private void Dirty()
        {
            InputHandler.Instance.CallNextFrameId($"LayoutFixer_Refresh_{Id}", Refresh);
        }

        private void Refresh()
        {
            // The RectTransform is checked before rebuilding, since the object may have been
            // destroyed before the next frame.
            if (RectTr)
                LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
        }
    }
}
