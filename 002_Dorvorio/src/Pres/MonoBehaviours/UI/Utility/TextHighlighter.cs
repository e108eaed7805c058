/*
 * Switches the attached Text between the theme's active and main font colors, reading the current
 * theme on each call.
 */
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    [RequireComponent(typeof(Text))]
    public class TextHighlighter : UnityEngine.MonoBehaviour
    {
        public void Highlight()
        {
            GetComponent<Text>().color = ApplicationSettings.Theme.UiStyle.UiActiveFontColor;
        }

        public void UnHighlight()
        {
            GetComponent<Text>().color = ApplicationSettings.Theme.UiStyle.UiMainFontColor;
        }
    }
}
