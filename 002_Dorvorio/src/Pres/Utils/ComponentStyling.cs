/*
 * Applies the current theme's colours, sprites, fonts and sizes to Unity UI, TextMeshPro and
 * third-party widgets through extension methods, along with a few tweens and general helpers.
 * Selectable colouring goes through BackgroundColors and GraphicsColors, which build ColorBlocks
 * from the theme, and through SetSelectableColors, which gathers tint targets in a shared static
 * list and hands them to a MultiGraphicsColorTintSelectable on the object. The per-widget stylers
 * find their parts by fixed child names or child indices, then call the text stylers and
 * selectable colour setters on those parts. The text stylers read the theme from
 * ApplicationSettings, not from the style argument the widget stylers receive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Styling;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Startup;
using Michsky.UI.ModernUIPack;
using SLS.Widgets.Table;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.Utils
{
	/// <summary>
	/// Every member is static and holds no state between calls except the scratch tint-target list.
	/// Colour blocks are rebuilt from the theme each time they are read, so a theme change shows up
	/// on the next styling call.
	/// </summary>
	public static class ComponentStyling
	{
		#region Nested types

		/// <summary>
		/// Background ColorBlocks, one per SelectableStyle. Most use the theme's secondary active
		/// colour for hover and selection and its primary active colour for press, and differ only
		/// in the idle colour.
		/// </summary>
		public static class BackgroundColors
		{
			public static ColorBlock Standard => GetBasic(Style.Button);

			public static ColorBlock Active => GetBasic(Style.UiActivePrimary);

			public static ColorBlock Dark => GetBasic(Style.UiDark);

			/// <summary>
			/// The subtle variants keep a darker tone on hover and press, not the active colours,
			/// so the background barely changes under the pointer.
			/// </summary>
			public static ColorBlock DarkSubtle => MakeColorBlock(Style.UiDark, Style.UiMediumDark, Style.UiMediumDark);

			public static ColorBlock Medium => GetBasic(Style.UiMedium);

			public static ColorBlock MediumSubtle => MakeColorBlock(Style.UiMedium, Style.UiMediumDark, Style.UiMediumDark);

			public static ColorBlock ListItem => Medium;

			/// <summary>
			/// The hover colour sits halfway between the secondary active colour and the icon
			/// colour (Lerp at 0.5), so an icon brightens less on hover than on press.
			/// </summary>
			public static ColorBlock Icon => MakeColorBlock(Style.IconColor, Color.Lerp(Style.UiActiveSecondary, Style.IconColor, 0.5f), Style.UiActivePrimary);

			/// <summary>
			/// The idle colour is the icon colour with alpha 0, so the background only appears on
			/// hover or press.
			/// </summary>
			public static ColorBlock InvisibleIdle => GetBasic(Style.IconColor.Alpha(0));

			public static ColorBlock Link => MakeColorBlock(Style.UiMainFontColor, Style.UiActiveSecondary, Style.UiActivePrimary);

			public static ColorBlock InvalidLink => MakeColorBlock(Style.UiMainFontColor, Style.UiActiveSecondary.Gray(), Style.UiActivePrimary);

			/// <summary>
			/// Shared builder for the styles that differ only by idle colour: hover is
			/// UiActiveSecondary and press is UiActivePrimary.
			/// </summary>
			private static ColorBlock GetBasic(Color idleColor)
			{
				return MakeColorBlock(idleColor, Style.UiActiveSecondary, Style.UiActivePrimary);
			}

			public static ColorBlock GetColors(SelectableStyle style)
			{
				// Maps each enum value to its block. A value with no case here throws
				// ArgumentOutOfRangeException, so a new SelectableStyle needs an entry both here
				// and in GetContrastType.
				return style switch
				{
					SelectableStyle.Standard => Standard,
					SelectableStyle.Active => Active,
					SelectableStyle.Dark => Dark,
					SelectableStyle.DarkSubtle => DarkSubtle,
					SelectableStyle.Medium => Medium,
					SelectableStyle.MediumSubtle => MediumSubtle,
					SelectableStyle.ListItem => ListItem,
					SelectableStyle.Icon => Icon,
					SelectableStyle.InvisibleIdle => InvisibleIdle,
					SelectableStyle.Link => Link,
					SelectableStyle.InvalidLink => InvalidLink,
					_ => throw new ArgumentOutOfRangeException(nameof(style), style, null)
				};
			}
		}

		/// <summary>
		/// ColorBlocks for the text and icon children of a selectable. They are chosen by
		/// GraphicsContrast so the children stay readable against the background colour of each
		/// state.
		/// </summary>
		public static class GraphicsColors
		{
			/// <summary>
			/// Hover: children use the icon colour while idle and switch to the active font colour
			/// on hover and press, to contrast with the active-coloured background.
			/// </summary>
			public static ColorBlock HoverContrast => MakeColorBlock(Style.IconColor, Style.UiActiveFontColor, Style.UiActiveFontColor);

			/// <summary>
			/// Idle: the active font colour in every state, for backgrounds that are already
			/// coloured while idle, such as Active.
			/// </summary>
			public static ColorBlock IdleContrast => MakeColorBlock(Style.UiActiveFontColor, Style.UiActiveFontColor, Style.UiActiveFontColor);

			public static ColorBlock NoContrast => MakeColorBlock(Style.IconColor, Style.IconColor, Style.IconColor);

			public static ColorBlock GetColors(GraphicsContrast contrastType)
			{
				// An unknown GraphicsContrast value throws ArgumentOutOfRangeException, as in
				// BackgroundColors.GetColors.
				return contrastType switch
				{
					GraphicsContrast.None => NoContrast,
					GraphicsContrast.Idle => IdleContrast,
					GraphicsContrast.Hover => HoverContrast,
					_ => throw new ArgumentOutOfRangeException(nameof(contrastType), contrastType, null)
				};
			}
		}

		#endregion

		/// <summary>
		/// A scratch buffer shared by every call. It is cleared before use, and SetSelectableColors
		/// copies it with ToArray before clearing it again, so it holds nothing between calls that
		/// complete.
		/// </summary>
		private readonly static List<TintTarget> _tintTargetCache = new();
		
		/// <summary>
		/// Read again on every access, so the global-theme helpers always use the theme currently
		/// set in ApplicationSettings.
		/// </summary>
		private static IUiStyle Style => ApplicationSettings.Theme.UiStyle;

        private static UserInterfaceElements UiShapes => Style.UiElements;


        #region Styling

        /// <summary>
        /// Uses the theme's ButtonFill sprite. The overload below takes any sprite; neither touches
        /// colours.
        /// </summary>
        public static void SetButtonSprite(this Button btn)
        {
	        btn.image.sprite = UiShapes.ButtonFill;
        }

        public static void SetButtonSprite(this Button btn, Sprite sprite)
        {
	        btn.image.sprite = sprite;
        }
        
        
        /// <summary>
        /// A graphic counts as an icon when its GameObject name contains "icon" in any letter case,
        /// for example "IconLeft" or "searchICON". Null counts as not an icon.
        /// </summary>
        private static bool IsIcon(RectTransform rectTr) => rectTr != null && rectTr.name.ToLower().Contains("icon");

        private static bool IsIcon(Image image) => image != null && image.name.ToLower().Contains("icon");

        /// <summary>
        /// Style whole selectable default themed button/toggle/dropdown. Adds background, coloring, and icon coloring
        /// </summary>
        public static void StyleSelectable(this Selectable button, IUiStyle style, DropdownStyle type = DropdownStyle.Regular)
        {
	        // Only selectables whose own Image is not itself an icon get the border/fill styling.
	        // Without an Image, or with one named like an icon, the call does nothing.
	        var buttonBg = button.GetComponent<Image>();
            if (!buttonBg || IsIcon(buttonBg)) return;

            // EnsureComponent reuses an existing styler, so styling the same selectable twice
            // keeps a single BorderFillSelectableStyler.
            var colors = button.EnsureComponent<BorderFillSelectableStyler>();
            colors.Style(button, buttonBg, style, type);
        }
        
        /// <summary>
        /// Style whole button like a default themed button, with hover/press color box.
        /// showGlow adds a soft glow in the active colour around the button; hover makes its text
        /// and icons switch to the contrast colour on hover whatever the style's own contrast.
        /// </summary>
        /// <param name="hasIcon">False leaves the colour of icon children as it is; only texts are styled.</param>
        public static void StyleButton(this Button button, IUiStyle style, SelectableStyle selectableStyle = SelectableStyle.Standard, bool setBackgroundSprite = true,
	        bool showGlow = false, bool hover = false, bool hasIcon = true)
        {
	        // Texts and icons are coloured before the tint setup, so the children already have
	        // their theme colours when the tint component takes over.
	        button.StyleSubElements(style, hasIcon);
	        // When hover is true, the Hover contrast and the direct-child texts and icons are
	        // forced whatever the style's own mapping. Otherwise SetSelectableColors picks the
	        // contrast from the style and only collects children if that contrast is not None.
	        if (hover)
		        SetSelectableColors(button, selectableStyle, GraphicsContrast.Hover, button.GetSubGraphics().ToArray());
	        else
		        SetSelectableColors(button, selectableStyle);

	        if (showGlow)
	        {
		        // The glow is the primary active colour at alpha 0.35, centred with no offset and
		        // spread 4 units on each axis.
		        var glow = button.EnsureComponent<SoftShadow>();
		        glow.effectColor = style.UiActivePrimary.Alpha(0.35f);
		        glow.effectPosition = Vector2.zero;
		        glow.effectDistance = Vector2.one * 4f;
	        }

	        if (!setBackgroundSprite) return;
	        // Icon, link and invisible styles keep their sprite. Every other style gets the input
	        // element fill, and only when the button's Image is also its target graphic, so a
	        // separate target is never re-sprited.
	        switch (selectableStyle)
	        {
		        case SelectableStyle.InvisibleIdle:
		        case SelectableStyle.Icon:
		        case SelectableStyle.Link:
		        case SelectableStyle.InvalidLink:
			        break;
		        default:
		        {
			        var buttonBg = button.GetComponent<Image>();
			        if (buttonBg && buttonBg == button.targetGraphic as Image)
			        {
				        buttonBg.sprite = style.UiElements.InputElementFill;
			        }

			        break;
		        }
	        }
        }

        public static IEnumerable<Graphic> GetSubGraphics(this Selectable selectable)
        {
	        // Enumerating a Transform visits direct children only. Each child can yield a legacy
	        // Text, a TextMeshProUGUI and an icon-named Image, so one child may give several
	        // graphics. The sequence is lazy, and callers materialise it with ToArray.
	        foreach (Transform child in selectable.transform)
	        {
		        var text = child.GetComponent<Text>();
		        var textTmp = child.GetComponent<TextMeshProUGUI>();
		        var icon = child.GetComponent<Image>();

		        if (text) yield return text;
		        if (textTmp) yield return textTmp;
		        if (IsIcon(icon)) yield return icon;
	        }
        }

        public static void StyleSubElements(this Selectable button, IUiStyle style, bool styleIcons = true)
        {

            foreach (Transform child in button.transform)
            {
                // TMP_Text catches both UI and world-space TextMeshPro; legacy Text children are
                // skipped here. Each text gets the Regular type and the main font colour.
                var text = child.GetComponent<TMP_Text>();
                var icon = child.GetComponent<Image>();

                if (text) StyleText(text);
                if (styleIcons && IsIcon(icon)) icon.color = style.IconColor;
            }
        }

		/// <summary>
		/// The disabled colour defaults to the normal colour at half alpha.
		/// </summary>
		private static ColorBlock MakeColorBlock(Color normalColor, Color highlightedColor, Color pressedColor)
		{
			return MakeColorBlock(normalColor, highlightedColor, pressedColor, normalColor.Alpha(0.5f));
		}
		
		private static ColorBlock MakeColorBlock(Color normalColor, Color highlightedColor, Color pressedColor, Color inactiveColor)
		{
			// The selected colour reuses the highlighted colour, so a selected selectable looks
			// like a hovered one. The multiplier of 1 leaves colours as given, and state changes
			// fade over 0.1 seconds.
			return new ColorBlock
			{
				normalColor = normalColor,
				highlightedColor = highlightedColor,
				selectedColor = highlightedColor,
				pressedColor = pressedColor,
				disabledColor = inactiveColor,
				colorMultiplier = 1f,
				fadeDuration = 0.1f
			};
		}
		
		/// <summary>
        /// Set normal, highlight, pressed and hightlight text colors of a selectable
        /// </summary>
        public static void SetSelectableColorsCustom(this Selectable selectableObject, Color normalColor, Color highlightedColor, Color pressedColor, bool addGraphicsHoverContrast = true)
        {
	        // The inactive colour is the normal colour at half alpha, as in MakeColorBlock.
	        selectableObject.SetSelectableColorsCustom(normalColor, highlightedColor, pressedColor, normalColor.Alpha(0.5f), addGraphicsHoverContrast);
        }
        
        /// <summary>
        /// Set normal, highlight, pressed and hightlight text colors of a selectable
        /// </summary>
        public static void SetSelectableColorsCustom(this Selectable selectableObject, Color normalColor, Color highlightedColor, Color pressedColor, Color inactiveColor, bool addGraphicsHoverContrast)
        {
	        var colors = MakeColorBlock(normalColor, highlightedColor, pressedColor, inactiveColor);

            // Navigation is turned off, so keyboard or gamepad navigation never moves focus onto
            // or away from this selectable.
            selectableObject.colors = colors;
            selectableObject.navigation = new Navigation { mode = Navigation.Mode.None };
            
			if (selectableObject.targetGraphic != null)
            {
	            // Unity's colour tint multiplies the block colour with the graphic's own colour.
	            // White makes the block's colours show as given.
	            selectableObject.targetGraphic.color = Color.white;
            }

			if (!addGraphicsHoverContrast)
            {
	            // With contrast off, any earlier multi-graphic tint component is removed so it no
	            // longer overrides the plain ColorBlock set above.
	            selectableObject.TryRemoveComponent<MultiGraphicsColorTintSelectable>();
            }

            // Also contrast-color other child graphics to improve hover state contrast
            if (addGraphicsHoverContrast)
            {
	            // The target graphic is tinted with the custom block and the sub-graphics with
	            // HoverContrast.
	            _tintTargetCache.Clear();
	            
	            if (selectableObject.targetGraphic)
	            {
		            _tintTargetCache.Add(new(selectableObject.targetGraphic, colors));
	            }
	            
	            _tintTargetCache.Add(new(selectableObject.GetSubGraphics().ToArray(), GraphicsColors.HoverContrast));
            }
        }

        public static void SetTintedSelectableColor(this Selectable selectable, Color color)
        {
	        // Example: for colour alpha 1, normal alpha is 0.8, highlighted 1, pressed 0.5, and
	        // disabled is the normal colour at half alpha (0.5). Child contrast is off.
	        var basicColor = color.Alpha(color.a * 0.8f);
	        var highlightColor = color;
	        var pressColor = color.Alpha(color.a * 0.5f);
	        selectable.SetSelectableColorsCustom(basicColor, highlightColor, pressColor, false);
        }
        
        /// <summary>
        /// Sets the colors of the standard selectable style (the style given when none is named).
        /// </summary>
        public static void SetSelectableColors(this Selectable selectable)
        {
	        // Passes the Standard style explicitly to the overload that takes a style.
	        selectable.SetSelectableColors(SelectableStyle.Standard);
        }

        /// <summary>
        /// Sets selectable colors for button type, background target graphic and adjacent text and icon children
        /// </summary>
        public static void SetSelectableColors(this Selectable selectable, SelectableStyle selectableStyle = SelectableStyle.Standard)
        {
	        IEnumerable<Graphic> allSubGraphics = null;
	        // Sub-graphics are gathered only for styles whose contrast is not None. For Icon, Link
	        // and InvalidLink the array stays null, so only the background gets a tint target.
	        if (selectableStyle.HasContrastType())
	        {
		        allSubGraphics = selectable.GetSubGraphics().ToArray();
	        }
	        SetSelectableColors(selectable, selectableStyle, allSubGraphics?.ToArray());
        }

        /// <summary>
        /// Sets selectable colors for button type, background target graphic and direct-given children graphics to fit type's hover contrast
        /// </summary>
        public static void SetSelectableColors(this Selectable selectable, SelectableStyle selectableStyle, params Graphic[] graphics)
        {
	        // The contrast comes from the style, for example Hover for Standard and Idle for
	        // Active.
	        selectable.SetSelectableColors(selectableStyle, selectableStyle.GetContrastType(), graphics);
        }

        /// <summary>
        /// This is where the colouring is applied: the background colours go to the target graphic
        /// and the contrast colours to the given graphics, both through one
        /// MultiGraphicsColorTintSelectable.
        /// </summary>
        public static void SetSelectableColors(this Selectable selectable, SelectableStyle selectableStyle, GraphicsContrast contrastType, IEnumerable<Graphic> graphics)
        {
            var bgColors = BackgroundColors.GetColors(selectableStyle);
            var contrastColors = GraphicsColors.GetColors(contrastType);
            
            _tintTargetCache.Clear();
            // A missing target graphic, or one with alpha 0, gets no tint target, so a fully
            // transparent background stays untouched.
            if (selectable.targetGraphic && selectable.targetGraphic.color.a > 0)
            {
	            _tintTargetCache.Add(new(selectable.targetGraphic, bgColors));
            }
			// A null graphics array adds no contrast target. An empty one adds a target holding no
			// graphics.
			if (graphics != null)
			{
				_tintTargetCache.Add(new(graphics.ToArray(), contrastColors));
			}
            
            // The component is reused if present, and its targets are replaced, not merged.
            // ForceRefreshColors applies the current state's colours straight away, so no pointer
            // event is needed first.
            var colorTint = selectable.EnsureComponent<MultiGraphicsColorTintSelectable>();
            colorTint.TintTargets = _tintTargetCache.ToArray();
            colorTint.ForceRefreshColors();
            // The buffer is cleared again after the ToArray copy, so the next caller starts empty.
            _tintTargetCache.Clear();
        }

        /// <summary>
        /// Style legacy text with the themed font and size of given text type, and main font color unless overridden
        /// </summary>
        public static void StyleLegacyText(this Text legacyText, TextType type, Color? overrideColor = null)
        {
	        try
	        {
		        // Font and size come from the theme's entry for the text type. Any exception from
		        // the lookup or the assignments is logged instead of thrown, and the text may be
		        // left partly styled.
		        var properties = Style.TextStyling.Styles[type];
		        legacyText.font = properties.LegacyFontFile;
		        legacyText.fontSize = properties.FontSize;
		        legacyText.color = overrideColor ?? Style.UiMainFontColor;
	        }
	        catch (Exception e)
	        {
		        Debug.LogError($"Failed styling text. Missing TextProperty-implementation? {e}");
	        }
        }
        
        public static void StyleTextKeepAlpha(this TMP_Text text, TextType type)
        {
	        // Keeps the text's current alpha on the main font colour. For example, a text at alpha
	        // 0.4 stays at 0.4 while its RGB changes to the theme's.
	        text.StyleText(type, Style.UiMainFontColor.Alpha(text.color.a));
        }

        public static void StyleText(this TMP_Text text, TextType type = TextType.Regular, Color? overrideColor = null)
        {
	        try
	        {
		        // Same lookup and error logging as StyleLegacyText, but with the TMP font asset.
		        // The override colour wins over the main font colour when given.
		        var properties = Style.TextStyling.Styles[type];
		        text.font = properties.FontFile;
		        text.fontSize = properties.FontSize;
		        text.color = overrideColor ?? Style.UiMainFontColor;
	        }
	        catch (Exception e)
	        {
		        Debug.LogError($"Failed styling text. Missing TextProperty-implementation? {e}");
	        }
        }

		public static void StyleText(this IEnumerable<TMP_Text> text, TextType type = TextType.Regular)
		{
			foreach (var t in text)
			{
				// Null entries are skipped, so a list with missing references can be styled in one
				// call.
				if (t != null)
				{
					t.StyleText(type);
				}
			}
		}

		public static void StyleTextKeepSize(this IEnumerable<TMP_Text> text)
		{
			foreach (var t in text)
			{
				// There is no null check here: a null entry reaches StyleTextKeepSize, which
				// returns without changes.
				t.StyleTextKeepSize();
			}
		}

		/// <summary>
		/// Styles each text, keeping its size.
		/// </summary>
		public static void StyleTextKeepSize(params TMP_Text[] texts)
		{
			((IEnumerable<TMP_Text>)texts).StyleTextKeepSize();
		}

		public static void StyleTextKeepSize(this Text text)
		{
			if (!text) return;
			// Reads the current size first, because StyleTextCustomSize writes whatever size it is
			// given.
			text.StyleTextCustomSize(text.fontSize);
		}
		
		public static void StyleTextCustomSize(this Text text, int fontSize)
		{
			if (!text) return;
			var si = Style;
			// Best fit is switched off so the fixed font size set below is the size actually
			// shown.
			text.resizeTextForBestFit = false;
			text.font = si.RegularUiFont;
			text.color = si.UiMainFontColor;
			text.fontSize = fontSize;
		}
		
		public static void StyleTextKeepSize(this TMP_Text text)
		{
			// A null text gives size 0 here, and then StyleTextCustomSize returns before using it.
			text.StyleTextCustomSize(text?.fontSize ?? 0);
		}
		
		public static void StyleTextCustomSize(this TMP_Text text, float fontSize)
		{
			if (!text) return;
			var si = Style;
			// Unlike StyleText, this uses the theme's regular TMP font whatever the text type, and
			// keeps the size the caller gives.
			text.font = si.RegularUiFontTmp;
			text.color = si.UiMainFontColor;
			text.fontSize = fontSize;
		}
		
		public static void StyleIcons(this IEnumerable<Image> icons, IUiStyle style)
		{
			foreach (var icon in icons)
			{
				icon.StyleIcon(style);
			}
		}
		public static void StyleIcon(this Image icon, IUiStyle style)
		{
			// Only the colour changes; the sprite and alpha source is the icon colour itself.
			icon.color = style.IconColor;
		}

		public static void StyleBorders(this IEnumerable<Image> borders, IUiStyle style, Color? blendColor = null)
		{
			foreach (var border in borders)
			{
				border.StyleBorder(style, blendColor);
			}
		}
		
		public static void StyleBorder(this Image border, IUiStyle style, Color? blendColor = null)
		{
			if (border == null) return;
			// With a blend colour, the border is halfway between the icon colour and it: white
			// with black gives mid-grey at alpha 1. Without one, it is the icon colour at half
			// alpha.
			border.color = blendColor != null ? Color.Lerp(style.IconColor, blendColor.Value, 0.5f) : style.IconColor.Alpha(0.5f);
		}

		/// <summary>
		/// Style link button
		/// </summary>
		public static void StyleLink(this Button button, TMP_Text text, IUiStyle style)
		{
			// The text becomes the tint target and the raycast target, so clicks and colour states
			// follow the text itself rather than a background.
			button.targetGraphic = text;
			text.StyleText();
			text.raycastTarget = true;
			button.SetSelectableColorsCustom(style.UiMainFontColor, style.UiActiveSecondary, style.UiActivePrimary, false);
		}
		
		/// <summary>
		/// Style link button
		/// </summary>
		public static void StyleLink(this Button button, Text text, IUiStyle style)
		{
			// Same as the TMP overload, except the legacy text keeps its size.
			button.targetGraphic = text;
			text.StyleTextKeepSize();
			text.raycastTarget = true;
			button.SetSelectableColorsCustom(style.UiMainFontColor, style.UiActiveSecondary, style.UiActivePrimary, false);
		}

		/// <summary>
		/// Style input field
		/// </summary>
		public static void StyleInputField(this InputField inputField, IUiStyle style, int fontSize = 12, bool disableBg = true)
		{
			// Font and main colour come first; the size is overwritten below with fontSize.
			inputField.textComponent.StyleTextKeepSize();

			if (inputField.placeholder?.GetComponent<Text>())
			{
				var placeholder = inputField.placeholder.GetComponent<Text>();
				placeholder.fontStyle = FontStyle.Normal;
				// The size is first kept, then overwritten with fontSize on the next line, and the
				// half alpha is applied after StyleTextCustomSize so the placeholder stays faded.
				placeholder.StyleTextKeepSize();
				placeholder.StyleTextCustomSize(fontSize);
				// Half alpha is set after the colour from StyleTextCustomSize so it is not
				// overwritten.
				placeholder.color = placeholder.color.Alpha(0.5f);
				// The placeholder and text ignore raycasts so clicks reach the field itself.
				placeholder.raycastTarget = false;
			}
			
			inputField.selectionColor = style.UiActivePrimary;
			inputField.textComponent.StyleTextCustomSize(fontSize);
			inputField.textComponent.raycastTarget = false;

			// Field background
			var bg = inputField.GetComponent<Image>();
			if (bg)
			{
				// The background is the light theme colour at 0.75 alpha with the input field fill
				// sprite.
				bg.color = style.UiLight.Alpha(0.75f);
				bg.sprite = style.UiElements.InputFieldFill;
			}
			
			// Only direct children are checked. A child named exactly "Outline" becomes the tint
			// target with a sliced outline sprite. Other icon-named children get the icon colour.
			foreach (RectTransform child in inputField.transform)
			{
				switch (child.name)
				{
					case "Outline":
						var outline = child.GetComponent<Image>();
						inputField.targetGraphic = outline;
						outline.sprite = style.UiElements.InputFieldOutline;
						outline.type = Image.Type.Sliced;
						// The outline is half-alpha main font colour while idle, primary active on
						// hover and secondary active on press.
						inputField.SetSelectableColorsCustom(style.UiMainFontColor.Alpha(0.5f), style.UiActivePrimary, style.UiActiveSecondary);
						break;
					default:
						// Icon
						if (IsIcon(child))
						{
							child.GetComponent<Image>().color = style.IconColor;
						}

						break;
				}
			}
		}
		
		/// <param name="hasPlaceHolder">False leaves the placeholder as it is.</param>
		public static void StyleInputField(this TMP_InputField inputField, IUiStyle style, bool useRichText = false, bool hasPlaceHolder = true)
		{
			// Rich text is switched on or off for both display and editing together.
			inputField.isRichTextEditingAllowed = useRichText;
			inputField.richText = useRichText;
			
			// Mask
			if (!inputField.readOnly)
			{
				// For editable fields the field's own RectTransform becomes the text viewport and
				// RectMask2D clips to it, so long input scrolls inside the field instead of
				// spilling out. Read-only fields keep their viewport.
				inputField.textViewport = inputField.RectTr();
				inputField.textComponent.overflowMode = TextOverflowModes.ScrollRect;
				inputField.EnsureComponent<RectMask2D>();
			}
			
			// Input component
			inputField.textComponent.StyleText(TextType.InputElement);
			inputField.textComponent.raycastTarget = false; // Disable raycast on the text so mouse input can pass through to input field
			
			// Placeholder
			var placeholder = hasPlaceHolder ? inputField.placeholder?.GetComponent<TMP_Text>() : null;
			if (placeholder)
			{
				placeholder.StyleText(TextType.InputElement);
				// The placeholder is the main font colour at 0.75 alpha, after StyleText so it is
				// not reset.
				placeholder.color = style.UiMainFontColor.Alpha(0.75f);
				placeholder.raycastTarget = false;
			}

			// Field background
			var bg = inputField.GetComponent<Image>();
			if (bg)
			{
				bg.color = style.UiLight.Alpha(0.75f);
				// The TMP field uses the input element sprites, while the legacy overload uses the
				// input field sprites.
				bg.sprite = style.UiElements.InputElementFill;
			}
			
			foreach (RectTransform child in inputField.transform)
			{
				switch (child.name)
				{
					case "Outline":
						var outline = child.GetComponent<Image>();
						inputField.targetGraphic = outline;
						outline.sprite = style.UiElements.InputElementOutline;
						outline.type = Image.Type.Sliced;
						inputField.SetSelectableColorsCustom(style.UiMainFontColor.Alpha(0.5f), style.UiActivePrimary, style.UiActiveSecondary);
						break;
					default:
						// Icon
						if (IsIcon(child))
						{
							child.GetComponent<Image>().color = style.IconColor;
						}

						break;
				}
			}

			// Runs last and replaces the tint targets set by the Outline branch. The target
			// graphic, the outline if found, gets the Standard colours when its alpha is above 0.
			// The text component gets NoContrast, so it keeps the icon colour in every state.
			inputField.SetSelectableColors(SelectableStyle.Standard, GraphicsContrast.None, new[] { inputField.textComponent });
		}
		
		/// <summary>
		/// Style input field with bottom-border only. Sizes the text input according to the field size.
		/// </summary>
		public static void StyleUnderlinedInputField(this TMP_InputField inputField, IUiStyle style)
		{
			// The field keeps its current text size, passed as the size argument of the overload
			// it calls.
			inputField.StyleUnderlinedInputField(style, inputField.textComponent.fontSize);
		}
		
		/// <summary>
		/// Style input field with bottom-border only, sets given font size.
		/// </summary>
		public static void StyleUnderlinedInputField(this TMP_InputField inputField, IUiStyle style, float fontSize)
		{
			// The text's font, main colour and size are set first; the underline colour depends on
			// them.
			inputField.textComponent.StyleTextCustomSize(fontSize);
			// The underline colour is half the alpha of the text colour just applied, so this must
			// follow StyleTextCustomSize.
			inputField.targetGraphic.color = inputField.textComponent.color.Alpha(0.5f);

			// The caret is 1 pixel wide in the icon colour, and the selection highlight is the
			// primary active colour at half alpha.
			inputField.caretWidth = 1;
			inputField.caretColor = style.IconColor;
			inputField.selectionColor = style.UiActivePrimary.Alpha(0.5f);
			// With the Icon style the contrast is None, so only the target graphic is tinted and
			// the text keeps its colour.
			inputField.SetSelectableColors(SelectableStyle.Icon);

			// GetComponentsInChildren also returns the field itself and every descendant at any
			// depth, not just direct children.
			foreach (RectTransform child in inputField.GetComponentsInChildren<RectTransform>())
			{
				switch (child.name)
				{
					case "Background":
						// The "Background" child becomes the underline: pivot (0.5, 0), size delta
						// (0, 1) and anchored position zero, drawn in the icon colour.
						child.pivot = Vector2.right * 0.5f;
						child.sizeDelta = Vector2.up;
						child.anchoredPosition = Vector2.zero;
						child.GetComponent<Image>().color = style.IconColor;
						break;
					default:
						// Icon
						if (IsIcon(child))
						{
							child.GetComponent<Image>().color = style.IconColor;
						}

						break;
				}
			}
		}

		/// <summary>
		/// Bind toggle to standard on/off sprite changer. Always plays on/off click sound.
		/// </summary>
		public static void StyleToggle(this Toggle toggle, IUiStyle style)
		{
			// The sprite swap component is reused if present, and SetTheme passes on the style.
			var swap = toggle.EnsureComponent<ToggleButtonSpriteSwap>();
			swap.SetTheme(style);
		}

		/// <summary>
		/// Style toggle as icon toggle; colors and sprites depend on its on-state
		/// </summary>
		public static void StyleIconToggle(this Toggle toggle, IUiStyle style, bool overrideColors = false, bool overrideSprites = false, bool tween = false)
		{
			// Uses the toggle's current on-state. The overload below takes the state explicitly,
			// so it also works for selectables that are not toggles.
			StyleIconToggle(toggle, toggle.isOn, style, overrideColors, overrideSprites, tween);
		}
		public static void StyleIconToggle(this Selectable selectable, bool isOn, IUiStyle style, bool overrideColors = false, bool overrideSprites = false, bool tween = false)
		{
			void TweenColor(Graphic graphic)
			{
				// The graphic takes the icon colour at its current alpha, then fades to alpha 1
				// over 0.2 seconds. A faded graphic animates in; an opaque one just changes
				// colour.
				if (!graphic) return;
				graphic.color = style.IconColor.Alpha(graphic.color.a);
				graphic.DOFade(1, 0.2f);
			}

			// The selectable must have an Image. It becomes the target graphic and is sliced, and
			// a missing Image fails at the sliced assignment.
			var bg = selectable.GetComponent<Image>();
			selectable.targetGraphic = bg;
			bg.type = Image.Type.Sliced;

			if (!overrideColors)
			{
				// On uses the Hover contrast for the children and off uses None, so the children's
				// colours reflect the toggle state.
				selectable.SetSelectableColors(SelectableStyle.Standard, isOn ? GraphicsContrast.Hover : GraphicsContrast.None, selectable.GetSubGraphics().ToArray());
			}
			
			if (!overrideSprites)
			{
				// On shows the input element fill and off shows its outline.
				bg.sprite = isOn ? style.UiElements.InputElementFill : style.UiElements.InputElementOutline;
			}

			if (tween)
			{
				TweenTogglePop(selectable.RectTr(), isOn);
			}
			else
			{
				// Without a tween the scale is reset at once, which cancels any scale left by an
				// earlier pop.
				selectable.transform.localScale = Vector3.one;
			}

			// Direct children only: icon-named children are recoloured, and a child named exactly
			// "Text" is restyled, with legacy text keeping its size.
			foreach (RectTransform child in selectable.transform)
			{
				if (IsIcon(child))
				{
					TweenColor(child.GetComponent<Image>());
				}
				else if (child.name == "Text")
				{
					var tmpText = child.GetComponent<TMP_Text>();
					var text = child.GetComponent<Text>();
					if (text)
					{
						text.StyleTextKeepSize();
						TweenColor(text);
					}
					if (tmpText)
					{
						tmpText.StyleText();
						TweenColor(tmpText);
					}
				}
			}
		}

		public static void TweenTogglePop(this RectTransform rectTr, bool isOn)
		{
			// The scale is reset first and again when the tween completes, so it always ends at 1.
			void ResetScale() => rectTr.localScale = Vector3.one;

			ResetScale();
			if (isOn)
			{
				rectTr.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).OnComplete(ResetScale);
			}
			else
			{
				ResetScale();
				// Off: a punch of 0.15 on each axis over 0.15 seconds with vibrato 8, then the
				// scale resets to 1.
				rectTr.DOPunchScale(Vector3.one * 0.15f, 0.15f, 8).OnComplete(ResetScale);
			}
		}

		/// <summary>
		/// Submenu-header type icon; rotate/tween between closed and open rotations. Rotation is Counter-clockwise.
		/// </summary>
		public static void TweenRotateArrowIcon(this RectTransform icon, bool open, bool tween = true)
		{
			// Rotates between 0 degrees closed and 180 degrees open.
			RotateArrowIcon(icon, open, 0, 180, tween);
		}

		/// <summary>
		/// Submenu-header type icon; rotate/tween between closed and open rotations. Rotation is Counter-clockwise.
		/// </summary>
		public static void RotateArrowIcon(this RectTransform icon, bool open, float closedAngle = 0, float openAngle = 180, bool tween = true)
		{
			// The angle is on the Z axis, so positive values turn counter-clockwise in the UI
			// plane. The tween takes 0.2 seconds; otherwise the angle is set at once.
			var rotation = open ? openAngle : closedAngle;
			if (tween)
			{
				icon.DOLocalRotate(Vector3.forward * rotation, 0.2f);
			}
			else
			{
				icon.localEulerAngles = Vector3.forward * rotation;
			}
		}

		/// <summary>
		/// Style dropdown; colors and sprites
		/// </summary>
		public static void StyleDropdown(this Dropdown dropdown, IUiStyle style, DropdownStyle type = DropdownStyle.Regular)
		{
			var bg = dropdown.GetComponent<Image>();
			// The dropdown needs at least two children, because the arrow is taken from child
			// index 1. The arrow gets the icon colour, no rotation and a 15 by 15 size.
			var arrowIcon = dropdown.transform.GetChild(1).GetComponent<Image>();
			
			// The styler goes on the background Image's object, so EnsureComponent reuses it on
			// later calls.
			var dropdownColors = bg.EnsureComponent<BorderFillSelectableStyler>();
			dropdownColors.Style(dropdown, bg, style, type, arrowIcon);
			if (arrowIcon)
			{
				arrowIcon.color = style.IconColor;
				arrowIcon.rectTransform.eulerAngles = Vector3.zero;
				arrowIcon.rectTransform.sizeDelta = Vector2.one * 15;
			}

			foreach (Transform dropChild in dropdown.transform)
			{
				// Only a child named "Dropdown List", if present, gets the fill sprite and is
				// moved back to local zero.
				if (dropChild.name == "Dropdown List")
				{
					dropChild.GetComponent<Image>().sprite = style.UiElements.InputFieldFill;
					dropChild.RectTr().localPosition = Vector3.zero;
				}
			}
			
			var template = dropdown.template.GetComponent<ScrollRect>();
			// The template scroll rect gets themed scrollbars and a dark background, and its
			// vertical scrollbar hides itself and expands the viewport when not needed.
			template.StyleScrollRect(style, false);
			template.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;
			template.GetComponent<Image>().color = style.UiDark;

			// The first child of the template's content is the item template. Its child 0 loses
			// its sprite and child 1 is its text. Every item is 24 units high, and the checkmark
			// graphic is cleared so the toggle shows no check.
			var itemTemplate = dropdown.template.GetComponent<ScrollRect>().content.GetChild(0).RectTr();
			itemTemplate.GetChild(0).GetComponent<Image>().sprite = null;
			itemTemplate.sizeDelta = new Vector2(itemTemplate.sizeDelta.x, 24);
			itemTemplate.GetComponent<Selectable>().SetSelectableColorsCustom(style.UiDark, style.UiLight, style.UiMedium, false);
			itemTemplate.GetComponent<Toggle>().graphic = null;
			itemTemplate.GetChild(1).GetComponent<Text>().StyleTextKeepSize();

			// GetComponentsInChildren without true only covers active objects, so inactive texts
			// are left for the lines above and below.
			foreach (var text in dropdown.GetComponentsInChildren<Text>())
			{
				text.StyleTextKeepSize();
			}
			
			dropdown.captionText.StyleTextKeepSize();
		}
		
		/// <summary>
		/// Style dropdown; colors and sprites
		/// </summary>
		public static void StyleDropdown(this TMP_Dropdown dropdown, IUiStyle style, DropdownStyle type = DropdownStyle.Regular)
		{
			var bg = dropdown.GetComponent<Image>();

			// The caption uses the input element text type.
			dropdown.captionText.StyleText(TextType.InputElement);
			
			var arrowIcon = dropdown.transform.GetChild(1).GetComponent<Image>();
			
			var dropdownColors = bg.EnsureComponent<BorderFillSelectableStyler>();
			dropdownColors.Style(dropdown, bg, style, type, arrowIcon);
			if (arrowIcon)
			{
				arrowIcon.color = style.IconColor;
				arrowIcon.rectTransform.eulerAngles = Vector3.zero;
				arrowIcon.rectTransform.sizeDelta = Vector2.one * 15;
			}

			var template = dropdown.template.GetComponent<ScrollRect>();
			template.StyleScrollRect(style, false);
			template.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;

			// The item template is found by a fixed path, child 1, then child 0, then child 0
			// under the template, so a template with a different layout breaks this line.
			var itemTemplate = dropdown.template.transform.GetChild(1).GetChild(0).GetChild(0).GetComponent<RectTransform>();
			itemTemplate.sizeDelta = new Vector2(itemTemplate.sizeDelta.x, 24);
			itemTemplate.GetComponent<Selectable>().SetSelectableColorsCustom(style.UiDark, style.UiLight, style.UiMedium, false);
			itemTemplate.GetComponent<Toggle>().graphic = null;
			var label = itemTemplate.GetChild(1).GetComponent<TMP_Text>();
			// The label is inset 4 units from the left and cut with an ellipsis when too long.
			label.rectTransform.SetOffsetMinX(4);
			label.StyleText(TextType.Regular);
			label.overflowMode = TextOverflowModes.Ellipsis;

			// The true argument includes inactive objects, so the template's texts are reached
			// too. Every TextMeshProUGUI found, the item label included if it is one, ends with
			// the InputElement type and no word wrapping.
			foreach (var text in dropdown.GetComponentsInChildren<TextMeshProUGUI>(true))
			{
				TMP_Text ttext = text;
				ttext.StyleText(TextType.InputElement);
				ttext.enableWordWrapping = false;
			}
		}

		/// <summary>
		/// Style slider handles-sprites etc.
		/// </summary>
		public static void StyleSlider(this Slider slider, IUiStyle style)
		{
			// Child 0 is the track and fillRect is the fill. Both use the scrollbar handle sprite,
			// with the icon colour at 0.25 and 0.5 alpha.
			var sliderBg = slider.transform.GetChild(0).GetComponent<Image>();
			sliderBg.sprite = style.UiElements.ScrollbarHandle;
			sliderBg.color = style.IconColor.Alpha(0.25f);
			var sliderFill = slider.fillRect.GetComponent<Image>();
			sliderFill.sprite = style.UiElements.ScrollbarHandle;
			sliderFill.color = style.IconColor.Alpha(0.5f);
			
			sliderFill.rectTransform.Stretch();
			
			var bgRectTr = sliderBg.rectTransform;
			var fillRectRectTr = slider.fillRect.parent.RectTr();
			var stretchedRects = new[] { bgRectTr, fillRectRectTr };
			// The track and the fill area parent are anchored across the full width, centred
			// vertically, with their height set to 5 by sizeDelta.
			foreach (var rect in stretchedRects)
			{
				rect.anchorMin = new Vector2(0, 0.5f);
				rect.anchorMax = new Vector2(1, 0.5f);
			}
			bgRectTr.offsetMin = Vector2.zero;
			bgRectTr.offsetMax = Vector2.zero;
			bgRectTr.sizeDelta = Vector2.up * 5;
			fillRectRectTr.offsetMin = Vector2.right * 5;
			fillRectRectTr.offsetMax = Vector2.left * 5;
			fillRectRectTr.sizeDelta = Vector2.up * 5;

			var slideHandle = slider.handleRect.GetComponent<Image>();
			// The handle is a circle in the main font colour.
			slideHandle.sprite = style.UiElements.CircleFill;
			slideHandle.color = style.UiMainFontColor;
		}
		
		public static void StyleRangeSlider(this RangeSlider rangeSlider, IUiStyle style)
		{
			// The track is the icon colour at 0.25 alpha and the fill at 0.5, as in StyleSlider.
			var bg = rangeSlider.SliderBackground.GetComponent<Image>();
			bg.color = style.IconColor.Alpha(0.25f);
			bg.sprite = style.UiElements.ScrollbarHandle;
			rangeSlider.SliderFill.color = style.IconColor.Alpha(0.5f);
			
			rangeSlider.MinHandle.GetComponent<Image>().sprite = style.UiElements.RangeSliderHandle;
			rangeSlider.MaxHandle.GetComponent<Image>().sprite = style.UiElements.RangeSliderHandle;

			// Each handle's child 0 must hold a TextMeshProUGUI, which is styled as Menu text.
			// Each handle gets the Standard selectable colours.
			foreach (var handle in new[] {rangeSlider.MinHandle, rangeSlider.MaxHandle})
			{
				handle.transform.GetChild(0).GetComponent<TextMeshProUGUI>().StyleText(TextType.Menu);
				handle.SetSelectableColors(SelectableStyle.Standard);
			}

			// Input fields are styled only when the range slider reports them in use.
			if (rangeSlider.InputFieldsInUse)
			{
				foreach (var inputField in new []{rangeSlider.MinValueInputField, rangeSlider.MaxValueInputField})
				{
					inputField.StyleInputField(style);
				}
			}
		}

		/// <summary>
		/// Style different progressbar types
		/// </summary>
		public static void StyleProgressBar(this ProgressBar progressBar, IUiStyle style)
		{
			// The ProgressBar object must also carry a UIManagerProgressBar, which supplies the
			// label, bar and background.
			var pModern = progressBar.GetComponent<UIManagerProgressBar>();
			pModern.label.StyleTextKeepSize();
			// The bar is the primary active colour at 0.5 alpha and the background at 0.2.
			pModern.bar.color = style.UiActivePrimary.Alpha(0.5f);
			pModern.background.color = style.UiActivePrimary.Alpha(0.2f);
		}
		public static void StyleProgressBarMainColor(this UIManagerProgressBarLoop progressBar, IUiStyle style)
		{
			progressBar.bar.color = style.UiActivePrimary.Alpha(0.5f);
			progressBar.background.color = style.UiActivePrimary.Alpha(0.2f);
		}
		public static void StyleProgressBarSubtile(this UIManagerProgressBarLoop progressBar, IUiStyle style)
		{
			// The subtle variant uses light and dark theme colours instead of the active colour.
			progressBar.bar.color = style.UiLight.Alpha(0.5f);
			progressBar.background.color = style.UiDark.Alpha(0.2f);
		}

		/// <summary>
		/// Scrollbar sizes in UI units: 6 thick and inset 2 from the edges.
		/// </summary>
		private static float ScrollbarThickness => 6;
		private static float ScrollbarPadding => 2;
		/// <summary>
		/// Style a scrollbar as a thin handle along the given edge, without a background
		/// </summary>
		public static void StyleScrollbar(this Scrollbar scrollbar, IUiStyle style, AlignmentAxis alignment)
		{
			var isVertical = alignment == AlignmentAxis.Vertical;
			var scrollbarBg = scrollbar.GetComponent<Image>();
			// Only the background Image is disabled; the scrollbar keeps working through its
			// handle.
			scrollbarBg.enabled = false; // Hide background
			var scrollbarRectTr = scrollbar.RectTr();
			var handleOffset = (isVertical ? Vector2.up : Vector2.right) * 2;
			scrollbar.handleRect.SetOffset(-handleOffset, handleOffset);
			var handle = scrollbar.handleRect.GetComponent<Image>();
			handle.sprite = style.UiElements.ScrollbarHandle;
			handle.color = style.UiMainFontColor.Alpha(0.5f);
			handle.type = Image.Type.Sliced;

			// Child 0 is the handle's sliding area. It is stretched over the scrollbar and pivoted
			// to the edge the scrollbar sits on.
			var handleSlideArea = scrollbar.transform.GetChild(0).RectTr();
			handleSlideArea.Stretch();
			handleSlideArea.pivot = isVertical ? new(1, 0.5f) : new(0.5f, 0);

			switch (alignment)
			{
				case AlignmentAxis.Horizontal:
					handleSlideArea.pivot = new(0.5f, 0);
					// Horizontal: pinned to the bottom, 2 units up, inset 2 on left and right, 6
					// high. The vertical case mirrors this on the right edge.
					scrollbarRectTr.SetAnchorAlignment(Alignment.Bottom, false, true);
					scrollbarRectTr.anchoredPosition = Vector2.up * ScrollbarPadding;
					scrollbarRectTr.SetOffsetMinX(ScrollbarPadding);
					scrollbarRectTr.SetOffsetMaxX(-ScrollbarPadding);
					scrollbarRectTr.SetDeltaHeight(ScrollbarThickness);
					break;
				case AlignmentAxis.Vertical:
					handleSlideArea.pivot = new(1, 0.5f);
					scrollbarRectTr.SetAnchorAlignment(Alignment.Right, false, true);
					scrollbarRectTr.anchoredPosition = Vector2.left * ScrollbarPadding;
					scrollbarRectTr.SetOffsetMinY(ScrollbarPadding);
					scrollbarRectTr.SetOffsetMaxY(-ScrollbarPadding);
					scrollbarRectTr.SetDeltaWidth(ScrollbarThickness);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null);
			}
		}

		/// <summary>
		/// Style scroll rect with usersettings-chosen colors and discrete scrollbars. With
		/// toggleScrollbars off the scrollbars' visibility is left as it is (no auto hide); with
		/// restartPosition on the content is scrolled back to its start (top left).
		/// </summary>
		/// <param name="hasStandardScrollbar">False leaves the scroll rect's own scrollbars unstyled.</param>
		public static void StyleScrollRect(this ScrollRect scrollRect, IUiStyle style, bool autoHideAndExpandLayout = false,
			bool toggleScrollbars = true, bool restartPosition = false, bool hasStandardScrollbar = true)
		{
			var svRectTr = scrollRect.RectTr();
			// A transparent Image that takes raycasts is kept on the scroll rect, so drags and
			// wheel input over empty space still reach it.
			var mask = scrollRect.EnsureComponent<Image>();
			mask.enabled = true;
			mask.color = Color.clear;
			mask.raycastTarget = true;
			// A separate viewport's Mask and Image are replaced by RectMask2D, which clips without
			// a stencil graphic. RectMask2D is added only if a Mask was really removed.
			if (scrollRect.viewport && scrollRect.viewport != svRectTr)
			{
				var removedUnityMask = scrollRect.viewport.TryRemoveComponent<Mask>();
				scrollRect.viewport.TryRemoveComponent<Image>();
				if (removedUnityMask)
				{
					scrollRect.viewport.EnsureComponent<RectMask2D>();
				}
				scrollRect.viewport?.Stretch();
			}

			// A sensitivity of 15 sets the wheel step, and Clamped stops content at its edges
			// without elastic overshoot.
			scrollRect.scrollSensitivity = 15;
			scrollRect.movementType = ScrollRect.MovementType.Clamped;

			if (toggleScrollbars)
			{
				scrollRect.horizontalScrollbarVisibility = autoHideAndExpandLayout ? ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport : ScrollRect.ScrollbarVisibility.AutoHide;
				scrollRect.verticalScrollbarVisibility = autoHideAndExpandLayout ? ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport : ScrollRect.ScrollbarVisibility.AutoHide;
			}
			if (restartPosition)
			{
				// Normalized (0, 1) is the left and top edge, since the vertical value 1 means the
				// top.
				scrollRect.normalizedPosition = new Vector2(0, 1);
			}
			if (autoHideAndExpandLayout)
			{
				// The spacing is 6 - 2 = 4, the gap left between the content and an expanded
				// scrollbar.
				var spacing = ScrollbarThickness - ScrollbarPadding;
				scrollRect.horizontalScrollbarSpacing = spacing;
				scrollRect.verticalScrollbarSpacing = spacing;
			}
			
			var scrollbars = new []{ scrollRect.horizontalScrollbar, scrollRect.verticalScrollbar };
			foreach (var scrollbar in scrollbars)
			{
				// Missing scrollbars are skipped. With hasStandardScrollbar false, both are left
				// as they are.
				if (!scrollbar || !hasStandardScrollbar) continue;
				var isVertical = scrollbar == scrollRect.verticalScrollbar;
				scrollbar.StyleScrollbar(style, isVertical ? AlignmentAxis.Vertical : AlignmentAxis.Horizontal);
			}
		}

		/// <summary>
		/// Style table
		/// </summary>
		public static void StyleTable(this Table table, IUiStyle style)
		{
			// Scroll bars
			table.scrollBarSize = 4;
			// The scrollbar track is invisible and the handle is the main font colour at half
			// alpha.
			table.scrollBarBackround = Color.clear;
			table.scrollBarForeground = style.UiMainFontColor.Alpha(0.5f);
			table.bodyBackgroundColor = style.UiDark;

			// Loading spinner
			table.spinnerSprite = style.UiIcons.Loading;

			// Font
			table.font = Style.TextStyling.Styles[TextType.Regular].FontFile;
			// The font comes from the global theme's Regular entry, not from the style argument,
			// and rows appear without animation.
			table.defaultFontSize = 11;
			table.rowAnimationDuration = 0;

			// Header
			table.headerIconWidth = 24;
			table.headerIconHeight = 24;
			table.leftMargin = 8;
			table.rightMargin = 8;
			table.minRowHeight = 28;
			table.minHeaderHeight = 20;
			table.headerTopMargin = 4;
			table.headerBottomMargin = 4;
			table.headerTextColor = style.UiBlue;
			table.headerNormalColor = style.UiDark;
			table.headerHoverColor = style.UiDark;
			table.headerDownColor = style.UiDark;
			table.headerBorderColor = style.UiDark;

			// Rows
			var rowHoverColor = style.UiMedium.Alpha(0.4f);
			// Rows alternate between dark and medium. The hover, select and down colour is medium
			// at 0.4 alpha until the last two lines.
			table.rowAltColor = style.UiDark;
			table.rowNormalColor = style.UiMedium;
			table.rowSelectColor = rowHoverColor;
			table.rowHoverColor = rowHoverColor;
			table.rowDownColor = rowHoverColor;
			// Row and column lines are clear, and cell highlights are clear, so only rows show
			// state colours.
			table.rowLineColor = Color.clear;
			table.rowVerticalSpacing = 5;

			// Columns
			table.columnLineColor = Color.clear;
			table.columnLineWidth = 0;

			// Cells
			table.cellSelectColor = Color.clear;
			table.cellHoverColor = Color.clear;
			table.cellDownColor = Color.clear;
			
			// By user ui style
			table.rowHoverColor = style.UiActiveSecondary;
			// These assignments replace the hover and select colours set under Rows, so the final
			// colours come from the active theme colours.
			table.rowSelectColor = style.UiActivePrimary;
		}
		
		/// <summary>
		/// Style Table Scroll Rect handles (scroll bars) etc.
		/// </summary>
		public static void StyleTableScrollRectHandles(this Table table, IUiStyle style)
		{
			var scrollRect = table.bodyScroller;
			// A table without a body scroller is left unchanged.
			if (scrollRect == null) return;
		
			var scrollbars = new[] { scrollRect.horizontalScrollbar, scrollRect.verticalScrollbar };
			foreach (var scrollbar in scrollbars)
			{
				if (scrollbar)
				{
					// Only the handle sprite and slicing change; the colours come from StyleTable.
					scrollbar.handleRect.GetComponent<Image>().sprite = style.UiElements.ScrollbarHandle;
					scrollbar.handleRect.GetComponent<Image>().type = Image.Type.Sliced;
				}
			}
		}

		/// <summary>
		/// Style standalone ColorPicker object
		/// </summary>
		public static void StyleColorPicker(this ColorPicker colorPicker, IUiStyle style)
		{
			// Each search includes inactive children, so hidden parts of the picker are styled
			// too.
			foreach (var text in colorPicker.GetComponentsInChildren<Text>(true))
			{
				text.StyleLegacyText(TextType.Regular);
			}
			
			foreach (var inputField in colorPicker.GetComponentsInChildren<InputField>(true))
			{
				inputField.StyleInputField(style);
			}
			
			foreach (var button in colorPicker.GetComponentsInChildren<Button>(true))
			{
				button.StyleSelectable(style);
			}
			
			foreach (var slider in colorPicker.GetComponentsInChildren<Slider>(true))
			{
				var handle = slider.handleRect.GetComponent<Image>();
				// Slider handles get the 6-pixel radius fill sprite in the icon colour.
				handle.sprite = style.UiElements.RadiusFill6Px;
				handle.color = style.IconColor;
			}

			foreach (RectTransform child in colorPicker.transform)
			{
				if (child.name == "HSVField")
				{
					// For a direct child named "HSVField", the Image five levels down along child
					// 0 gets the circle sprite. A different hierarchy breaks this line.
					child.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = style.UiElements.CircleFill;
				}
			}
		}

		/// <summary>
		/// Set selective font for text components at can find under a selectable, including its children
		/// </summary>
		public static void SetSelectableFont(this Selectable selectable, Font fontToUse)
		{
			// Only legacy Text components are changed; TextMeshPro texts are left as they are.
			foreach (var text in selectable.transform.GetAllTextComponents())
			{
				text.font = fontToUse;
			}
		}
		
		/// <summary>
		/// Set themed regular font for text components at can find under a selectable, including its children
		/// </summary>
		public static void SetSelectableFontFromTheme(this Selectable selectable, IUiStyle style)
		{
			// Uses the style argument's regular legacy font.
			selectable.SetSelectableFont(style.RegularUiFont);
		}

		/// <summary>
		/// Set font color for text components at can find under a selectable, including its children
		/// </summary>
		public static void SetSelectableFontColor(this Selectable selectable, Color fontColor)
		{
			foreach (var text in selectable.transform.GetAllTextComponents())
			{
				text.color = fontColor;
			}
		}

		/// <summary>
		/// Get all text components inside transform
		/// </summary>
		private static List<Text> GetAllTextComponents(this Transform transform)
		{
			// Without the true argument, inactive children are not returned. The object's own Text
			// is then added to the list.
			var texts = transform.GetComponentsInChildren<Text>().ToList();
			
			var thisText = transform.GetComponent<Text>();
			if (thisText)
			{
				texts.Add(thisText);
			}

			return texts;
		}
		
		/// <summary>
		/// Set colors of dropdown panel and scroll bar
		/// </summary>
		public static void SetDropdownColors(this Dropdown dropdown, Color templateBgColor, Color scrollbarColor)
		{
			// Both lookups read the template's own Image, and the vertical scrollbar's target
			// graphic takes the scrollbar colour.
			dropdown.template.GetComponent<Image>().color = templateBgColor;
			dropdown.template.GetComponent<ScrollRect>().GetComponent<Image>().color = templateBgColor;
			dropdown.template.GetComponent<ScrollRect>().verticalScrollbar.targetGraphic.color = scrollbarColor;
		}

		#endregion // Styling

		#region Misc extension
		
		/// <summary>
		/// Check if any component of given type (type) is attached to given Game Object
		/// https://stackoverflow.com/questions/33556917/unity-how-can-i-determine-if-a-gameobject-has-a-particular-component
		/// </summary>
		public static bool HasComponent<T>(this GameObject go) => go.GetComponent<T>() != null;
		/// <summary>
		/// Check if any component of given type (type) is attached to given Game Object
		/// https://stackoverflow.com/questions/33556917/unity-how-can-i-determine-if-a-gameobject-has-a-particular-component
		/// </summary>
		public static bool HasComponent<T>(this MonoBehaviour behaviour) => behaviour.GetComponent<T>() != null;

		/// <summary>
		/// Get instance of object of given type (T) that is used in the scene. Throws if not found.
		/// </summary>
		public static T GetObjectOfType<T>(this Object obj) where T : Object
        {
            // The search is scene-wide and not limited to obj, which only names the caller in the
            // exception message.
            var objInst = Object.FindObjectOfType<T>();
            if (objInst == null)
            {
                throw new Exception($"A Unity object of type \"{typeof(T)}\" was not found while trying to access it from an object named \"{obj.name}\" (of type \"{obj.GetType()}\")");
            }

            return objInst;
        }

        public static void SetOptions(this Dropdown dropDown, IEnumerable<string> options)
        {
	        // The old options are cleared, then the new strings are added in order. The sequence
	        // is enumerated once.
	        dropDown.ClearOptions();
	        dropDown.AddOptions(options.ToList());
        }
        public static void SetOptions(this TMP_Dropdown dropDown, IEnumerable<string> options)
        {
	        dropDown.ClearOptions();
	        dropDown.AddOptions(options.ToList());
        }


		
		#endregion // Misc extension

        #region For Internal use only

		/// <summary>
		/// Background styles that change colour on hover get Hover contrast, styles coloured while
		/// idle get Idle, and icon and link styles get None. A value not listed throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static GraphicsContrast GetContrastType(this SelectableStyle selectableStyle)
		{
			switch (selectableStyle)
			{
				case SelectableStyle.Standard:
				case SelectableStyle.Dark:
				case SelectableStyle.Medium:
				case SelectableStyle.ListItem:
				case SelectableStyle.InvisibleIdle:
					return GraphicsContrast.Hover;
				case SelectableStyle.Active:
				case SelectableStyle.DarkSubtle:
				case SelectableStyle.MediumSubtle:
					return GraphicsContrast.Idle;
				case SelectableStyle.Icon:
				case SelectableStyle.Link:
				case SelectableStyle.InvalidLink:
					return GraphicsContrast.None;
				default:
					throw new ArgumentOutOfRangeException(nameof(selectableStyle), selectableStyle, null);
			}
		}

		public static bool HasContrastType(this SelectableStyle selectableStyle)
		{
			// False for Icon, Link and InvalidLink, which is what decides whether
			// SetSelectableColors gathers child graphics.
			return selectableStyle.GetContrastType() != GraphicsContrast.None;
		}


		#endregion
    }
}
