// Stand-in for the HSV ColorPicker UI asset (ColorPicker), written from this project's calls.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>Event raised with the picked colour.</summary>
[Serializable]
public class ColorChangedEvent : UnityEvent<Color>
{
}

/// <summary>A colour picker panel: holds the current colour and raises onValueChanged when it changes.</summary>
public class ColorPicker : MonoBehaviour
{
    private Color _color = Color.red;

    /// <summary>The slider for the alpha channel.</summary>
    public Slider AlphaSlider;

    /// <summary>Raised when the colour changes.</summary>
    public ColorChangedEvent onValueChanged = new ColorChangedEvent();

    /// <summary>The current colour; setting a different one raises onValueChanged.</summary>
    public Color CurrentColor
    {
        get => _color;
        set
        {
            if (_color == value) return;
            _color = value;
            if (AlphaSlider != null) AlphaSlider.SetValueWithoutNotify(value.a);
            onValueChanged.Invoke(_color);
        }
    }

    private void Start()
    {
        if (AlphaSlider != null)
        {
            AlphaSlider.SetValueWithoutNotify(_color.a);
            AlphaSlider.onValueChanged.AddListener(a =>
            {
                var c = _color;
                c.a = a;
                CurrentColor = c;
            });
        }
    }
}
