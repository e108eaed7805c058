/*
 * Exposes a visibility flag and an event raised when it changes.
 */
using System;

namespace Dorvorio.Pres.MonoBehaviours.Map
{
    public interface IVisual
    {
        event Action VisibilityChanged;
        bool IsVisible { get; }
    }
}
