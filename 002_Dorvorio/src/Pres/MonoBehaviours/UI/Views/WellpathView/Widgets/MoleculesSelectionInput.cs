/*
 * Selection input for major elements whose buttons are a fixed, pre-placed set rather than pooled
 * instances. GetAndInitUiItem finds the item's index in CuttingsXrfLog.AvailableMolecules and
 * initialises the button at the same index in _fixedInputLayout, so the two arrays must be in the
 * same order. SetValueRatios pushes a value per element onto its button, and ShowRatios toggles
 * whether buttons display those values.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;


namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets
{
    public class MoleculesSelectionInput : AbstractListSelectionInput<MajorElement, MoleculeInput>
    {
        [SerializeField] private MoleculeInput[] _fixedInputLayout;

        protected override void BaseInit2()
        {
        }

        public void SetLayout(MajorElement[] elements)
        {
            InitLayout(elements);
        }

        protected override MoleculeInput GetAndInitUiItem(MajorElement item)
        {
            for (var i = 0; i < CuttingsXrfLog.AvailableMolecules.Length; i++)
                if (CuttingsXrfLog.AvailableMolecules[i] == item)
                    return _fixedInputLayout[i].Init(item);

            // An element missing from the available molecules has no button and throws.
            throw new ArgumentOutOfRangeException();
        }

        protected override void SetTheme2(IUiStyle style)
        {
            foreach (var ui in LayoutUiItems)
                ui.SetTheme(style);
        }

        public void SetValueRatios(Dictionary<IPlotItem, float> values)
        {
            // A null map is ignored and existing ratios stay as they are. Each key must be a
            // MajorElement, or the cast throws.
            if (values == null) return;
            foreach (var (item, ratio) in values)
                UiItems[(MajorElement)item].AssignValueRatio(ratio);
        }

        public void ShowRatios(bool ratiosOn)
        {
            foreach (var ui in LayoutUiItems)
                ui.SetValueRatiosActive(ratiosOn);
        }
    }
}
