/*
 * Shows a string filter as a searchable dropdown whose options come from the model's OptionRange.
 * A user's pick reaches the model only while the model is active. A changed option list rebuilds
 * the dropdown and keeps the current text selected if it is still offered.
 */
using System;
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Sirenix.Utilities;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel.FilterControllers
{
	public class ListFilterController : FilterController<System.Collections.Generic.List<string>, string>
    {

        [SerializeField] private SearchableDropdown _dropdown;

        protected override Action OnChanged { get; set; }
        
        protected override void InitController()
        {
            // Clears the dropdown before the index lookup. A null OptionRange, or a current value
            // not in it, selects index 0.
            _dropdown.SetOptions(new System.Collections.Generic.List<string>(), 0);
            var index = FilterModel.OptionRange?.IndexOf(FilterModel.CurrentValue) ?? -1;
            if (index < 0)
            {
                index = 0;
            }
            InitDropdown(index);
            _dropdown.OnValueChanged = index =>
            {
                if (Model.IsActive)
                {
                    OnChanged?.Invoke();
                }
            };

            // Skipped when the new list is shorter than the list the dropdown shows. Example: with
            // 5 options shown, receiving 3 leaves the dropdown as is, while receiving 6 rebuilds
            // it and keeps the selected text if it is among the 6.
            FilterModel.OnOptionsChanged += () =>
            {
                if (_dropdown.OptionsString.Length > FilterModel.OptionRange?.Count)
                {
                    return;
                }
                
                var value = _dropdown.ValueText;
                var options = FilterModel.OptionRange;
                var withinOptions = options?.Any(o => o == value) == true;
                InitDropdown(withinOptions ? options.IndexOf(value) : 0);
            };
            
            var hasDescription = !Model.Description.IsNullOrWhitespace();
            // The dropdown reference converts to true whenever it is assigned, so an assigned
            // dropdown always gets a height of 42.
            RectTr.SetDeltaHeight((hasDescription || _dropdown) ? 42 : 24);
		}

        protected override void SetThemeInherited(IUiStyle style)
        {
            _dropdown.SetTheme(style, DropdownStyle.Regular);
        }


        protected override void SetControllerValue(string value)
        {
            // Lists with one option or none, and a null list, never receive a value from the
            // model.
            if (FilterModel.OptionRange?.Count > 1)
            {
                _dropdown.TrySetValue(value);
            }
        }

        private void InitDropdown(int value)
        {
			if (value < 0)
			{
				value = 0;
			}
			
			_dropdown.SetOptions(FilterModel.OptionRange, value);
            // A null option list leaves the dropdown non-interactable.
            _dropdown.IsInteractable = FilterModel.OptionRange is not null;
        }
        
        

        protected override string Value()
        {
            return _dropdown.ValueText;
        }
	}
}
