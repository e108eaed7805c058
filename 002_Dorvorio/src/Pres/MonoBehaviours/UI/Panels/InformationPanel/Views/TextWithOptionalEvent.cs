/*
 * Pairs display text with an optional click action. HasEvent is true exactly when a non-null
 * action was given, which lets callers choose the matching NamedContent constructor.
 */
using UnityEngine.Events;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views
{
    public class TextWithOptionalEvent
    {
        public string Text { get; }

        public UnityAction ClickEvent { get; }

        public bool HasEvent { get; }

        public TextWithOptionalEvent(string text, UnityAction clickEvent = null)
        {
            Text = text;
            ClickEvent = clickEvent;
            if (ClickEvent != null)
            {
                HasEvent = true;
            }
        }
    }
}
