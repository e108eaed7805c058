/*
 * Adapts a ScriptableTheme asset to ITheme, IUiStyle and IMapStyle, and returns itself for both
 * styles so one object serves all three. Colours pass straight through from the asset on every
 * read. Fonts fall back along a chain: medium falls back to regular, bold to medium, the map font
 * to regular, regular label to the map font and bold label to bold, so every missing font ends at
 * the regular font and its OrDefault fallback. Text styling, the map setup and a substitute
 * UIManager are built on first use and cached, so later changes to the asset do not affect them
 * once built. Icon sets and UI elements come from LocalApplicationSettings, not from the asset.
 */
using System;
using Dorvorio.Startup;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.Theme
{
    /// <summary>
    /// The theme made from a scene's ScriptableTheme asset. Colours and fonts come from the asset;
    /// the icon sets and UI shapes are the scene's (LocalApplicationSettings). Unassigned art is a
    /// blank sprite and unassigned fonts the default font.
    /// </summary>
    public class ThemeFromScriptableObject : ITheme, IUiStyle, IMapStyle
    {
        /// <summary>
        /// This is the wrapped asset. Uncached properties read it on every access, so edits to the
        /// asset show up immediately in those properties.
        /// </summary>
        private readonly ScriptableTheme _theme;
        /// <summary>
        /// These fields stay null until the first read of TextStyling, ThemeMapSetup or
        /// ModernUiManager respectively. After that first read, the same instance is returned every
        /// time.
        /// </summary>
        private TextStyling _textStyling;
        private MapSetup _mapSetup;
        private UIManager _modernUiManager;

        /// <summary>
        /// Wraps the asset; <paramref name="index"/> is its position in the scene's theme list.
        /// </summary>
        public ThemeFromScriptableObject(ScriptableTheme theme, int index)
        {
            // A null asset is rejected here, so no property can later fail by dereferencing a
            // missing theme.
            _theme = theme ?? throw new ArgumentNullException(nameof(theme));
            Index = index;
        }

        /// <inheritdoc />
        public int Index { get; }

        /// <inheritdoc />
        public string Name => _theme.name;

        /// <inheritdoc />
        public IUiStyle UiStyle => this;

        /// <inheritdoc />
        public IMapStyle MapStyle => this;

        /// <inheritdoc />
        public override string ToString() => $"{Name} ({Index})";

        #region IUiStyle

        /// <inheritdoc />
        public Color UiDark => _theme.UiDark;
        /// <inheritdoc />
        public Color UiMediumDark => _theme.UiMediumDark;
        /// <inheritdoc />
        public Color UiMedium => _theme.UiMedium;
        /// <inheritdoc />
        public Color UiLight => _theme.UiLight;
        /// <inheritdoc />
        public Color Button => _theme.Button;
        /// <inheritdoc />
        public Color IconColor => _theme.IconColor;
        /// <inheritdoc />
        public Color UiActivePrimary => _theme.UiActivePrimary;
        /// <inheritdoc />
        public Color UiActiveSecondary => _theme.UiActiveSecondary;
        /// <inheritdoc />
        public Color UiMainFontColor => _theme.UiMainFontColor;
        /// <inheritdoc />
        public Color UiSecondaryFontColor => _theme.UiSecondaryFontColor;
        /// <inheritdoc />
        public Color UiActiveFontColor => _theme.UiActiveFontColor;
        /// <inheritdoc />
        public Color UiBorderColor => _theme.UiBorderColor;
        /// <inheritdoc />
        public Color UiDropShadowColor => _theme.UiDropShadowColor;
        /// <inheritdoc />
        public Color WidgetBackgroundColor => _theme.WidgetBackgroundColor;
        /// <inheritdoc />
        public Color UiBlue => _theme.UiBlue;
        /// <inheritdoc />
        public Color UiRed => _theme.UiRed;
        /// <inheritdoc />
        public Color UiYellow => _theme.UiYellow;
        /// <inheritdoc />
        public Color UiOrange => _theme.UiOrange;
        /// <inheritdoc />
        public Color UiGreen => _theme.UiGreen;
        /// <inheritdoc />
        public Color NodOrange => _theme.NodOrange;

        /// <inheritdoc />
        public TMP_FontAsset RegularUiFontTmp => _theme.RegularUiFontTmp.OrDefault();
        /// <inheritdoc />
        public TMP_FontAsset MediumUiFontTmp => _theme.MediumUiFontTmp != null ? _theme.MediumUiFontTmp : RegularUiFontTmp;
        /// <inheritdoc />
        public TMP_FontAsset BoldUiFontTmp => _theme.BoldUiFontTmp != null ? _theme.BoldUiFontTmp : MediumUiFontTmp;
        /// <inheritdoc />
        public TMP_FontAsset RegularMapFontTmp => _theme.RegularMapFontTmp != null ? _theme.RegularMapFontTmp : RegularUiFontTmp;
        /// <inheritdoc />
        public Font RegularUiFont => _theme.RegularUiFont.OrDefault();

        /// <inheritdoc />
        public TextStyling TextStyling => _textStyling ??= new TextStyling(_theme.TextStyles, RegularUiFontTmp, BoldUiFontTmp, RegularUiFont);

        /// <inheritdoc />
        public Sprite Logo => _theme.Logo.OrBlank();

        /// <inheritdoc />
        public Sprite EnvironmentIcon => SceneInitBase.CurrentEnvironmentIcon.OrBlank();

        /// <inheritdoc />
        public UserInterfaceIconSet UiIcons => LocalApplicationSettings.UiIcons;

        /// <inheritdoc />
        public DataTypeIconSet DataTypeIcons => LocalApplicationSettings.DataTypeIcons;

        /// <inheritdoc />
        public UserInterfaceElements UiElements => LocalApplicationSettings.UiElements;

        /// <inheritdoc />
        public UIManager ModernUiManager
        {
            get
            {
                // Unity's overloaded != also treats a destroyed asset as missing, so a deleted
                // manager falls through to the substitute below.
                if (_theme.ModernUiManager != null)
                {
                    return _theme.ModernUiManager;
                }
                // One empty UIManager instance is created on the first need and then reused.
                // Because of ??=, repeated reads do not create a new ScriptableObject each time.
                return _modernUiManager ??= ScriptableObject.CreateInstance<UIManager>();
            }
        }

        /// <inheritdoc />
        public Color GetBackgroundColor(BackgroundColorType type)
        {
            // None maps to Color.clear, which is fully transparent. Every other named type maps to
            // the matching colour property. Any undefined value cast to the enum throws
            // ArgumentOutOfRangeException.
            return type switch
            {
                BackgroundColorType.None => Color.clear,
                BackgroundColorType.Dark => UiDark,
                BackgroundColorType.MediumDark => UiMediumDark,
                BackgroundColorType.Medium => UiMedium,
                BackgroundColorType.Light => UiLight,
                BackgroundColorType.Widget => WidgetBackgroundColor,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        #endregion

        #region IMapStyle

        /// <inheritdoc />
        public Color LabelColor => _theme.LabelColor;
        /// <inheritdoc />
        public TMP_FontAsset RegularLabelFont => _theme.RegularLabelFont != null ? _theme.RegularLabelFont : RegularMapFontTmp;
        /// <inheritdoc />
        public TMP_FontAsset BoldLabelFont => _theme.BoldLabelFont != null ? _theme.BoldLabelFont : BoldUiFontTmp;
        /// <inheritdoc />
        public Color ClusterLabelColor => _theme.ClusterLabelColor;
        /// <inheritdoc />
        public Color ClusterFillColor => _theme.ClusterFillColor;
        /// <inheritdoc />
        public Color ClusterOutlineColor => _theme.ClusterOutlineColor;

        /// <inheritdoc />
        public MapSetup ThemeMapSetup =>
            _mapSetup ??= _theme.MapSetup != null
                ? new MapSetup(_theme.MapSetup)
                : new MapSetup(Guid.Empty, Name, UiDark);

        #endregion
    }
}
