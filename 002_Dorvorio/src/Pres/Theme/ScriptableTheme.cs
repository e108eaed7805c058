/*
 * Defines a theme as an editor-created asset whose public fields hold the interface colours,
 * signal colours, fonts, text styles, logo, a ModernUIPack manager, and the map's label and
 * cluster styling. The field initializers are the values a newly created asset starts with.
 * ThemeFromScriptableObject reads these fields and supplies fallbacks for any font, sprite,
 * manager or map setup left empty.
 */
using System.Collections.Generic;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.Theme
{
    /// <summary>
    /// A theme kept as an asset in the scene: the colours, fonts and sprites of the user interface
    /// and the map. SceneInitBase wraps the chosen one in a ThemeFromScriptableObject.
    /// </summary>
    [CreateAssetMenu(menuName = "Dorvorio/Theme/Theme")]
    public class ScriptableTheme : ScriptableObject
    {
        /// <summary>
        /// Each Color32 byte converts to a Color channel by dividing by 255. For example, 0x1E
        /// becomes about 0.118, and an alpha of 0xFF is fully opaque.
        /// </summary>
        [Header("UI colours")]
        public Color UiDark = new Color32(0x1E, 0x22, 0x28, 0xFF);
        public Color UiMediumDark = new Color32(0x26, 0x2B, 0x33, 0xFF);
        public Color UiMedium = new Color32(0x2F, 0x35, 0x3E, 0xFF);
        public Color UiLight = new Color32(0x45, 0x4D, 0x59, 0xFF);
        public Color Button = new Color32(0x38, 0x3F, 0x4A, 0xFF);
        public Color IconColor = new Color32(0xC8, 0xCD, 0xD4, 0xFF);
        public Color UiActivePrimary = new Color32(0x2E, 0x8B, 0xD8, 0xFF);
        public Color UiActiveSecondary = new Color32(0x24, 0x6A, 0xA4, 0xFF);
        public Color UiMainFontColor = new Color32(0xE6, 0xE9, 0xED, 0xFF);
        public Color UiSecondaryFontColor = new Color32(0x9A, 0xA2, 0xAD, 0xFF);
        public Color UiActiveFontColor = Color.white;
        public Color UiBorderColor = new Color32(0x4B, 0x53, 0x5F, 0xFF);
        /// <summary>
        /// This is half-transparent black, so the drop shadow darkens what lies beneath it without
        /// hiding it.
        /// </summary>
        public Color UiDropShadowColor = new Color(0f, 0f, 0f, 0.5f);
        /// <summary>
        /// An alpha of 0xE6 is 230/255, about 0.9, so widget backgrounds let a little of the
        /// content behind them show through.
        /// </summary>
        public Color WidgetBackgroundColor = new Color32(0x1E, 0x22, 0x28, 0xE6);

        [Header("Signal colours")]
        public Color UiBlue = new Color32(0x3A, 0x8E, 0xE6, 0xFF);
        public Color UiRed = new Color32(0xE0, 0x4F, 0x4F, 0xFF);
        public Color UiYellow = new Color32(0xF2, 0xC9, 0x4C, 0xFF);
        public Color UiOrange = new Color32(0xF2, 0x8C, 0x28, 0xFF);
        public Color UiGreen = new Color32(0x4C, 0xB8, 0x6B, 0xFF);
        public Color NodOrange = new Color32(0xE8, 0x7A, 0x1E, 0xFF);

        [Header("Fonts")]
        public TMP_FontAsset RegularUiFontTmp;
        public TMP_FontAsset MediumUiFontTmp;
        public TMP_FontAsset BoldUiFontTmp;
        public TMP_FontAsset RegularMapFontTmp;
        public Font RegularUiFont;
        /// <summary>
        /// The list starts empty, so a new asset has no text styles until some are added. The
        /// wrapper passes this list to TextStyling.
        /// </summary>
        public List<TextStyle> TextStyles = new List<TextStyle>();

        [Header("Sprites and assets")]
        public Sprite Logo;
        public UIManager ModernUiManager;

        [Header("Map")]
        public Color LabelColor = Color.white;
        public TMP_FontAsset RegularLabelFont;
        public TMP_FontAsset BoldLabelFont;
        public Color ClusterLabelColor = Color.white;
        public Color ClusterFillColor = new Color32(0x2E, 0x8B, 0xD8, 0xFF);
        public Color ClusterOutlineColor = new Color(1f, 1f, 1f, 0.6f);
        /// <summary>
        /// When this is left empty, the wrapper builds a map setup from the theme's name and UiDark
        /// colour instead.
        /// </summary>
        public ScriptableMapSetup MapSetup;
    }
}
