/*
 * Shows one imported key beside a preview of its values and a searchable dropdown for picking
 * which available key it maps to. Every selection change raises OnValueMapped with the pair
 * (imported key, chosen key). Init must run before ToKey or the change handler are used, because
 * it builds the option array that the dropdown index is read against. Init calls Clear first, so
 * initialising the same item again does not subscribe the handler twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public class AttributeMapItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _nameLabel;
        [SerializeField] private TextMeshProUGUI _valueLabel;
        [SerializeField] private SearchableDropdown _valueSelectInput;
        [SerializeField] private Image _mapArrow;
        
        private string _importedKey;
        /// <summary>
        /// Holds the caller's keys plus the imported key appended last, in the same order as the
        /// dropdown options.
        /// </summary>
        private string[] _availableKeys;

        /// <summary>
        /// Receives the (imported key, chosen key) pair on every dropdown value change.
        /// </summary>
        public Action<KeyValuePair<string, string>> OnValueMapped;
        private KeyValuePair<string, string> MappedAttribute => new(_importedKey, ToKey);
        public string ToKey
        {
            get
            {
                // A negative index is treated as 0, so with no selection the first available key
                // is returned.
                int i = _valueSelectInput.ValueIndex;
                i = i < 0 ? 0 : i;
                return _availableKeys[i];
            }
        }

        public AttributeMapItem Init(string importedKey, string valuesPreview, string[] availableKeys)
        {
            Clear();
            
            _importedKey = importedKey;
            // For example, available keys {A, B} and imported key C give the options A, B, C, so
            // picking index 2 maps C to itself.
            _availableKeys = availableKeys.Append(importedKey).ToArray(); // Must Include the imported value as a dropdown option
            
            _nameLabel.text = importedKey + ":";
            _valueLabel.text = valuesPreview;
            _valueSelectInput.SetOptions(_availableKeys, 0);
            _valueSelectInput.SetValue(0);

            _valueSelectInput.OnValueChanged += HandleValueChanged;
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
            
            return this;
        }

        private void HandleValueChanged(int _) => OnValueMapped?.Invoke(MappedAttribute);

        public void SetTheme(IUiStyle style)
        {
            _nameLabel.StyleText(TextType.Regular);
            _valueLabel.StyleText(TextType.Regular);
            _valueLabel.color = _valueLabel.color.Alpha(0.5f);
            
            _valueSelectInput.StyleSelectable(style, DropdownStyle.Regular);
            _mapArrow.color = style.IconColor;
        }

        public void UpdateVisualValueInDropdown(string keyName)
        {
            // The match ignores case, so "Depth" selects an option "DEPTH". The first matching
            // option is used, and when nothing matches the dropdown keeps its current value.
            if (_availableKeys.Any(x => x.ToLower().Equals(keyName.ToLower())))
            {
                string k = _availableKeys.First(x => x.ToLower().Equals(keyName.ToLower()));
                int i = _availableKeys.IndexOf(k);
                _valueSelectInput.SetValue(i);
            }
        }
        
        public void Clear()
        {
            _valueSelectInput.OnValueChanged -= HandleValueChanged;
        }
    }
}
