// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;

namespace UnityEngine.UIElements
{
    /// <summary>Base of UI Toolkit elements: name, text and visibility, kept as set.</summary>
    public class VisualElement
    {
        public string name { get; set; }
        public bool visible { get; set; } = true;
        public bool enabledSelf { get; private set; } = true;
        public void SetEnabled(bool value) => enabledSelf = value;
    }

    /// <summary>A UI Toolkit text element.</summary>
    public class TextElement : VisualElement
    {
        public string text { get; set; } = string.Empty;
    }

    /// <summary>A UI Toolkit button; clicked is raised by Click().</summary>
    public class Button : TextElement
    {
        public Button() { }
        public Button(Action clickEvent) { clicked += clickEvent; }

        public event Action clicked;

        /// <summary>A click.</summary>
        public void Click() => clicked?.Invoke();
    }
}
