using System;
using Dorvorio.Core.Utils;
using UnityEngine;

namespace Dorvorio.Pres.Theme
{
    /// <summary>
    /// The sprites of the UI shapes: fills and outlines of buttons, fields and windows, handles, rounded fills.
    /// </summary>
    [CreateAssetMenu(menuName = "Dorvorio/Theme/Assets/User Interface Elements")]
    public class UserInterfaceElements : ScriptableObject
    {
        [SerializeField]
        private Sprite _buttonFill;

        [SerializeField]
        private Sprite _buttonOutline;

        [SerializeField]
        private Sprite _inputElementFill;

        [SerializeField]
        private Sprite _inputElementOutline;

        [SerializeField]
        private Sprite _inputFieldFill;

        [SerializeField]
        private Sprite _inputFieldOutline;

        [SerializeField]
        private Sprite _freeWindowFill;

        [SerializeField]
        private Sprite _freeWindowOutline;

        [SerializeField]
        private Sprite _freeWindowHeaderFill;

        [SerializeField]
        private Sprite _dockedWindowFill;

        [SerializeField]
        private Sprite _dockedWindowOutline;

        [SerializeField]
        private Sprite _dockedWindowHeaderFill;

        [SerializeField]
        private Sprite _scrollbarHandle;

        [SerializeField]
        private Sprite _scrollListBackground;

        [SerializeField]
        private Sprite _rangeSliderHandle;

        [SerializeField]
        private Sprite _circleFill;

        [SerializeField]
        private Sprite _radiusFill6Px;

        [SerializeField]
        private Sprite _radiusFill12Px;

        [SerializeField]
        private Sprite _tooltipArrow;

        [SerializeField]
        private Sprite _cornerTriangle;

        /// <summary>
        /// A fill sprite for one side or corner: its rounded corners are on that side.
        /// </summary>
        [Serializable]
        public struct AlignedSprite
        {
            public CornerAlignment Alignment;
            public Sprite Sprite;
        }

        [SerializeField]
        private AlignedSprite[] _alignedFills;

        /// <summary>ButtonFill (blank when unassigned).</summary>
        public Sprite ButtonFill => _buttonFill.OrBlank();

        /// <summary>ButtonOutline (blank when unassigned).</summary>
        public Sprite ButtonOutline => _buttonOutline.OrBlank();

        /// <summary>InputElementFill (blank when unassigned).</summary>
        public Sprite InputElementFill => _inputElementFill.OrBlank();

        /// <summary>InputElementOutline (blank when unassigned).</summary>
        public Sprite InputElementOutline => _inputElementOutline.OrBlank();

        /// <summary>InputFieldFill (blank when unassigned).</summary>
        public Sprite InputFieldFill => _inputFieldFill.OrBlank();

        /// <summary>InputFieldOutline (blank when unassigned).</summary>
        public Sprite InputFieldOutline => _inputFieldOutline.OrBlank();

        /// <summary>FreeWindowFill (blank when unassigned).</summary>
        public Sprite FreeWindowFill => _freeWindowFill.OrBlank();

        /// <summary>FreeWindowOutline (blank when unassigned).</summary>
        public Sprite FreeWindowOutline => _freeWindowOutline.OrBlank();

        /// <summary>FreeWindowHeaderFill (blank when unassigned).</summary>
        public Sprite FreeWindowHeaderFill => _freeWindowHeaderFill.OrBlank();

        /// <summary>DockedWindowFill (blank when unassigned).</summary>
        public Sprite DockedWindowFill => _dockedWindowFill.OrBlank();

        /// <summary>DockedWindowOutline (blank when unassigned).</summary>
        public Sprite DockedWindowOutline => _dockedWindowOutline.OrBlank();

        /// <summary>DockedWindowHeaderFill (blank when unassigned).</summary>
        public Sprite DockedWindowHeaderFill => _dockedWindowHeaderFill.OrBlank();

        /// <summary>ScrollbarHandle (blank when unassigned).</summary>
        public Sprite ScrollbarHandle => _scrollbarHandle.OrBlank();

        /// <summary>ScrollListBackground (blank when unassigned).</summary>
        public Sprite ScrollListBackground => _scrollListBackground.OrBlank();

        /// <summary>RangeSliderHandle (blank when unassigned).</summary>
        public Sprite RangeSliderHandle => _rangeSliderHandle.OrBlank();

        /// <summary>CircleFill (blank when unassigned).</summary>
        public Sprite CircleFill => _circleFill.OrBlank();

        /// <summary>RadiusFill6Px (blank when unassigned).</summary>
        public Sprite RadiusFill6Px => _radiusFill6Px.OrBlank();

        /// <summary>RadiusFill12Px (blank when unassigned).</summary>
        public Sprite RadiusFill12Px => _radiusFill12Px.OrBlank();

        /// <summary>TooltipArrow (blank when unassigned).</summary>
        public Sprite TooltipArrow => _tooltipArrow.OrBlank();

        /// <summary>CornerTriangle (blank when unassigned).</summary>
        public Sprite CornerTriangle => _cornerTriangle.OrBlank();

        /// <summary>
        /// The fill whose rounded corners face the given side or corner; ButtonFill for None or
        /// when no sprite is set for that alignment.
        /// </summary>
        public Sprite GetSpriteFromAlignment(CornerAlignment alignment)
        {
            if (_alignedFills != null)
            {
                foreach (var aligned in _alignedFills)
                {
                    if (aligned.Alignment == alignment && aligned.Sprite != null)
                        return aligned.Sprite;
                }
            }

            return ButtonFill;
        }
    }
}
