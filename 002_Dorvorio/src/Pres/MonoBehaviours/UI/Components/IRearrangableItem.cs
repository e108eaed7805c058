/*
 * Describes a list item reordered by up and down buttons or a drag handle, with grabbed visuals
 * and a hook for its return to a pool.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public interface IRearrangableItem
    {
        Button MoveUpButton { get; }
        Button MoveDownButton { get; }
        DragHandler DragHandler { get; }
        RectTransform RectTr { get; }

        void SetIsGrabbedVisuals(bool isGrabbed);
        void OnReturnedToPool();
    }
}
