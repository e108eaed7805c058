using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    /// <summary>
    /// A single-value slider that also reports its value when the pointer lets go of it, so a
    /// drag can be committed once instead of on every change.
    /// </summary>
    public class CustomSingleSlider : Slider
    {
        public event Action<float> OnSliderReleased;

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            OnSliderReleased?.Invoke(value);
        }
    }
}
