// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System;
using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// Tint colours of a Selectable per state.
    /// </summary>
    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        [SerializeField] private Color m_NormalColor;
        [SerializeField] private Color m_HighlightedColor;
        [SerializeField] private Color m_PressedColor;
        [SerializeField] private Color m_SelectedColor;
        [SerializeField] private Color m_DisabledColor;
        [SerializeField] private float m_ColorMultiplier;
        [SerializeField] private float m_FadeDuration;

        /// <summary>Normal colour.</summary>
        public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }

        /// <summary>Colour under the pointer.</summary>
        public Color highlightedColor { get => m_HighlightedColor; set => m_HighlightedColor = value; }

        /// <summary>Colour while pressed.</summary>
        public Color pressedColor { get => m_PressedColor; set => m_PressedColor = value; }

        /// <summary>Colour while selected.</summary>
        public Color selectedColor { get => m_SelectedColor; set => m_SelectedColor = value; }

        /// <summary>Colour when not interactable.</summary>
        public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }

        /// <summary>Multiplier of the colours.</summary>
        public float colorMultiplier { get => m_ColorMultiplier; set => m_ColorMultiplier = value; }

        /// <summary>Fade time between colours.</summary>
        public float fadeDuration { get => m_FadeDuration; set => m_FadeDuration = value; }

        /// <summary>Unity's default colours.</summary>
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            m_NormalColor = new Color32(255, 255, 255, 255),
            m_HighlightedColor = new Color32(245, 245, 245, 255),
            m_PressedColor = new Color32(200, 200, 200, 255),
            m_SelectedColor = new Color32(245, 245, 245, 255),
            m_DisabledColor = new Color32(200, 200, 200, 128),
            m_ColorMultiplier = 1f,
            m_FadeDuration = 0.1f
        };

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is ColorBlock other && Equals(other);
        }

        /// <inheritdoc />
        public bool Equals(ColorBlock other)
        {
            return normalColor == other.normalColor && highlightedColor == other.highlightedColor && pressedColor == other.pressedColor
                && selectedColor == other.selectedColor && disabledColor == other.disabledColor
                && colorMultiplier == other.colorMultiplier && fadeDuration == other.fadeDuration;
        }

        /// <summary>Equality.</summary>
        public static bool operator ==(ColorBlock point1, ColorBlock point2) => point1.Equals(point2);

        /// <summary>Inequality.</summary>
        public static bool operator !=(ColorBlock point1, ColorBlock point2) => !point1.Equals(point2);

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return normalColor.GetHashCode() ^ highlightedColor.GetHashCode() ^ pressedColor.GetHashCode();
        }
    }

    /// <summary>
    /// Keyboard navigation settings of a Selectable.
    /// </summary>
    [Serializable]
    public struct Navigation : IEquatable<Navigation>
    {
        /// <summary>Navigation modes.</summary>
        [Flags]
        public enum Mode
        {
            /// <summary>No navigation.</summary>
            None = 0,
            /// <summary>Left and right.</summary>
            Horizontal = 1,
            /// <summary>Up and down.</summary>
            Vertical = 2,
            /// <summary>Found from the layout.</summary>
            Automatic = 3,
            /// <summary>Given by the select fields.</summary>
            Explicit = 4
        }

        [SerializeField] private Mode m_Mode;
        [SerializeField] private bool m_WrapAround;
        [SerializeField] private Selectable m_SelectOnUp;
        [SerializeField] private Selectable m_SelectOnDown;
        [SerializeField] private Selectable m_SelectOnLeft;
        [SerializeField] private Selectable m_SelectOnRight;

        /// <summary>Navigation mode.</summary>
        public Mode mode { get => m_Mode; set => m_Mode = value; }

        /// <summary>Whether navigation wraps around.</summary>
        public bool wrapAround { get => m_WrapAround; set => m_WrapAround = value; }

        /// <summary>Target when moving up (Explicit).</summary>
        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }

        /// <summary>Target when moving down (Explicit).</summary>
        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }

        /// <summary>Target when moving left (Explicit).</summary>
        public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }

        /// <summary>Target when moving right (Explicit).</summary>
        public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }

        /// <summary>Automatic navigation.</summary>
        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic, m_WrapAround = false };

        /// <inheritdoc />
        public bool Equals(Navigation other)
        {
            return mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown
                && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
        }
    }
}
