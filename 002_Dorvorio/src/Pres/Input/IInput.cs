/*
 * Abstracts input as pointer position and scroll amount plus one IInputButton for each mouse
 * button and each tracked key. Each button exposes pressed, just-pressed, just-released and
 * double-click flags.
 */
using UnityEngine;

namespace Dorvorio.Pres.Input
{
    public interface IInput
    {
        Vector2 MousePosition { get; }
        float ScrollValue { get; }

        IInputButton MouseLeft { get; }
        IInputButton MouseMiddle { get; }
        IInputButton MouseRight { get; }

        /// <summary>
        /// Left and right modifier keys are separate buttons, so a check for either Ctrl or Shift
        /// has to test both.
        /// </summary>
        IInputButton CtrlLeft { get; }
        IInputButton CtrlRight { get; }

        IInputButton ShiftLeft { get; }
        IInputButton ShiftRight { get; }

        IInputButton LeftArrow { get; }
        IInputButton RightArrow { get; }

        IInputButton Escape { get; }
        IInputButton Enter { get; }
        IInputButton Z { get; }
        IInputButton Y { get; }
        IInputButton L { get; }
        IInputButton B { get; }
        IInputButton F { get; }
        IInputButton I { get; }
        IInputButton S { get; }
    }

    public interface IInputButton
    {
        bool IsJustPressed { get; }
        bool IsPressed { get; }
        bool IsJustReleased { get; }
        bool IsJustDoubleReleased { get; }
        bool IsJustDoubleClicked { get; }
    }
}
