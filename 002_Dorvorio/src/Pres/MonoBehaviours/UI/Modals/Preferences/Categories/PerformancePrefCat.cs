/*
 * Shows and edits the target frame rate and run-in-background preferences. Each change is applied
 * at once to Unity's Application settings and stored in ApplicationSettings.UserPreferences. Init
 * seeds both controls before attaching listeners, so seeding writes nothing back.
 */
using System.Collections.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Preferences.Categories
{
    public class PerformancePrefCat : MonoBehaviour
    {
        [SerializeField] private LabeledElement _fpsLabeledElement;
        [SerializeField] private Toggle _runInBackgroundToggle;

        [Header("Stylables")]
        [SerializeField] private TMP_Text[] _text;
        
        public RectTransform RectTransform => GetComponent<RectTransform>();

        public void Init()
        {
            var options = new List<string>(){"Auto", "10", "15", "20", "30", "60"};
            _fpsLabeledElement.DropdownTmp.SetOptions(options);
            // A stored rate of -1 maps to the Auto option. Any other rate is found by its text,
            // and IndexOf yields -1 when the stored number is not one of the listed values.
            if (ApplicationSettings.UserPreferences.TargetFrameRate == -1)
            {
                _fpsLabeledElement.DropdownTmp.value = 0;
            }
            else
            {
                _fpsLabeledElement.DropdownTmp.value = options.IndexOf(ApplicationSettings.UserPreferences.TargetFrameRate.ToString());
            }

            _runInBackgroundToggle.isOn = ApplicationSettings.UserPreferences.RunInBackground;

            _fpsLabeledElement.DropdownTmp.onValueChanged.AddListener(UpdateFpsSettings);
            _runInBackgroundToggle.onValueChanged.AddListener(ChangeRunInBackground);
        }

        private void UpdateFpsSettings(int value)
        {
            // The option label is parsed back to a number: index 4 gives "30" and a target of 30,
            // while "Auto" becomes -1, Unity's platform default.
            var fps = _fpsLabeledElement.DropdownTmp.options[value].text;

            if (fps.Equals("Auto"))
            {
                Application.targetFrameRate = -1;
            }
            else
            {
                Application.targetFrameRate = int.Parse(fps);
            }

            // The stored value is read back from Application, so it is either -1 or the parsed
            // rate.
            ApplicationSettings.UserPreferences.TargetFrameRate = Application.targetFrameRate;
        }

        private void ChangeRunInBackground(bool on)
        {
            Application.runInBackground = on;
            ApplicationSettings.UserPreferences.RunInBackground = on;
        }

        public void SetTheme(IUiStyle style)
        {
            _fpsLabeledElement.SetTheme(style);
            _text.StyleText(TextType.Regular);
        }
    }
}
