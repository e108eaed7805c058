/*
 * Receives hover, click, double-click, long-press and zoom-to calls, with a callback slot for
 * destruction.
 */
using System;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content
{
    public interface IClickable
    {
        Action OnDestroying { get; set; }

        void HoverEnter();
        void HoverExit();
        void Hover();
        void LongPress();
        void Click();
        void DoubleClick();
        void ZoomToCommand();
    }
}
