/*
 * Holds the mouse cursor textures as an editor-created asset. Each texture is a private serialized
 * field set in the inspector and is exposed through a read-only property of the same name. The
 * dark textures come first, followed by light variants that carry a Light suffix.
 */
using UnityEngine;

namespace Dorvorio.Pres.Theme
{
    /// <summary>
    /// The mouse cursor textures, dark and light variants; an unassigned one leaves the system cursor (null).
    /// </summary>
    [CreateAssetMenu(menuName = "Dorvorio/Theme/Assets/Iconsets/Cursors")]
    public class CursorIconSet : ScriptableObject
    {
        /// <summary>
        /// Marking the field private with SerializeField lets the inspector assign the texture
        /// while code can only read it through its property. A slot left empty reads as null, which
        /// leaves the system cursor in place.
        /// </summary>
        [SerializeField]
        private Texture2D _rightClick;

        [SerializeField]
        private Texture2D _scaleHorizontal;

        [SerializeField]
        private Texture2D _scaleVertical;

        [SerializeField]
        private Texture2D _scaleDiagonalPositive;

        [SerializeField]
        private Texture2D _scaleDiagonalNegative;

        /// <summary>
        /// The light variants start here, and each one mirrors the dark field above with the same
        /// name. The idle texture exists only in this light group, since the dark group has no idle
        /// field.
        /// </summary>
        [SerializeField]
        private Texture2D _idleLight;

        [SerializeField]
        private Texture2D _rightClickLight;

        [SerializeField]
        private Texture2D _scaleHorizontalLight;

        [SerializeField]
        private Texture2D _scaleVerticalLight;

        [SerializeField]
        private Texture2D _scaleDiagonalPositiveLight;

        [SerializeField]
        private Texture2D _scaleDiagonalNegativeLight;

        /// <summary>RightClick.</summary>
        public Texture2D RightClick => _rightClick;

        /// <summary>ScaleHorizontal.</summary>
        public Texture2D ScaleHorizontal => _scaleHorizontal;

        /// <summary>ScaleVertical.</summary>
        public Texture2D ScaleVertical => _scaleVertical;

        /// <summary>ScaleDiagonalPositive.</summary>
        public Texture2D ScaleDiagonalPositive => _scaleDiagonalPositive;

        /// <summary>ScaleDiagonalNegative.</summary>
        public Texture2D ScaleDiagonalNegative => _scaleDiagonalNegative;

        /// <summary>IdleLight.</summary>
        public Texture2D IdleLight => _idleLight;

        /// <summary>RightClickLight.</summary>
        public Texture2D RightClickLight => _rightClickLight;

        /// <summary>ScaleHorizontalLight.</summary>
        public Texture2D ScaleHorizontalLight => _scaleHorizontalLight;

        /// <summary>ScaleVerticalLight.</summary>
        public Texture2D ScaleVerticalLight => _scaleVerticalLight;

        /// <summary>ScaleDiagonalPositiveLight.</summary>
        public Texture2D ScaleDiagonalPositiveLight => _scaleDiagonalPositiveLight;

        /// <summary>ScaleDiagonalNegativeLight.</summary>
        public Texture2D ScaleDiagonalNegativeLight => _scaleDiagonalNegativeLight;
    }
}
