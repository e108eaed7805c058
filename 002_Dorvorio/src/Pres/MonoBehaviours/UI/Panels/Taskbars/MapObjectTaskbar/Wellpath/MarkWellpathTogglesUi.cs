/*
 * A row of two toggles, tube and label, for one wellpath, reporting any change through one
 * OnValueChanged callback. SetValues seeds both states without firing that callback.
 */
using System;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar.Wellpath
{
    public class MarkWellpathTogglesUi : MonoBehaviour
    {
        public TMP_Text Label;
        public Toggle TubeToggle;
        public Toggle LabelToggle;
        /// <summary>
        /// Invoked with no arguments. Read TubeOn and LabelOn for the new states.
        /// </summary>
        public Action OnValueChanged;
        
        public bool TubeOn => TubeToggle.isOn;
        public bool LabelOn => LabelToggle.isOn;

        public void SetValues(bool tubeOn, bool labelOn)
        {
            // Listeners are removed before isOn is assigned, so setting values from code does not
            // fire OnValueChanged. They are re-added afterwards, which replaces them rather than
            // stacking them.
            TubeToggle.onValueChanged.RemoveAllListeners();
            LabelToggle.onValueChanged.RemoveAllListeners();
            TubeToggle.isOn = tubeOn;
            LabelToggle.isOn = labelOn;
            TubeToggle.onValueChanged.AddListener(_ => OnValueChanged?.Invoke());
            LabelToggle.onValueChanged.AddListener(_ => OnValueChanged?.Invoke());
        }

        public void SetTheme(IUiStyle style)
        {
            Label.StyleText();
            TubeToggle.StyleIconToggle(style);
            LabelToggle.StyleIconToggle(style);
        }
    }
}
