/*
 * Builds Unity UI objects in code and arranges existing ones. Most builders start from
 * NewRectTransformObject, which makes a GameObject with a RectTransform on the UI layer;
 * CreateUiElement then adds one component to it. The other builders either use that path or clone
 * prefabs held by AppManagers.UiManager.Instance.UiContainer, so the UiManager instance must exist
 * before they are called. Styling comes from ApplicationSettings.Theme.UiStyle. The layout helpers
 * at the end add no components and only set anchors, pivots and offsets on RectTransforms the
 * caller already has.
 */
using System.Collections.Generic;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using PrimitiveUI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    /// <summary>
    /// Every member is static, so callers use it only through the type name.
    /// </summary>
    public class UiSetupProvider
    {
        #region Layout methods
        
        /// <summary>
        /// Creates a horizontal layout group with several <see cref="Text"/> components
        /// </summary>
        public static RectTransform NewHorizontalTextLayout(string name, RectTransform parent, List<string> textElements, LayoutSettings layoutSettings = null)
        {
            // NewTextLayoutBase returns a fresh object with no layout group, so the check below
            // finds none and AddComponent adds the horizontal group.
            var layoutGo = NewTextLayoutBase(textElements);
            var layoutGr = layoutGo.GetComponent<HorizontalLayoutGroup>() ? layoutGo.GetComponent<HorizontalLayoutGroup>() : layoutGo.AddComponent<HorizontalLayoutGroup>();

            // With null settings the group keeps Unity's defaults. Padding and ChildAlignment are
            // written whenever settings are given, while each nullable field overrides the default
            // only when it holds a value.
            if (layoutSettings != null)
            {
                layoutGr.padding = layoutSettings.Padding;
                
                // Nullable fields let a caller change, for example, only the spacing and leave the
                // other group flags as they are.
                if (layoutSettings.Spacing != null)
                    layoutGr.spacing = layoutSettings.Spacing.Value;
                
                if (layoutSettings.ChildControlsWidth != null)
                    layoutGr.childControlWidth = layoutSettings.ChildControlsWidth.Value;
                
                if (layoutSettings.ChildControlsHeight != null)
                    layoutGr.childControlHeight = layoutSettings.ChildControlsHeight.Value;
                
                if (layoutSettings.ChildForceWidth != null)
                    layoutGr.childForceExpandWidth = layoutSettings.ChildForceWidth.Value;
                
                if (layoutSettings.ChildForceHeight != null)
                    layoutGr.childForceExpandHeight = layoutSettings.ChildForceHeight.Value;

                layoutGr.childAlignment = layoutSettings.ChildAlignment;
            }
            
            // The name is set here because NewTextLayoutBase names every object "Vertical Layout",
            // including horizontal ones.
            layoutGo.name = name;
            
            var layoutRt = layoutGo.RectTr();
            // SetParent keeps the world position by default, so the scale is reset afterwards to
            // undo any scale the parent's canvas would add. A null parent leaves the object at the
            // scene root.
            layoutRt.SetParent(parent);
            layoutRt.localScale = Vector3.one;
            
            return layoutRt;
        }

        /// <summary>
        /// Creates a vertical layout group with several <see cref="Text"/> components
        /// </summary>
        public static RectTransform NewVerticalTextLayout(string name, RectTransform parent, List<string> textElements, LayoutSettings layoutSettings = null)
        {
            // Same build as the horizontal version, but with a VerticalLayoutGroup added to the
            // shared text base.
            var layoutGo = NewTextLayoutBase(textElements);
            var layoutGr = layoutGo.GetComponent<VerticalLayoutGroup>() ? layoutGo.GetComponent<VerticalLayoutGroup>() : layoutGo.AddComponent<VerticalLayoutGroup>();

            if (layoutSettings != null)
            {
                layoutGr.padding = layoutSettings.Padding;
                
                if (layoutSettings.Spacing != null)
                    layoutGr.spacing = layoutSettings.Spacing.Value;
                
                if (layoutSettings.ChildControlsWidth != null)
                    layoutGr.childControlWidth = layoutSettings.ChildControlsWidth.Value;
                
                if (layoutSettings.ChildControlsHeight != null)
                    layoutGr.childControlHeight = layoutSettings.ChildControlsHeight.Value;
                
                if (layoutSettings.ChildForceWidth != null)
                    layoutGr.childForceExpandWidth = layoutSettings.ChildForceWidth.Value;
                
                if (layoutSettings.ChildForceHeight != null)
                    layoutGr.childForceExpandHeight = layoutSettings.ChildForceHeight.Value;

                layoutGr.childAlignment = layoutSettings.ChildAlignment;
            }
            
            layoutGo.name = name;
            
            var layoutRt = layoutGo.RectTr();
            layoutRt.SetParent(parent);
            layoutRt.localScale = Vector3.one;
            
            return layoutRt;
        }
        
        /// <summary>
        /// Unlike the text layouts, this builds an empty group through CreateUiElement and then
        /// moves the caller's RectTransforms into it. Parent, elements and settings may all be
        /// null.
        /// </summary>
        public static RectTransform NewVerticalLayout(string name, RectTransform parent = null, List<RectTransform> elements = null, LayoutSettings layoutSettings = null)
        {
            var layoutGr = CreateUiElement<VerticalLayoutGroup>(name, parent);

            if (layoutSettings != null)
            {
                layoutGr.padding = layoutSettings.Padding;
                
                if (layoutSettings.Spacing != null)
                    layoutGr.spacing = layoutSettings.Spacing.Value;

                if (layoutSettings.ChildControlsWidth != null)
                    layoutGr.childControlWidth = layoutSettings.ChildControlsWidth.Value;
                
                if (layoutSettings.ChildControlsHeight != null)
                    layoutGr.childControlHeight = layoutSettings.ChildControlsHeight.Value;
                
                if (layoutSettings.ChildForceWidth != null)
                    layoutGr.childForceExpandWidth = layoutSettings.ChildForceWidth.Value;
                
                if (layoutSettings.ChildForceHeight != null)
                    layoutGr.childForceExpandHeight = layoutSettings.ChildForceHeight.Value;

                layoutGr.childAlignment = layoutSettings.ChildAlignment;
            }

            if (elements != null)
            {
                foreach (var rt in elements)
                {
                    // Each element gets its layout element settings before it is reparented, then
                    // its scale is reset to one so it sizes correctly inside the group.
                    rt.SetLayoutElement();
                    rt.SetParent(layoutGr.transform);
                    rt.localScale = Vector3.one;
                }
            }

            // Returns the RectTransform of the group object itself, not one of its children.
            return layoutGr.GetComponent<RectTransform>();
        }
        
        /// <summary>
        /// Horizontal counterpart of NewVerticalLayout. Here elements are not given
        /// SetLayoutElement. They get a bare LayoutElement only when they have none.
        /// </summary>
        public static RectTransform NewHorizontalLayout(string name, RectTransform parent, List<RectTransform> elements, LayoutSettings layoutSettings = null)
        {
            var layoutGr = CreateUiElement<HorizontalLayoutGroup>(name, parent);

            if (layoutSettings != null)
            {
                layoutGr.padding = layoutSettings.Padding;
                
                if (layoutSettings.Spacing != null)
                    layoutGr.spacing = layoutSettings.Spacing.Value;

                if (layoutSettings.ChildControlsWidth != null)
                    layoutGr.childControlWidth = layoutSettings.ChildControlsWidth.Value;
                
                if (layoutSettings.ChildControlsHeight != null)
                    layoutGr.childControlHeight = layoutSettings.ChildControlsHeight.Value;
                
                if (layoutSettings.ChildForceWidth != null)
                    layoutGr.childForceExpandWidth = layoutSettings.ChildForceWidth.Value;
                
                if (layoutSettings.ChildForceHeight != null)
                    layoutGr.childForceExpandHeight = layoutSettings.ChildForceHeight.Value;

                layoutGr.childAlignment = layoutSettings.ChildAlignment;
            }
            
            if (elements != null)
            {
                foreach (var rt in elements)
                {
                    // An element that already has a LayoutElement keeps its own settings.
                    if (!rt.GetComponent<LayoutElement>())
                        rt.gameObject.AddComponent<LayoutElement>();
                    
                    rt.SetParent(layoutGr.transform);
                    rt.localScale = Vector3.one;
                }
            }
            
            return layoutGr.GetComponent<RectTransform>();
        }

        public static ScrollRect NewScrollViewObject(string name, RectTransform parent = null)
        {
            // Clones the theme's scroll view prefab under the parent and then renames and restyles
            // it. A null parent places it at the root.
            var scrollRect = Object.Instantiate(AppManagers.UiManager.Instance.UiContainer.StandardScrollView, parent).GetComponent<ScrollRect>();

            scrollRect.gameObject.name = name;
            scrollRect.StyleScrollRect(ApplicationSettings.Theme.UiStyle);
            
            return scrollRect;
        }
        
        public static TMP_Dropdown NewTMPDropdownObject(string name, RectTransform parent, List<string> elements)
        {
            var dropdown = Object.Instantiate(AppManagers.UiManager.Instance.UiContainer.DropdownTmp, parent);
            
            dropdown.StyleDropdown(ApplicationSettings.Theme.UiStyle);
            
            // Clearing removes any options carried by the prefab, so the dropdown shows only the
            // given strings. In this variant styling runs before the options are set.
            dropdown.ClearOptions();
            dropdown.SetOptions(elements);

            return dropdown;
        }
        
        public static Dropdown NewDropdownObject(string name, RectTransform parent, List<string> elements = null)
        {
            var dropdown = Object.Instantiate(AppManagers.UiManager.Instance.UiContainer.Dropdown, parent);
            
            dropdown.ClearOptions();

            // Elements are optional here. With null the dropdown stays empty after ClearOptions,
            // and styling runs last.
            if (elements != null)
                dropdown.SetOptions(elements);
            
            dropdown.StyleDropdown(ApplicationSettings.Theme.UiStyle);
            
            return dropdown;
        }

        public static TMP_InputField NewInputFieldObject(string name, RectTransform parent, string text = "")
        {
            // The underlined input field prefab is cloned, and the TMP_InputField on its root is
            // returned.
            var go = Object.Instantiate(AppManagers.UiManager.Instance.UiContainer.UnderlinedInputFieldPrefab, parent).GetComponent<TMP_InputField>();
            go.gameObject.name = name;
            go.text = text;
            
            go.StyleInputField(ApplicationSettings.Theme.UiStyle);
            
            // Each TMP_Text child is inset 10 units from the left. Setting offsetMin also sets the
            // bottom inset to 0.
            foreach (var anchor in go.GetComponentsInChildren<TMP_Text>())
                anchor.RectTr().offsetMin = new Vector2(10f, 0f);

            return go;
        }

        /// <summary>
        /// Icon-and-label button. The icon and text sizes come from height, but the button's own
        /// RectTransform is not sized here.
        /// </summary>
        public static Button NewButtonObject(string name, RectTransform parent, Sprite sprite, string text, float height = 24f)
        {
            var go = Object.Instantiate(AppManagers.UiManager.Instance.UiContainer.StandardButton, parent).GetComponent<Button>();
            go.gameObject.name = name;

            // A horizontal group on the button root places the icon and label side by side, with 4
            // units of padding left and right, 2 top and bottom, and 4 between them.
            var horizontalGroup = go.gameObject.AddComponent<HorizontalLayoutGroup>();
            horizontalGroup.padding = new RectOffset(4, 4, 2, 2);
            horizontalGroup.spacing = 4f;
            
            var theme = ApplicationSettings.Theme.UiStyle;

            // Adds icon
            var image = NewImageObject("Icon", go.RectTr(), theme.UiMainFontColor, null, false, AspectRatioFitter.AspectMode.None, 1f);
            image.sprite = sprite;
            // Moving the icon to index 0 places it leftmost in the group. It also shifts the
            // prefab's text child to index 1, which is why the label is found with GetChild(1)
            // below.
            image.transform.SetAsFirstSibling();
            image.type = Image.Type.Simple;
            image.preserveAspect = true;
            
            var iconElement = image.gameObject.AddComponent<LayoutElement>();
            // The icon is a square 4 units shorter than height, matching the 2-unit top and bottom
            // padding. For the default 24 this gives 20 × 20.
            var iconResScale = height - 4f;
            iconElement.preferredHeight = iconResScale;
            iconElement.minHeight = iconResScale;
            iconElement.preferredWidth = iconResScale;

            // This relies on the prefab having its label as its first child before the icon was
            // inserted.
            var textTmp = go.transform.GetChild(1).GetComponent<TMP_Text>();
            textTmp.rectTransform.Stretch();
            
            // StyleText(TextType.Regular) runs further down, so any property both calls set ends
            // with the regular style's value.
            textTmp.StyleTextKeepSize();
            textTmp.text = text;
            textTmp.alignment = TextAlignmentOptions.MidlineLeft;
            
            var textElement = textTmp.gameObject.AddComponent<LayoutElement>();
            // The very large flexible width makes the label take almost all spare width in the
            // group, so the icon stays at its preferred size.
            textElement.flexibleWidth = 99999f;
            textElement.preferredHeight = iconResScale;
            textElement.minHeight = iconResScale;
            
            textTmp.StyleText(TextType.Regular);
            
            var buttonImage = go.GetComponent<Image>();
            // This overload uses the input-element fill sprite. The text-only overload uses
            // ButtonFill.
            buttonImage.sprite = theme.UiElements.InputElementFill;

            go.SetSelectableColors(SelectableStyle.Standard);

            return go;
        }

        /// <summary>
        /// Text-only button from the same prefab. Here the label is the prefab's first child,
        /// because no icon is inserted.
        /// </summary>
        public static Button NewButtonObject(string name, RectTransform parent = null, string text = "", float height = 24f)
        {
            var go = Object.Instantiate(AppManagers.UiManager.Instance.UiContainer.StandardButton, parent).GetComponent<Button>();
            go.gameObject.name = name;
            
            var textTmp = go.transform.GetChild(0).GetComponent<TMP_Text>();
            
            textTmp.text = text;
            textTmp.font = ApplicationSettings.Theme.UiStyle.RegularUiFontTmp;
            textTmp.fontSize = 10f;
            // A height of zero or less adds no layout sizing, so the size comes from the prefab or
            // the parent layout.
            if(height > 0f)
            {
                go.RectTr().SetLayoutElement(preferredHeight: height, minHeight: height);
            }
            
            var buttonImage = go.GetComponent<Image>();
            buttonImage.sprite = ApplicationSettings.Theme.UiStyle.UiElements.ButtonFill;

            go.SetSelectableColors(SelectableStyle.Standard);
            return go;
        }

        /// <summary>
        /// Link button built from scratch rather than from a prefab, with a stretched TMP label and
        /// link styling.
        /// </summary>
        public static Button NewLinkButton(string name, RectTransform parent = null, string text = "", UnityAction onClick = null)
        {
            var button = CreateUiElement<Button>(name, parent);

            var textRt = NewTextObjectTMP("Text", button.RectTr(), text);
            // Stretch makes the label fill the button, so the whole text area belongs to the
            // button's clickable rect.
            var textTmp = textRt.rectTransform.Stretch().GetComponent<TextMeshProUGUI>();
            textTmp.fontSize = 10f;
            textTmp.text = text;
            
            button.StyleLink(textTmp, ApplicationSettings.Theme.UiStyle);

            // With a null onClick no listener is added, and the caller can add one later through
            // button.onClick.
            if (onClick != null)
                button.onClick.AddListener(onClick);

            return button;
        }

        /// <summary>
        /// Image-only button. The sprite image child stretches to fill the button and becomes its
        /// target graphic.
        /// </summary>
        public static Button NewButtonObject(string name, RectTransform parent = null, Sprite sprite = null)
        {
            var button = CreateUiElement<Button>(name, parent);
        
            // Color.white is passed because NewImageObject swaps a default color for the theme's
            // IconColor, and the sprite should be drawn untinted.
            var image = ((Graphic)NewImageObject("Sprite", button.RectTr(), Color.white, sprite)).rectTransform;
            image.Stretch();
            
            var buttonImage = image.GetComponent<Image>();
            buttonImage.sprite = sprite;
            buttonImage.preserveAspect = true;
            // NewImageObject turns raycasting off. It is switched back on here so pointer events
            // on the image reach the button.
            buttonImage.raycastTarget = true;
            // Making this image the target graphic means the colors set by SetSelectableColors
            // tint it on hover and press.
            button.image = buttonImage;

            button.SetSelectableColors(SelectableStyle.Standard);
            return button;
        }

        /// <summary>
        /// Clones the labeled input prefab and applies the current theme. The label and field are
        /// wired inside LabeledElement.
        /// </summary>
        public static LabeledElement NewLabeledInputField(string name = "LabeledInput", RectTransform parent = null)
        {
            var labeled = Object.Instantiate(AppManagers.UiManager.Instance.UiContainer.LabeledInputField, parent);
            labeled.SetTheme(ApplicationSettings.Theme.UiStyle);
            return labeled;
        }
        
        #endregion
        
        #region Data UI methods
        
        /// <summary>
        /// Creates a stretched RectTransform holding several <see cref="Text"/> components
        /// </summary>
        private static GameObject NewTextLayoutBase(List<string> textElements)
        {
            // The object is named "Vertical Layout" whatever group the caller adds later, and the
            // public wrappers rename it. textElements must not be null, because the foreach below
            // would throw.
            var layoutRt = NewRectTransformObject($"Vertical Layout");

            foreach (var s in textElements)
            {
                // One child RectTransform holding a legacy Text is made for each string, in list
                // order. An empty list gives a container with no children.
                var layoutTextRt = NewRectTransformObject("Text");
                layoutTextRt.SetParent(layoutRt);
                layoutTextRt.localScale = Vector3.one;
                
                var layoutText = layoutTextRt.gameObject.AddComponent<Text>();
                layoutText.text = s;
                
                layoutText.StyleTextKeepSize();
            }
            
            // Stretching happens after the children are added and before the caller reparents the
            // object.
            layoutRt.Stretch();
            
            return layoutRt.gameObject;
        }
        
        /// <summary>
        /// Creates a <see cref="Text"/> component element on RectTransform level 
        /// </summary>
        public static RectTransform NewTextObject(string name, RectTransform parent, string text, TextSettings textSettings = null)
        {
            // Creates a legacy Text and styles it while keeping its size. The optional settings
            // are applied on top of that style.
            var textObject = CreateUiElement<Text>(name, parent);
            
            textObject.text = text;
            textObject.StyleTextKeepSize();

            if (textSettings != null)
            {
                // A null font keeps the styled font, while FontSize and TextAlignment are written
                // whenever settings are given.
                if (textSettings.Font != null)
                    textObject.font = textSettings.Font;
                textObject.fontSize = textSettings.FontSize;
                textObject.alignment = textSettings.TextAlignment;
            }
            
            return textObject.GetComponent<RectTransform>();
        }
        
        /// <summary>
        /// Returns the TMP component, not the RectTransform, so callers read rectTransform from it.
        /// </summary>
        public static TextMeshProUGUI NewTextObjectTMP(string name, RectTransform parent, string text = "", bool raycast = false)
        {
            var textObject = CreateUiElement<TextMeshProUGUI>(name, parent);
            
            textObject.text = text;

            textObject.StyleText(TextType.Regular);

            // Rich text is off, so tags in the given string are shown literally instead of being
            // parsed.
            textObject.richText = false;

            // Raycasting is off by default so labels do not block clicks meant for the elements
            // beneath them.
            textObject.raycastTarget = raycast;
            
            return textObject;
        }
        
        /// <summary>
        /// Creates a <see cref="Image"/> component element on RectTransform level. With sliced the
        /// sprite is drawn 9-sliced.
        /// </summary>
        public static Image NewImageObject(string name, RectTransform parent = null, Color imageColor = default, Sprite sprite = null, bool addAspectRatioFitter = false, AspectRatioFitter.AspectMode aspectMode = default, float aspectRatio = 1f, bool sliced = false)
        {
            // Raycasting is off, and NewButtonObject turns it back on when the image has to take
            // clicks.
            var imageObject = CreateUiElement<Image>(name, parent);

            imageObject.raycastTarget = false;
            
            if (sprite)
            {
                imageObject.sprite = sprite;
            }
                
            // default(Color) is (0,0,0,0). Any call that leaves imageColor out, or passes fully
            // transparent black, gets the theme's IconColor instead.
            imageObject.color = imageColor != default ? imageColor : ApplicationSettings.Theme.UiStyle.IconColor;

            if (sliced)
            {
                // Sliced drawing stretches only the sprite's center and keeps its borders, so it
                // is meant for sprites that have borders set.
                imageObject.type = Image.Type.Sliced;
            }

            if (addAspectRatioFitter)
            {
                // The fitter's mode and ratio are applied only when addAspectRatioFitter is true.
                // Otherwise aspectMode and aspectRatio are ignored.
                imageObject.gameObject.AddComponent<AspectRatioFitter>();
                imageObject.GetComponent<AspectRatioFitter>().aspectMode = aspectMode;
                imageObject.GetComponent<AspectRatioFitter>().aspectRatio = aspectRatio;
            }
            
            return imageObject;
        }
        
        /// <summary>
        /// World-space counterpart of NewImageObject. It creates a plain GameObject with a
        /// SpriteRenderer and no RectTransform, so it takes a Transform parent.
        /// </summary>
        public static SpriteRenderer NewSpriteRendererObject(string name, Transform parent = null, Color spriteColor = default, Sprite sprite = null, bool addAspectRatioFitter = false, AspectRatioFitter.AspectMode aspectMode = default, float aspectRatio = 1f)
        {
            var sourceRendererGo = new GameObject(name);

            if (parent != null)
                sourceRendererGo.transform.SetParent(parent);
            // The scale is reset whether or not a parent was given.
            sourceRendererGo.transform.localScale = Vector3.one;
                
            var sprite2D = sourceRendererGo.AddComponent<SpriteRenderer>();

            if (sprite != null)
                sprite2D.sprite = sprite;
                
            // Uses the same color rule as NewImageObject: a default color means the theme's
            // IconColor.
            sprite2D.color = spriteColor != default ? spriteColor : ApplicationSettings.Theme.UiStyle.IconColor;

            if (addAspectRatioFitter)
            {
                var fitter = sourceRendererGo.AddComponent<AspectRatioFitter>();
                fitter.aspectMode = aspectMode;
                fitter.aspectRatio = aspectRatio;
            }

            return sprite2D;
        }
        
        /// <summary>
        /// Creates a a new GameObject with RectTransform component
        /// </summary>
        public static RectTransform NewRectTransformObject(string name, RectTransform parent = null, List<RectTransform> addChildren = null)
        {
            // Every UI builder in this class passes through here, so each created object starts at
            // unit scale on the UI layer.
            var rectTransform = new GameObject(name).AddComponent<RectTransform>();
            rectTransform.SetParent(parent);
            rectTransform.localScale = Vector3.one;
            rectTransform.gameObject.layer = 5; // UIElement layer

            // Any extra children are moved under the new object and reset to unit scale, keeping
            // their own anchors.
            if (addChildren != null)
            {
                foreach (var rt in addChildren)
                {
                    rt.SetParent(rectTransform);
                    rt.localScale = Vector3.one;
                }
            }
            
            return rectTransform;
        }
        
        /// <summary>
        /// Generic base for single-component UI objects. It creates the RectTransform object, adds
        /// TUiComponent and returns that component.
        /// </summary>
        public static TUiComponent CreateUiElement<TUiComponent>(string name, RectTransform parent) where TUiComponent : Component
        {
            var go = NewRectTransformObject(name, parent).gameObject.AddComponent<TUiComponent>();
            go.transform.localScale = Vector3.one;

            return go;
        }
        
        #endregion
        
        #region Layout helpers

        /// <summary>
        /// Pins a header across the top of its parent and fills the rest with content. Both
        /// RectTransforms must share a parent for this to work.
        /// </summary>
        public static void SetHeaderAndContentLayout(float headerHeight, RectTransform header, RectTransform content)
        {
            // Header
            header.pivot = Vector2.up;
            // Anchors from (0,1) to (1,1), with a top-left pivot, span the parent's full width
            // along its top edge. sizeDelta then sets only the height.
            header.anchorMin = Vector2.up;
            header.anchorMax = Vector2.one;
            
            header.ResetOffset();
            header.sizeDelta = Vector2.up * headerHeight;
            
            // Content
            content.Stretch();
            // For example, with headerHeight 30 the header covers the top 30 units, and the
            // content's top edge is pulled down 30 so the two meet.
            content.offsetMax = Vector2.up * -headerHeight;
        }
        
        public static RectTransform SetLabelAndInputLayout(float labelWidth, RectTransform label, RectTransform input, bool addContainer = false)
        {
            // Without a container, label's existing parent is returned and must exist. A new
            // container is created at the root, and the caller must parent it.
            var container = addContainer ? NewRectTransformObject("Label-input Pair") : label.parent.RectTr();

            if (addContainer)
            {
                label.SetParent(container);
                input.SetParent(container);

                label.localScale = Vector3.one;
                input.localScale = Vector3.one;
            }
            
            label.pivot = Vector2.up;
            // Anchors from (0,0) to (0,1) give the label the parent's full height at its left
            // edge, and sizeDelta.x sets its width.
            label.anchorMin = Vector2.zero;
            label.anchorMax = Vector2.up;
            
            label.ResetOffset();
            label.sizeDelta = Vector2.right * labelWidth;
            
            input.Stretch();
            // The input fills the parent except for a left inset equal to labelWidth. With 80, the
            // label takes 0–80 and the input starts at 80.
            input.offsetMin = Vector2.right * labelWidth;

            return container;
        }
        
        /// <summary>
        /// Positions elements in a simple horizontal layout without spacing
        /// </summary>
        /// <param name="elements"></param>
        public static void SetSimpleHorizontalLayout(params RectTransform[] elements)
        {
            // Same as the spacing overload with zero spacing, so the elements touch.
            SetSimpleHorizontalLayout(0f, elements);
        }

        /// <summary>
        /// Creates a horizontal layout from elements with custom spacing
        /// </summary>
        /// <param name="spacing">
        ///     Space between elements
        ///     Sides of content remain empty 
        /// </param>
        /// <param name="elements"></param>
        public static void SetSimpleHorizontalLayout(float spacing, params RectTransform[] elements)
        {
            // Each element gets an equal horizontal share by anchors. An empty array gives an
            // infinite share, but the loop does not run, so nothing changes.
            var n = elements.Length;
            var dim = 1f / n;
            
            for (int i = 0; i < n; i++)
            {
                var rt = elements[i];

                rt.anchorMin = new Vector2(dim * i, 0f);
                rt.anchorMax = new Vector2(dim * (i + 1), 1f);
                
                rt.ResetOffset();

                // A single element fills the whole width. Otherwise each inner edge gives up half
                // the spacing. With 3 elements and spacing 10, the anchors split at 1/3 and 2/3,
                // each gap is 10, and the outer edges stay flush.
                if (n > 1)
                {
                    if (i < n - 1)
                        rt.offsetMax = Vector2.left * spacing / 2f;

                    if (i > 0)
                        rt.offsetMin = Vector2.right * spacing / 2f;
                }
            }
        }
        
        /// <summary>
        /// Positions elements in a simple vertical layout
        /// </summary>
        public static void SetSimpleVerticalLayout(List<RectTransform> elements, float spacing = 0f)
        {
            // Elements are stacked from the bottom up in reverse list order, so elements[0] ends
            // at the top and the last element at the bottom. An empty list leaves the loop unrun.
            var dim = 1f / elements.Count;
            var count = elements.Count - 1;
            var n = 0;
            
            for (int i = count; i >= 0; i--)
            {
                // Despite its name, bottom marks elements[0], which is placed highest, so its top
                // edge gets no inset. top marks the last element, which is placed lowest, so its
                // bottom edge gets no inset.
                var bottom = i == 0;
                var top = i == count;
                
                var rt = elements[i];

                // For example, with 2 elements and spacing 8, elements[1] takes anchors 0–0.5 with
                // its top pulled down 4, and elements[0] takes 0.5–1 with its bottom raised 4,
                // leaving a gap of 8.
                rt.anchorMin = new Vector2(0f, dim * n);
                rt.anchorMax = new Vector2(1f, dim * (n + 1));
                
                rt.ResetOffset();
                
                rt.offsetMin = Vector2.up * (top ? 0f : spacing / 2f); // add spacing for everything but last row;
                rt.offsetMax = Vector2.down * (bottom ? 0f : spacing / 2f); // subtract spacing for everything but bottom row;
                
                n++;
            }
        }
                
        #endregion

        #region Vertexing
          
        /// <summary>
        /// Creates a PrimitiveCanvas through CreateUiElement and gives it a CanvasRenderer.
        /// Raycasting is off, so drawn primitives do not catch pointer events.
        /// </summary>
        public static PrimitiveCanvas CreatePrimitiveCanvas(string gameObjectName, RectTransform parent)
        {
            var gameObject = CreateUiElement<PrimitiveCanvas>(gameObjectName, parent);
            gameObject.gameObject.AddComponent<CanvasRenderer>();
            gameObject.raycastTarget = false;

            return gameObject;
        }
            
        #endregion
    }
}
