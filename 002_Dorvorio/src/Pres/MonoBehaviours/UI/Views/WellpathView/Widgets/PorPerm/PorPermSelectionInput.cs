/*
 * Binds PorPermLibrary.All to the serialized tiles by position and presents them as a list
 * selection. BaseInit2 must build that mapping before InitLayout, because GetAndInitUiItem reads
 * its tiles from it.
 */
using System.Collections.Generic;
using Dorvorio.Pres.MapObjects.WellboreData;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.Theme;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.PorPerm
{
    public class PorPermSelectionInput : AbstractListSelectionInput<PorPermElement, PorPermItemInput>
    {
        private readonly Dictionary<PorPermElement, PorPermItemInput> _inputElements =
            new Dictionary<PorPermElement, PorPermItemInput>();


        [SerializeField] private PorPermItemInput[] _fixedLayout;
        

        protected override void BaseInit2()
        {
            SetLayout();
            InitLayout(PorPermLibrary.All);
            SetTheme(Startup.ApplicationSettings.Theme.UiStyle);
        }

        protected override void SetTheme2(IUiStyle style)
        {
            
            // Only tiles mapped by SetLayout are themed; any extra serialized tiles are left as
            // they are.
            foreach (PorPermItemInput input in _inputElements.Values)
            {
                input.SetTheme(style);
            }
        }


        /// <summary>
        /// Pairs element i with tile i, so _fixedLayout needs at least as many entries as
        /// PorPermLibrary.All; Add throws if an element appears twice.
        /// </summary>
        private void SetLayout()
        {
            _inputElements.Clear();
            
            for (int i = 0; i < PorPermLibrary.All.Length; i++)
            {
                _inputElements.Add(PorPermLibrary.All[i], _fixedLayout[i]);
            }
        }

        protected override PorPermItemInput GetAndInitUiItem(PorPermElement item)
        {
            // Throws KeyNotFoundException for an element that is not in the library.
            PorPermItemInput input = _inputElements[item];
            return input.Init(item);
        }
    }
}
