/*
 * Drives a boolean filter row made of two toggles that take their labels from the model. Only the
 * true toggle feeds the model: its change calls OnChanged, which the base class routes to
 * FilterModel.SetValue(Value()). A filter reset turns that toggle off and reapplies the theme.
 */
using System;
using Dorvorio.Core.Filters;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel.FilterControllers
{
	public class BooleanFilterController : FilterController<BooleanToggle, BooleanToggle>
    {
        [SerializeField] private Toggle _trueToggle;
        [SerializeField] private Toggle _falseToggle;
        [SerializeField] private Image _trueIcon;
        [SerializeField] private Image _falseIcon;
        [SerializeField] private TMP_Text _trueLabel;
        [SerializeField] private TMP_Text _falseLabel;
        
        protected override Action OnChanged { get; set; }
        private bool ValuesAreEqual => _trueToggle.isOn == _falseToggle.isOn;

        
        protected override void InitController()
        {
            _trueToggle.onValueChanged.AddListener(_ => OnChanged?.Invoke());
            FilterModel.OnReset += SetBothInactive;
            // Removed through OnDestroying, so a later reset does not reach a destroyed row.
            var model = FilterModel;
            OnDestroying += () => model.OnReset -= SetBothInactive;

            // Labels are applied one frame later. Model must be a BooleanFilterModel at that
            // point, or the cast gives null and reading its labels throws.
            Pres.Input.InputHandler.Instance.CallNextFrame(() =>
            {
                var model = Model as BooleanFilterModel;
                SetLabels(model.TrueLabel, model.FalseLabel);
            });
            

            
        }

        private void SetLabels(string trueLabel, string falseLabel)
        {
            // Icons are hidden and both text labels shown, so the toggles display the model's
            // wording instead of graphics.
            _trueIcon.gameObject.SetActive(false);
            _falseIcon.gameObject.SetActive(false);
            _trueLabel.gameObject.SetActive(true);
            _falseLabel.gameObject.SetActive(true);
            _trueLabel.text = trueLabel;
            _falseLabel.text = falseLabel;
        }

        protected override void SetThemeInherited(IUiStyle style)
        {
            _trueToggle.StyleIconToggle(style, false, false, false);
            _falseToggle.StyleIconToggle(style, false, false, false);
        }

        protected override void SetControllerValue(BooleanToggle value)
        {
            // Skipped only when the incoming flags are equal and the toggles already agree with
            // each other. Example: (True=true, False=false) turns the true toggle on. (false,
            // false) with both toggles off leaves them untouched.
            if (value.True != value.False || _trueToggle.isOn != _falseToggle.isOn)
            {
                _trueToggle.isOn = value.True;
            }
        }

        protected override BooleanToggle Value()
        {

            // The second flag is always false here, so the model only receives whether the true
            // toggle is on.
            return new BooleanToggle(_trueToggle.isOn, false);
        }

        private void SetBothInactive()
        {
            // Setting isOn raises the toggle's onValueChanged when the value changes. The reset
            // therefore also pushes the new value to the model through OnChanged.
            _trueToggle.isOn = false;
            SetThemeInherited(ApplicationSettings.Theme.UiStyle);
        }

        
	}
}
