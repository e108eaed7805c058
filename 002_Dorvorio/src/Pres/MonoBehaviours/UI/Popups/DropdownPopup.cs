/*
 * Shows a popup for picking one string from a searchable dropdown. InitDropdown does one-time
 * setup, resets handlers, and preselects the option whose label matches the current value. In
 * direct mode the Cancel and Apply buttons are hidden, and any selection differing from the
 * original is reported through OnChanged straight away. Otherwise Apply reports the selection and
 * is enabled only for a changed, non-empty value. Because Clear resets OnChanged, callers must
 * assign it after InitDropdown.
 */
using System;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
	public class DropdownPopup : PopupPanel
	{
		[SerializeField] private LabeledElement _labeledElement;
		[SerializeField] private RectTransform _controlButtonsContainer;
		[SerializeField] private Button _cancelButton;
		[SerializeField] private Button _applyButton;

		[SerializeField] private SearchableDropdown Dropdown => _labeledElement.SearchableDropdown;
		
		private string _originalValue;

		public Action<string> OnChanged;
		
		private bool _applyDirectly;

		private bool _baseInitialized;

		private void InitBase()
		{
			if (_baseInitialized)
			{
				return;
			}

			_baseInitialized = true;
			
			PreferredAlignment = Alignment.Right;
		
			_cancelButton.onClick.AddListener(HideImmediate);

			_applyButton.onClick.AddListener(() =>
			{
				OnChanged?.Invoke(Dropdown.ValueText);
				HideImmediate();
			});

			// On each show, the dropdown becomes the EventSystem's selected object and has
			// OnSelect(null) called on it.
			OnShow += () =>
			{
				EventSystem.current.SetSelectedGameObject(Dropdown.gameObject);
				Dropdown.OnSelect(null);
			};
		}

		protected override void SetTheme2(IUiStyle style)
		{
			_labeledElement.SetTheme(style);
			_cancelButton.StyleSelectable(style, DropdownStyle.Secondary);
			_applyButton.StyleSelectable(style, DropdownStyle.Regular);
		}

		public void InitDropdown(string label, string[] options, string currentValue, bool applyDirectly = false)
		{
			// Each plain string is wrapped as an IconLabelPair, so both overloads share the same
			// setup.
			InitDropdown(label, options?.Select(o => (ILabelPair)new IconLabelPair(o)).ToArray(), currentValue, applyDirectly);
		}

		public void InitDropdown(string label, ILabelPair[] options, string currentValue, bool applyDirectly = false)
		{
			InitBase();
			Clear();

			_applyDirectly = applyDirectly;
			_controlButtonsContainer.gameObject.SetActive(!applyDirectly);
			
			// The first option whose Label equals currentValue wins. For example, with options A,
			// B, C and current value B the index is 1, while Z matches nothing and keeps index 0.
			int currentValueIndex = 0;

			for (int i = 0; i < options.Length; i++)
			{
				if (options[i].Label != currentValue)
				{
					continue;
				}

				currentValueIndex = i;
				break;
			}

			_originalValue = currentValue;
			
			_labeledElement.Label = label;
			Dropdown.SetOptions(options, currentValueIndex);
			Dropdown.Select();

			// This initial call sets Apply's state for the preselected value. OnChanged was just
			// nulled by Clear, so it cannot reach a caller's handler here.
			DropdownValueChanged();
		}

		private void DropdownValueChanged()
		{
			string value = Dropdown.ValueText;
			
			if (_applyDirectly)
			{
				if (_originalValue != value)
				{
					OnChanged?.Invoke(value);
				}
				
				return;
			}
			
			// For example, with original A, selecting B enables Apply, while selecting A or an
			// empty value disables it.
			_applyButton.interactable = value != _originalValue && !value.IsNullOrEmpty();
		}
		
		private void Clear()
		{
			// Events are cleared before the value handler is re-added, so repeated inits do not
			// stack DropdownValueChanged subscriptions.
			Dropdown.ClearEvents();
			Dropdown.OnValueChanged += _ => DropdownValueChanged();
			OnChanged = null;
		}
		
		[UsedImplicitly]
		private void OnDisable()
		{
			// Disabling also drops OnChanged, so a closed popup cannot report to its previous
			// caller.
			Clear();
		}
	}
}
