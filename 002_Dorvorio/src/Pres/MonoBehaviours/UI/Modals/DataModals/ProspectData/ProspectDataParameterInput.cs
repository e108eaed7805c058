/*
 * Binds three text fields for a phase's low, base and high values to input validation, fills them
 * from a saved phase and reads them back as a new phase. InitValidation registers one validation
 * element per field, and each element can read the saved value, read the parsed field text and
 * write the field. SetInputValues replaces the saved phase that those elements read through their
 * getters, so the elements do not need rebuilding when new data arrives.
 */
using System.Collections.Generic;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.NOD.Prospect;
using TMPro;
using UnityEngine;
using static Dorvorio.Pres.Utils.FormattingExtensions;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ProspectData
{
    public class ProspectDataParameterInput : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField _lowInput;

        [SerializeField]
        private TMP_InputField _baseInput;

        [SerializeField]
        private TMP_InputField _highInput;
        
        /// <summary>
        /// This is null until SetInputValues runs, so until then the saved-value getters return NaN
        /// instead of a number.
        /// </summary>
        private ProspectParameters.Phase _lastSavedPhase;
        /// <summary>
        /// Sets the decimal places every setter uses when it formats a value into its field.
        /// </summary>
        private int _decimals = 2;

        #region Value and UI item getters
        
        /// <summary>
        /// Each current value is parsed from the field text on every read, so it reflects unsaved
        /// edits.
        /// </summary>
        private double Low => ProspectDataModal.ParseInput(_lowInput);

        private double GetSavedLow() => _lastSavedPhase?.Low ?? float.NaN;

        private void SetLow(double input) => _lowInput.text = input.FormatComma(_decimals);

        private double Base => ProspectDataModal.ParseInput(_baseInput);

        private double GetSavedBase() => _lastSavedPhase?.Base ?? float.NaN;

        private void SetBase(double input) => _baseInput.text = input.FormatComma(_decimals);

        private double High => ProspectDataModal.ParseInput(_highInput);

        private double GetSavedHigh() => _lastSavedPhase?.High ?? float.NaN;

        private void SetHigh(double input) => _highInput.text = input.FormatComma(_decimals);
        
        #endregion

        /// <summary>
        /// All three elements share the given loading and data flags and one wrapped validation,
        /// and they are appended to validatorsList in low, base, high order.
        /// </summary>
        public void InitValidation(List<IInputValidationElement> validatorsList, ValidationData<double> validation, BoolWatchable isLoading, BoolWatchable hasData)
        {
            // Keeps the caller's rule text, replaces the second message with an empty string and
            // runs the caller's Validate through ValidateWhenValidNumber.
            var localValidation = new ValidationData<double>(validation.ValidationRule, string.Empty, v => v.ValidateWhenValidNumber(validation.Validate));
            var lowElement = new InputValidationElement<double>(
                _lowInput.RectTr(),
                isLoading,
                hasData,
                localValidation,
                GetSavedLow,
                () => Low,
                SetLow).SubscribeInputField(_lowInput);
            validatorsList.Add(lowElement);

            var baseElement = new InputValidationElement<double>(
                _baseInput.RectTr(),
                isLoading,
                hasData,
                localValidation,
                GetSavedBase,
                () => Base,
                SetBase).SubscribeInputField(_baseInput);
            validatorsList.Add(baseElement);

            var highElement = new InputValidationElement<double>(
                _highInput.RectTr(),
                isLoading,
                hasData,
                localValidation,
                GetSavedHigh,
                () => High,
                SetHigh).SubscribeInputField(_highInput);
            validatorsList.Add(highElement);
        }

        /// <summary>
        /// _decimals is stored before the setters run so that the new precision formats these
        /// values, and the phase becomes the saved baseline.
        /// </summary>
        public void SetInputValues(ProspectParameters.Phase phase, int decimals = 2)
        {
            _lastSavedPhase = phase;
            _decimals = decimals;
            SetLow(phase.Low);
            SetBase(phase.Base);
            SetHigh(phase.High);
        }

        /// <summary>
        /// Builds a fresh phase from the parsed field text and leaves _lastSavedPhase untouched.
        /// </summary>
        public ProspectParameters.Phase GetCurrentPhase() => new()
        {
            Low = Low,
            Base = Base,
            High = High
        };
        
        /// <summary>
        /// Applies the same style to all three fields.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            _lowInput.StyleInputField(style);
            _baseInput.StyleInputField(style);
            _highInput.StyleInputField(style);
        }
    }
}
