/*
 * Holds references to the news panel's widgets and applies theme colours to them. SetTheme styles
 * the four source toggle labels, picks the header colour by theme index and sets the tab border.
 * It then passes each toggle to SetToggleColors. SetToggleColors paints the toggle for its current
 * state and hooks state changes and pointer enter and exit, so the toggle shows on, off or hover
 * colours. SetTheme can run on every theme change, so the hover hooks are rebuilt rather than
 * added to.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using System;
using Tacticsoft;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.Theme;
using Dorvorio.Startup;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.NewsFeedPanel
{
    public class NewsFeedPanelContent : MonoBehaviour
    {
        public RectTransform ContentContainer;
        public ScrollRect ScrollRect;
        public GameObject NewsItemPrefab;
        public TableView TableView;
        public Toggle OilAndGasJournalToggle;
        public Toggle NorwegianOffshoreToggle;
        public Toggle GeoExproToggle;
        public Toggle FinansavisenToggle;
        public FlexVerticalLayout FlexVerticalLayout;
        public RectTransform NewsTableRectTransform;
        public RectTransform HeaderRectTransform;
        public Image TabBorder;

        private UnityAction<bool> toggleListener;

        public void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleText(OilAndGasJournalToggle.GetComponentInChildren<TMP_Text>(), TextType.Menu);
            ComponentStyling.StyleText(NorwegianOffshoreToggle.GetComponentInChildren<TMP_Text>(), TextType.Menu);
            ComponentStyling.StyleText(GeoExproToggle.GetComponentInChildren<TMP_Text>(), TextType.Menu);
            ComponentStyling.StyleText(FinansavisenToggle.GetComponentInChildren<TMP_Text>(), TextType.Menu);

            // Theme index 1 gives the header the Button colour, every other index UiDark;
            // NewsItemPrefab applies the same rule to its header.
            if (ApplicationSettings.Theme.Index == 1)
            {
                HeaderRectTransform.gameObject.GetComponent<Image>().color = style.Button;
            }
            else
            {
                HeaderRectTransform.gameObject.GetComponent<Image>().color = style.UiDark;
            } 
            
            TabBorder.color = style.UiActivePrimary;

            // One palette for all four toggles: active colour when on, button colour when off,
            // secondary active colour on hover.
            Color onColor = style.UiActivePrimary;
            Color offColor = style.Button;
            Color hoverColor = style.UiActiveSecondary;
            Color onTextColor = style.UiMainFontColor;
            Color offTextColor = style.IconColor;
            Color hoverTextColor = style.UiMainFontColor;

            SetToggleColors(OilAndGasJournalToggle, onColor, offColor, hoverColor, onTextColor, offTextColor, hoverTextColor);
            SetToggleColors(NorwegianOffshoreToggle, onColor, offColor, hoverColor, onTextColor, offTextColor, hoverTextColor);
            SetToggleColors(GeoExproToggle, onColor, offColor, hoverColor, onTextColor, offTextColor, hoverTextColor);
            SetToggleColors(FinansavisenToggle, onColor, offColor, hoverColor, onTextColor, offTextColor, hoverTextColor);
        }

        private void SetToggleColors(Toggle toggle, Color onColor, Color offColor, Color hoverColor, Color onTextColor, Color offTextColor, Color hoverTextColor)
        {
            TextMeshProUGUI text = toggle.GetComponentInChildren<TextMeshProUGUI>();
            // The colours are captured from this call, so a later SetTheme must rebuild the
            // listener to apply new ones.
            toggleListener = isOn =>
            {
                toggle.image.color = isOn ? onColor : offColor;
                text.color = isOn ? onTextColor : offTextColor;
            };

            toggle.onValueChanged.RemoveListener(toggleListener);
            toggle.onValueChanged.AddListener(toggleListener);

            // Reuses an existing EventTrigger or adds one the first time.
            EventTrigger trigger = toggle.gameObject.GetComponent<EventTrigger>();
            if (trigger == null)
            {
                trigger = toggle.gameObject.AddComponent<EventTrigger>();
            }

            // Cleared so repeated theme changes replace the hover entries instead of piling up
            // handlers.
            trigger.triggers.Clear();

            EventTrigger.Entry pointerEnter = new EventTrigger.Entry();
            pointerEnter.eventID = EventTriggerType.PointerEnter;
            pointerEnter.callback.AddListener((eventData) =>
            {
                // Hover overrides the on/off colours until the pointer leaves.
                toggle.image.color = hoverColor;
                text.color = hoverTextColor;
            });
            trigger.triggers.Add(pointerEnter);

            EventTrigger.Entry pointerExit = new EventTrigger.Entry();
            pointerExit.eventID = EventTriggerType.PointerExit;
            pointerExit.callback.AddListener((eventData) =>
            {
                // Reads isOn at exit time, so a click made while hovering shows its new state once
                // the pointer leaves.
                toggle.image.color = toggle.isOn ? onColor : offColor;
                text.color = toggle.isOn ? onTextColor : offTextColor;
            });
            trigger.triggers.Add(pointerExit);

            // Set the initial color based on the toggle state
            toggle.image.color = toggle.isOn ? onColor : offColor;
            text.color = toggle.isOn ? onTextColor : offTextColor;
        }
    }
}
