using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.Theme
{
    /// <summary>
    /// The colours, fonts and sprites the user interface is styled with.
    /// </summary>
    public interface IUiStyle
    {
        /// <summary>Darkest background colour (panels, windows).</summary>
        Color UiDark { get; }

        /// <summary>Background between dark and medium.</summary>
        Color UiMediumDark { get; }

        /// <summary>Medium background colour (rows, fields).</summary>
        Color UiMedium { get; }

        /// <summary>Lightest background colour.</summary>
        Color UiLight { get; }

        /// <summary>Idle colour of buttons.</summary>
        Color Button { get; }

        /// <summary>Colour of icons.</summary>
        Color IconColor { get; }

        /// <summary>Accent colour of active/pressed elements.</summary>
        Color UiActivePrimary { get; }

        /// <summary>Accent colour of hovered elements.</summary>
        Color UiActiveSecondary { get; }

        /// <summary>Main text colour.</summary>
        Color UiMainFontColor { get; }

        /// <summary>Dimmed text colour.</summary>
        Color UiSecondaryFontColor { get; }

        /// <summary>Text colour on an active (accent) background.</summary>
        Color UiActiveFontColor { get; }

        /// <summary>Colour of borders and separators.</summary>
        Color UiBorderColor { get; }

        /// <summary>Colour of drop shadows.</summary>
        Color UiDropShadowColor { get; }

        /// <summary>Background colour of map widgets.</summary>
        Color WidgetBackgroundColor { get; }

        /// <summary>Signal colour blue.</summary>
        Color UiBlue { get; }

        /// <summary>Signal colour red (errors, delete).</summary>
        Color UiRed { get; }

        /// <summary>Signal colour yellow (warnings).</summary>
        Color UiYellow { get; }

        /// <summary>Signal colour orange (highlights).</summary>
        Color UiOrange { get; }

        /// <summary>Signal colour green (success).</summary>
        Color UiGreen { get; }

        /// <summary>Orange of the national data sources.</summary>
        Color NodOrange { get; }

        /// <summary>Regular text font (TextMesh Pro).</summary>
        TMP_FontAsset RegularUiFontTmp { get; }

        /// <summary>Medium-weight text font (TextMesh Pro).</summary>
        TMP_FontAsset MediumUiFontTmp { get; }

        /// <summary>Bold text font (TextMesh Pro).</summary>
        TMP_FontAsset BoldUiFontTmp { get; }

        /// <summary>Regular font of map texts (TextMesh Pro).</summary>
        TMP_FontAsset RegularMapFontTmp { get; }

        /// <summary>Regular text font for legacy UI texts.</summary>
        Font RegularUiFont { get; }

        /// <summary>Font and size of each text type.</summary>
        TextStyling TextStyling { get; }

        /// <summary>The application logo.</summary>
        Sprite Logo { get; }

        /// <summary>The icon of the environment (dev, uat, prod) the build talks to.</summary>
        Sprite EnvironmentIcon { get; }

        /// <summary>Icons of the user interface.</summary>
        UserInterfaceIconSet UiIcons { get; }

        /// <summary>Icons of the data types.</summary>
        DataTypeIconSet DataTypeIcons { get; }

        /// <summary>Sprites of the UI shapes (fills, outlines, handles).</summary>
        UserInterfaceElements UiElements { get; }

        /// <summary>The Modern UI Pack manager asset that styles that pack's elements.</summary>
        UIManager ModernUiManager { get; }

        /// <summary>
        /// The colour of the given background type; clear for None.
        /// </summary>
        Color GetBackgroundColor(BackgroundColorType type);
    }
}
