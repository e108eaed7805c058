/*
 * Shows one filter attribute as a row with an add toggle. For attributes whose operation is JOIN,
 * it also offers an expandable list of the names nested in the attribute's value. Turning the add
 * toggle on calls the model's OnAdd, and turning it off calls OnDelete with the row id. A static
 * FilterRowInitializer event unticks the toggle when the matching filter row is deleted. Expanding
 * records the state in the model's ViewAttributeParameter and clones the template text once for
 * each nested entry; collapsing destroys those clones. Clear runs before binding and on destroy.
 */
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Layouts;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Dorvorio.Shared.Models.Internal.Filters;
using TMPro;
using System;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq; // For JArray, JObject, JToken
using UnityEngine.Serialization;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.FilterEditor
{
    public class AttributeListItem : MonoBehaviour
    {  
        private RectTransform _rectTr; 

        [Header("Filter Components")]
        [SerializeField] private TMP_Text _filterAttributeName;
        [SerializeField, FormerlySerializedAs("_filterAttributeButton")]
        private Toggle _filterAttributeToggle;
        [SerializeField] private RectTransform _complexValueContainer;
        /// <summary>
        /// Null before Init and after Clear; the toggle handlers read it directly.
        /// </summary>
        public AttributeListItemModel Attribute;

        /// <summary>
        /// Template cloned for each nested name; collapsing also deactivates the template itself.
        /// </summary>
        [SerializeField] private TMP_Text _text;

        [SerializeField] private Toggle _openScrollRect;
        [SerializeField] private Image _arrowIcon;
        /// <summary>
        /// Clones made by PopulateTextItems, tracked so they can be restyled and destroyed.
        /// </summary>
        private readonly List<TMP_Text> _createdTextItems = new();

        public bool IsOpenScrollRect;
        private bool _isInitialized;

        private void InitBase(AttributeListItemModel attribute)
        {
            // A repeated Init is ignored here, so the first bound model stays.
            if (_isInitialized) return;

            // Clear sets Attribute to null and strips all toggle listeners, which is why the model
            // is assigned and the listeners attached only after it.
            Clear(); 

            _complexValueContainer.gameObject.SetActive(false);
            _openScrollRect.gameObject.SetActive(false);

            Attribute = attribute;
            // These isOn resets happen before listeners are attached, so they call neither OnAdd,
            // OnDelete nor PopulateScrollRect.
            _openScrollRect.isOn = false;
            _filterAttributeName.text = Attribute.Attribute.Name;

            _filterAttributeToggle.isOn = false;
            // Binding always resets the model's NewDataType to false.
            Attribute.NewDataType = false;
            IsOpenScrollRect = false;

            _isInitialized = true;

            _filterAttributeToggle.onValueChanged.AddListener(AddRemoveButtonTriggered);

            // Only an exact, case-sensitive "JOIN" operation shows and wires the expand toggle.
            if (Attribute.Attribute.Operation == "JOIN")
            {
                _openScrollRect.gameObject.SetActive(true); 
                _openScrollRect.onValueChanged.AddListener(PopulateScrollRect);
            }
            
            // Static event: unsubscribed in Clear, which OnDestroy also runs.
            FilterRowInitializer.OnDeleteFilterRowParentClicked += UpdateFilterAttributeToggle;
        }


        public void Init(AttributeListItemModel attribute)
        {
            InitBase(attribute);
            SetTheme(ApplicationSettings.Theme.UiStyle); 

            // Removed again in OnDestroy, so a destroyed item is not kept by the static event.
            ApplicationSettings.OnSetTheme += OnThemeChanged;
        }

        private void OnThemeChanged(ITheme theme) => SetTheme(theme.UiStyle);

        private void SetTheme(IUiStyle style)
        {
            // Drops clones already destroyed, since Unity treats a destroyed object as false.
            _createdTextItems.RemoveAll(item => !item);

            if (_openScrollRect)
                _openScrollRect.SetSelectableColors(SelectableStyle.Icon);
            if (_arrowIcon) 
                _arrowIcon.color = style.IconColor;

            if (_text) 
                _text.StyleText(TextType.Regular);
            if (_filterAttributeName) 
                _filterAttributeName.StyleText(TextType.Regular);

            foreach (var item in _createdTextItems)
                item.StyleText(TextType.Regular);
        }

        private void AddRemoveButtonTriggered(bool value)
        {
            // OnAdd and OnDelete must be set on the model before the toggle changes; unticking
            // through UpdateFilterAttributeToggle also arrives here and calls OnDelete.
            if (value) 
                Attribute.OnAdd.Invoke(Attribute);
            else 
                Attribute.OnDelete.Invoke(Attribute.FilterRowId);
        }

        private void PopulateScrollRect(bool value)
        {
            IsOpenScrollRect = value;
            // The arrow tweens to -180 degrees when open and back to 0 when closed, over 0.1
            // seconds.
            _openScrollRect.transform.DORotate(new Vector3(0, 0, IsOpenScrollRect ? -180 : 0), 0.10f);

            // Publishes the open state through the model's watchable.
            Attribute.ViewAttributeParameter.Value = IsOpenScrollRect;
            if (IsOpenScrollRect)
                ActivateScrollRect();
            else
                DeactivateScrollRect();
        }

        private void ActivateScrollRect()
        {
            _complexValueContainer.gameObject.SetActive(true);
            PopulateTextItems();
        }

        private void DeactivateScrollRect()
        {
            _complexValueContainer.gameObject.SetActive(false);
            _text.gameObject.SetActive(false); 
            DestroyTextItems();
        }

        private void PopulateTextItems() 
        {
            // Value must be a JArray. Each element is converted to FilterAttribute and only its
            // Name is shown, with a null name shown as empty text; an empty array shows nothing.
            foreach (var filterItem in ((JArray)Attribute.Attribute.Value).ToArray())
            {
                var filterAttribute = filterItem.ToObject<FilterAttribute>();
                var textItem =
                    Instantiate(_text, _complexValueContainer); 
                textItem.text = filterAttribute.Name ?? "";
                textItem.gameObject.SetActive(true);
                _createdTextItems.Add(textItem);
            }
        }
        private void DestroyTextItems()
        {
            // Clones already destroyed are skipped.
            foreach (var item in _createdTextItems)
                if (item != null)
                    Destroy(item.gameObject);
            _createdTextItems.Clear();
        }


        public void TriggerAddButton()
        {
            // Going through the toggle runs the normal OnAdd path, but only when the toggle was
            // off.
            _filterAttributeToggle.isOn = true; 
        }

        private void UpdateFilterAttributeToggle(Guid filterRowId)
        {
            // Only the row whose FilterRowId matches is unticked; every other row ignores the
            // event.
            if (filterRowId == Attribute.FilterRowId)
                _filterAttributeToggle.isOn = false; 
        }

        private void OnDestroy()
        {
            Clear(); 
            ApplicationSettings.OnSetTheme -= OnThemeChanged;
        }

        private void Clear()
        {
            Attribute = null;

            FilterRowInitializer.OnDeleteFilterRowParentClicked -= UpdateFilterAttributeToggle;

            // RemoveAllListeners drops every non-persistent listener on both toggles, not just the
            // ones this class added.
            _openScrollRect.onValueChanged.RemoveAllListeners();
            _filterAttributeToggle.onValueChanged.RemoveAllListeners();
        }

    }
}
