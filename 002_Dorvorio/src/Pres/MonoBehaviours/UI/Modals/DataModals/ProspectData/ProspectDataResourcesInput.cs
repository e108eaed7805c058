/*
 * Groups four volume inputs, oil and gas each split into a main and an associated phase. It
 * forwards validation setup, value loading and value reading to each of them in the same order.
 * The Resources object it returns is built from the four phases read back.
 */
using System.Collections.Generic;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Shared.Models.NOD.Prospect;
using UnityEngine;
using Resources = Dorvorio.Shared.Models.NOD.Prospect.Resources;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ProspectData
{
    public class ProspectDataResourcesInput : MonoBehaviour
    {
        /// <summary>
        /// These are public fields that must all be assigned before any method here runs, because
        /// every method calls all four.
        /// </summary>
        public ProspectDataVolumeInput OilMainPhase;
        public ProspectDataVolumeInput OilAssociatedPhase;
        public ProspectDataVolumeInput GasMainPhase;
        public ProspectDataVolumeInput GasAssociatedPhase;

        public void InitValidation(List<IInputValidationElement> validatorsList, BoolWatchable isLoading, BoolWatchable hasData)
        {
            // These are TextMeshPro rich-text labels that render 10^6 Sm^3 for oil and 10^9 Sm^3
            // for gas, and each one is passed to both phases of its fluid.
            var oilUnit = "[ 10<sup><size=15>6</size></sup> Sm<sup><size=15>3</size></sup> ]";
            var gasUnit = "[ 10<sup><size=15>9</size></sup> Sm<sup><size=15>3</size></sup> ]";

            OilMainPhase.InitValidation(validatorsList, oilUnit, isLoading, hasData);
            OilAssociatedPhase.InitValidation(validatorsList, oilUnit, isLoading, hasData);
            GasMainPhase.InitValidation(validatorsList, gasUnit, isLoading, hasData);
            GasAssociatedPhase.InitValidation(validatorsList, gasUnit, isLoading, hasData);
        }

        /// <summary>
        /// Each phase input stores its part as that input's saved baseline.
        /// </summary>
        public void SetInputValues(Resources resources)
        {
            OilMainPhase.SetInputValues(resources.OilMainPhase);
            OilAssociatedPhase.SetInputValues(resources.OilAssociatedPhase);
            GasMainPhase.SetInputValues(resources.GasMainPhase);
            GasAssociatedPhase.SetInputValues(resources.GasAssociatedPhase);
        }

        /// <summary>
        /// Each GetPhase call parses the current field text, so the result includes edits made
        /// since SetInputValues.
        /// </summary>
        public Resources GetResources() => new()
        {
            OilMainPhase = OilMainPhase.GetPhase(),
            OilAssociatedPhase = OilAssociatedPhase.GetPhase(),
            GasMainPhase = GasMainPhase.GetPhase(),
            GasAssociatedPhase = GasAssociatedPhase.GetPhase()
        };
    }
}
