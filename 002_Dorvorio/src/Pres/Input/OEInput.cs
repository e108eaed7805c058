/*
 * Wraps the ootii InputManager behind named properties: mouse position and movement are read from
 * it on each access, scroll comes from Unity's legacy input axis, and each button property holds a
 * small object that forwards its state queries to InputManager with one fixed input id.
 */
using com.ootii.Input;
using UnityEngine;

namespace Dorvorio.Pres.Input
{
    public class OEInput
    {
        /// <summary>
        /// Ids handed unchanged to InputManager; each button property below is built from exactly
        /// one of them.
        /// </summary>
        const int MouseLeftId = 0;
        const int MouseMiddleId = 2;
        const int MouseRightId = 1;
        const int LeftControlId = 71;
        const int RightControlId = 70;
        const int LeftShiftId = 69;
        const int RightShiftId = 68;
        const int ArrowLeftId = 77;
        const int ArrowRightId = 76;
        const int EscapeId = 27;
        const int EnterId = 13;
        const int ZId = 122;
        const int YId = 121;
        const int LId = 108;
        const int BId = 98;
        const int FId = 102;
        const int GId = 103;
        const int IId = 105;
        const int SId = 115;

        public Vector2 MousePosition => new Vector2(InputManager.MouseX, InputManager.MouseY);
        public Vector2 MouseMoveDelta => new Vector2(InputManager.MouseXDelta, InputManager.MouseYDelta);
        /// <summary>
        /// Reads Unity's own input axis rather than InputManager, so the "Mouse ScrollWheel" axis
        /// must exist in the project's input settings; the value is zero when the wheel does not
        /// move.
        /// </summary>
        public float ScrollValue => UnityEngine.Input.GetAxis("Mouse ScrollWheel");

        /// <summary>
        /// Created once per OEInput instance; the button objects hold no state, so every read of
        /// their flags asks InputManager again at that moment.
        /// </summary>
        public IInputButton MouseLeft { get; } = new InputButton(MouseLeftId);
        public IInputButton MouseMiddle { get; } = new InputButton(MouseMiddleId);
        public IInputButton MouseRight { get; } = new InputButton(MouseRightId);
        public IInputButton CtrlLeft { get; } = new InputButton(LeftControlId);
        public IInputButton CtrlRight { get; } = new InputButton(RightControlId);
        public IInputButton ShiftLeft { get; } = new InputButton(LeftShiftId);
        public IInputButton ShiftRight { get; } = new InputButton(RightShiftId);
        public IInputButton LeftArrow { get; } = new InputButton(ArrowLeftId);
        public IInputButton RightArrow { get; } = new InputButton(ArrowRightId);
        public IInputButton Escape { get; } = new InputButton(EscapeId);
        public IInputButton Enter { get; } = new InputButton(EnterId);
        public IInputButton Z { get; } = new InputButton(ZId);
        public IInputButton Y { get; } = new InputButton(YId);
        public IInputButton L { get; } = new InputButton(LId);
        public IInputButton B { get; } = new InputButton(BId);
        public IInputButton F { get; } = new InputButton(FId);
        public IInputButton G { get; } = new InputButton(GId);
        public IInputButton I { get; } = new InputButton(IId);
        public IInputButton S { get; } = new InputButton(SId);

        /// <summary>
        /// Stateless adapter from IInputButton to InputManager's id-based queries.
        /// </summary>
        private class InputButton : IInputButton
        {
            private readonly int _inputId;

            public InputButton(int inputId)
            {
                _inputId = inputId;
            }

            public bool IsJustPressed => InputManager.IsJustPressed(_inputId);
            public bool IsPressed => InputManager.IsPressed(_inputId);
            public bool IsJustReleased => InputManager.IsJustReleased(_inputId);
            public bool IsJustDoubleReleased => InputManager.IsJustDoubleReleased(_inputId);
            /// <summary>
            /// Backed by InputManager.IsDoublePressed, not by a click-specific query.
            /// </summary>
            public bool IsJustDoubleClicked => InputManager.IsDoublePressed(_inputId);
        }
    }
}
