/*
 * Holds the editor-assigned references for the tags settings panel, applies a UI style to all of
 * them, and shows or hides the edit side panel. SetTheme recolors the serialized arrays, the hover
 * backgrounds, the drawers, the edit controls and the new-tag form grouped in NewTag.
 * SetEditPanelVisible drives the side panel's fader together with a horizontal scale tween on its
 * scroll rect.
 */
using System;
using DG.Tweening;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Layouts;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.TagsPanel;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.SettingsPanels
{
    /// <summary>
    /// Puts setup, themes and adds the tags panel components.
    /// <para></para>
    /// Is added to a prefab in the Unity editor.
    /// </summary>
    public class TagsPanelContent : MonoBehaviour
    {
        /// <summary>
        /// Main list scroll rect; SetTheme styles it alongside EditScrollRect.
        /// </summary>
        public ScrollRect ScrollRect;
        
        [Header("Visibility control")]
        public DrawerRect VisibilityControlDrawerRect;
        [Space(4)]
        public RadioButtonGroup VisibilityRadioButtons;
        public RectTransform VisibilityControlAllTagsContainer;
        public Image AllHoverBackground;
        
        [Space(4)]
        public FadeableElement VisibleFadeables;
        public RectTransform VisibilityControlVisibleContainer;
        public Image VisibleHoverBackground;
        
        [Space(4)]
        public FadeableElement HiddenFadeables;
        public RectTransform VisibilityControlHiddenContainer;
        public Image HiddenHoverBackground;
        
        [Header("Collections preview")]
        public TMPro.TMP_Text TagCollectionsHeader;
        public RectTransform TagCollectionDrawersContainer;
        
        [Header("Edit and create")]
        public Button EditPanelButton;
        public Button ExitEditButton;
        public Image ExitEditDummyButton;
        public FadeableElement EditSidePanelOuter;
        public ScrollRect EditScrollRect;
        public Image EditPanelBackground;
        [Space(4)]
        public NewTag NewTagComponents;
        
        /// <summary>
        /// Parent for the tag list rows; SetTheme does not touch it.
        /// </summary>
        public RectTransform TagsListContainer;
        
        [Header("Styleables")] 
        [SerializeField] private Image[] _containerBorder;
        [SerializeField] private Image[] _icons;
        [SerializeField] private TMPro.TMP_Text[] _text;

        [Header("Prefabs")] 
        public EditableTagListItem EditableTagListItemPrefab;
        public TagVisibilityController VisibilityControllerPrefab;
        [Space]
        public FadeableElement DragTagDummy;

        public void SetTheme(IUiStyle style)
        {
            ScrollRect.StyleScrollRect(style);
            EditScrollRect.StyleScrollRect(style);
            
            EditPanelButton.SetSelectableColors(SelectableStyle.Dark);
            // The drag dummy must carry an Image on its own GameObject; it takes the button color
            // at half alpha, e.g. a button alpha of 1 becomes 0.5.
            DragTagDummy.GetComponent<Image>().color = style.Button.Alpha(0.5f);

            foreach (var text in _text)
                text.StyleTextKeepSize();

            foreach (var image in _containerBorder)
                image.color = style.IconColor.Alpha(0.2f);
            
            foreach (var icon in _icons)
                icon.color = style.IconColor;

            // Each hover background takes the active-primary color but keeps the alpha it has at
            // this moment, so an image at alpha 0.3 stays at 0.3 and only its hue changes.
            Image[] hoverImages = new[] { AllHoverBackground, VisibleHoverBackground, HiddenHoverBackground };
            foreach (var image in hoverImages)
                image.color = style.UiActivePrimary.Alpha(image.color.a);

            VisibilityControlDrawerRect.SetTheme(style);
            VisibilityRadioButtons.SetTheme(style);

            ExitEditDummyButton.color = style.IconColor;
            ExitEditButton.GetComponent<Image>().color = style.UiDark.Alpha(0.5f);
            
            EditPanelBackground.color = style.UiMedium;

            // NewTag is a struct, so this is a copy, but its fields are references and theming
            // through it still reaches the same components.
            var ntags = NewTagComponents;
            ntags.DrawerRect.SetTheme(style);
            DrawerRectHeader header = ntags.DrawerRect.Header;
            // The header is optional. The icon is inset by 10 units on each side, and offsetMin of
            // (30, 0) moves the label's left edge 30 units right so it clears the icon.
            if (header != null)
            {
                header.Icon.rectTransform.SetOffset(Vector2.one * 10);
                header.Label.rectTransform.offsetMin = Vector2.right * 30;
            }

            ntags.NameInput.SetTheme(style);
            ntags.DescriptionInput.SetTheme(style);

            // Every child of IconsContainer must have a Button and a first child with an Image, or
            // GetComponent returns null and the next call throws.
            foreach (Transform icon in ntags.IconsContainer)
            {
                icon.GetComponent<Button>().SetSelectableColors(SelectableStyle.Icon);
                icon.transform.GetChild(0).GetComponent<Image>().color = style.IconColor;
            }

            ntags.CancelEditTagButton.StyleButton(style, hover: true);
            ntags.SaveEditedTagButton.StyleButton(style, hover: true);
            ntags.CreateNewTagButton.StyleButton(style, hover: true);
        }
        
        /// <summary>
        /// Without tweening, the side panel is hidden at once and the X scale is set by a
        /// zero-length tween.
        /// </summary>
        public void SetEditPanelVisible(bool visible, bool tween = true)
        {
            if (tween) EditSidePanelOuter.SetVisible(visible);
            else EditSidePanelOuter.HideImmediate();
            
            // X scale 0 collapses the edit scroll rect horizontally and 1 restores it, over 0.2 s
            // when tweened.
            EditScrollRect.RectTr().DOScaleX(visible ? 1 : 0, tween ? 0.2f : 0f);
        }

        /// <summary>
        /// Serializable so the inspector can show the grouped fields under NewTagComponents and
        /// assign them in the editor.
        /// </summary>
        [Serializable]
        public struct NewTag
        {
            public DrawerRect DrawerRect;
            public LabeledElement NameInput;
            public LabeledElement DescriptionInput;
            
            public RectTransform IconsContainer;

            public Button ColorPickerButton;
            public Image ColorPickerIcon;
            public EventTrigger ColorPickerTrigger;

            public Button CreateNewTagButton;
            public Button SaveEditedTagButton;
            public Button CancelEditTagButton;
        }
    }
}
