/*
 * A draggable UI element set up by InitDrag on a button and then driven by Drag, keeping the click
 * position and offset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables
{
    public interface IDraggableUi
    {
        bool IsDragged { get; }
        Vector3 MouseOffsetOnClick { get; }
        Vector3 MousePositonOnClick { get; }

        void InitDrag(Button dragTarget);
        void Drag();
    }
}
