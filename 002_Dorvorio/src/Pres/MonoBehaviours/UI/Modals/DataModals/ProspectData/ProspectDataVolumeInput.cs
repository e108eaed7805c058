/*
 * Binds four text fields for a volume phase (low, base mode, base mean and high) to input
 * validation, fills them from a saved phase and reads them back. InitValidation builds one
 * validation from the unit label and registers one element per field. SetInputValues sets the
 * saved phase those elements read back and writes the formatted values, and GetPhase parses the
 * current text into a new phase. The low and high fields map to the phase's LowP90 and HighP10
 * members.
 */
using System.Collections.Generic;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.NOD.Prospect;
using TMPro;
using UnityEngine;
using static Dorvorio.Pres.Utils.FormattingExtensions;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ProspectData
{
    public class ProspectDataVolumeInput : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField _lowInput;

        [SerializeField]
        private TMP_InputField _baseModeInput;

        [SerializeField]
        private TMP_InputField _baseMeanInput;
        
        [SerializeField]
        private TMP_InputField _highInput;

        /// <summary>
        /// This is null until SetInputValues runs, so until then every saved getter returns NaN.
        /// </summary>
        private Phase _lastSavedPhase;
        /// <summary>
        /// No member of this class changes it, so values are always formatted with two decimals.
        /// </summary>
        private int _decimals = 2;

        #region Value and UI item getters
        
        /// <summary>
        /// Each current value is parsed from the field text on every read.
        /// </summary>
        private double Low => ProspectDataModal.ParseInput(_lowInput);

        private double GetSavedLow() => _lastSavedPhase?.LowP90 ?? float.NaN;

        private void SetLow(double input) => _lowInput.text = input.FormatComma(_decimals);

        private double BaseMode => ProspectDataModal.ParseInput(_baseModeInput);

        private double GetSavedBaseMode() => _lastSavedPhase?.BaseMode ?? float.NaN;

        private void SetBaseMode(double input) => _baseModeInput.text = input.FormatComma(_decimals);

        private double BaseMean => ProspectDataModal.ParseInput(_baseMeanInput);

        private double GetSavedBaseMean() => _lastSavedPhase?.BaseMean ?? float.NaN;

        private void SetBaseMean(double input) => _baseMeanInput.text = input.FormatComma(_decimals);

        private double High => ProspectDataModal.ParseInput(_highInput);

        private double GetSavedHigh() => _lastSavedPhase?.HighP10 ?? float.NaN;

        private void SetHigh(double input) => _highInput.text = input.FormatComma(_decimals);
        
        #endregion

        public void InitValidation(List<IInputValidationElement> validatorsList, string unit, BoolWatchable isLoading, BoolWatchable hasData)
        {
            // For the oil label passed in by the resources input, the message is that label
            // followed by " (> 0.00)".
            string unitMessage = $"{unit} (> 0.00)";
            // All four elements share this one validation, whose number check runs
            // ValidateLargerOrEqualToZero through ValidateWhenValidNumber.
            var validation = new ValidationData<double>(
                unitMessage,
                string.Empty,
                v => v.ValidateWhenValidNumber(ValidationUtility.ValidateLargerOrEqualToZero));
            // Each element gets the field's RectTr(), the shared flags, a saved getter, a parser
            // of the current text and a setter, and it is subscribed to its field before it is
            // added.
            var lowElement = new InputValidationElement<double>(
                    _lowInput.RectTr(),
                    isLoading,
                    hasData,
                    validation,
                    GetSavedLow,
                    () => Low,
                    SetLow)
                .SubscribeInputField(_lowInput);
            // Elements are appended after any already in the list, in low, base mode, base mean,
            // high order.
            validatorsList.Add(lowElement);

            var baseModeElement = new InputValidationElement<double>(
                    _baseModeInput.RectTr(),
                    isLoading,
                    hasData,
                    validation,
                    GetSavedBaseMode,
                    () => BaseMode,
                    SetBaseMode)
                .SubscribeInputField(_baseModeInput);
            validatorsList.Add(baseModeElement);

            var baseMeanElement = new InputValidationElement<double>(
                    _baseMeanInput.RectTr(),
                    isLoading,
                    hasData,
                    validation,
                    GetSavedBaseMean,
                    () => BaseMean,
                    SetBaseMean)
                .SubscribeInputField(_baseMeanInput);
            validatorsList.Add(baseMeanElement);

            var highElement = new InputValidationElement<double>(
                    _highInput.RectTr(),
                    isLoading,
                    hasData,
                    validation,
                    GetSavedHigh,
                    () => High,
                    SetHigh)
                .SubscribeInputField(_highInput);
            validatorsList.Add(highElement);
        }

        /// <summary>
        /// The phase is stored first, so the saved getters and the written text come from the same
        /// phase.
        /// </summary>
        public void SetInputValues(Phase phase)
        {
            _lastSavedPhase = phase;
            SetLow(phase.LowP90);
            SetBaseMode(phase.BaseMode);
            SetBaseMean(phase.BaseMean);
            SetHigh(phase.HighP10);
        }

        /// <summary>
        /// Builds a new phase from the current text, which can differ from the phase last passed to
        /// SetInputValues.
        /// </summary>
        public Phase GetPhase() => new()
        {
            LowP90 = Low,
            BaseMode = BaseMode,
            BaseMean = BaseMean,
            HighP10 = High
        };
    }
}
