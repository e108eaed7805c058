/*
 * Shows one collapsible group of filter attributes under a source title. It creates a row for each
 * attribute lazily, the first time the group is opened, and on later opens and closes it only
 * toggles those rows. Init must run first: it stores the models, derives their distinct content
 * types, creates the open-state watchable, wires the header toggle to PopulateScrollRect and
 * subscribes to theme changes. From then on the header toggle drives everything: it records the
 * open state, rotates the arrow image, shows or hides the rows and reapplies the name search when
 * one is active.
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
using UnityEngine.Serialization;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.FilterEditor
{
public class AttributeGroupPrefab : MonoBehaviour
    {
        [Header("Filter Components")] 
        [SerializeField] private TMP_Text _filterSourceName;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private Toggle _openScrollRect;
        [SerializeField] private AttributeListItem _attributeListItem;
        [SerializeField] private Image _scrollRectImage;
        public ScrollRect AttributeMainScrolRect;

        /// <summary>
        /// Distinct FilterContentType values of the models in first-seen order; models with types
        /// A, B, A give [A, B].
        /// </summary>
        public List<string> FilterContentTypes { get; set; }
        public bool IsSearchActive { get; set; }
        public string SearchString { get; set; }

        /// <summary>
        /// Created fresh as false in InitBase, then set from the header toggle on each change.
        /// </summary>
        public BoolWatchable IsOpenScrollRect;

        /// <summary>
        /// Set once InitBase has run; while true, further Init calls keep the first models, title
        /// and listener.
        /// </summary>
        public bool isInitialized;

        /// <summary>
        /// Rows built from AttributeListItems; this stays empty until the group is first opened, so
        /// lookups and searches see nothing before that.
        /// </summary>
        private readonly List<AttributeListItem> _instantiatedAttributeListItems = new();
        public List<AttributeListItemModel> AttributeListItems = null!;

        private void InitBase(List<AttributeListItemModel> attribute, string source)
        {
            if (isInitialized) return;

            // Removing the listener first means the header toggle never holds PopulateScrollRect
            // twice.
            Clear();

            IsSearchActive = false;
            SearchString = string.Empty;

            _scrollRect.gameObject.SetActive(false);
            _openScrollRect.gameObject.SetActive(false);

            AttributeListItems = attribute;
            _openScrollRect.gameObject.SetActive(true);

            FilterContentTypes = attribute.Select(item => item.FilterContentType).Distinct().ToList();

            IsOpenScrollRect = new BoolWatchable(false);
            // isOn is set before the listener is attached, so this initial false does not run
            // PopulateScrollRect.
            _openScrollRect.isOn = IsOpenScrollRect.Value;
            
            _openScrollRect.onValueChanged.AddListener(PopulateScrollRect);
            _filterSourceName.text = source;
            isInitialized = true;
        }

        /// <summary>
        /// The row list is cleared before InitBase on the first call only. On a repeated call the
        /// guard returns early and the existing rows are kept.
        /// </summary>
        public void Init(List<AttributeListItemModel> attribute, string source)
        {
            if (!isInitialized)
                _instantiatedAttributeListItems.Clear();
            
            InitBase(attribute, source);

            // Removing before adding keeps a single theme subscription however often Init is
            // called.
            ApplicationSettings.OnSetTheme -= OnThemeChanged;
            ApplicationSettings.OnSetTheme += OnThemeChanged;
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        private void OnThemeChanged(ITheme theme)
        {
            SetTheme(theme.UiStyle);
        }

        private void SetTheme(IUiStyle style)
        {
            // Each field is tested with Unity's object truthiness, so unassigned or destroyed
            // references are skipped instead of styled.
            if (_openScrollRect) 
                _openScrollRect.SetSelectableColors(SelectableStyle.Icon);

            if (_scrollRect) 
                _scrollRect.StyleScrollRect(style);

            if (_filterSourceName) 
                _filterSourceName.color = style.UiMainFontColor;

            if (_scrollRectImage) 
                _scrollRectImage.color = style.UiMainFontColor;

            var image = GetComponent<Image>();
            // The group's own background is made fully transparent whatever the style.
            if (image)
                image.color = new Color(0, 0, 0, 0);
        }

        public void ToggleScrollRect(bool value)
        {
            // A Toggle raises onValueChanged only when isOn actually changes, so
            // PopulateScrollRect runs only in that case.
            _openScrollRect.isOn = value;
        }

        private void PopulateScrollRect(bool toggleValue)
        {
            IsOpenScrollRect.Value = toggleValue;
            // The arrow tweens to 0 degrees when open and to 90 degrees when closed, over 0.1
            // seconds.
            _scrollRectImage.transform.DORotate(new Vector3(0, 0, IsOpenScrollRect ? 0 : 90), 0.1f);

            if (IsOpenScrollRect.Value)
                ActivateScrollRect();
            else
                DeactivateScrollRect();

            // Reapplying the search after opening hides rows that were just created or reactivated
            // but do not match the query.
            if (IsSearchActive)
                SetAttributeListItemFromName(); 
        }

        private void ActivateScrollRect()
        {
            _scrollRect.gameObject.SetActive(true);
            // The first open creates the rows; later opens just reactivate the existing ones.
            if (_instantiatedAttributeListItems.Count == 0)
                InstantiateAttributeListItems();
            else
                SetAttributeListItemsActive(true);
        }

        private void DeactivateScrollRect()
        {
            _scrollRect.gameObject.SetActive(false);
            SetAttributeListItemsActive(false);
        }

        private void InstantiateAttributeListItems()
        {
            foreach (var attribute in AttributeListItems)
            {
                var attributeListItem = Instantiate(_attributeListItem, _scrollRect.transform);
                attributeListItem.Init(attribute);
                // A ScrollBlockFixer pointing at the outer scroll rect is added only when one is
                // assigned.
                if (AttributeMainScrolRect != null)
                    attributeListItem.gameObject.AddComponent<ScrollBlockFixer>().ExternalScrollRect = AttributeMainScrolRect;
                _instantiatedAttributeListItems.Add(attributeListItem);
            }
        }

        private void SetAttributeListItemsActive(bool isActive)
        {
            foreach (var attributeListItem in _instantiatedAttributeListItems)
                attributeListItem.gameObject.SetActive(isActive);
        }

        public AttributeListItem? GetAttributeListItemFromContentType(string attributeName,string contentType)
        {
            // Returns the first created row whose attribute name and content type both match
            // exactly (case-sensitive), or null.
            return _instantiatedAttributeListItems.FirstOrDefault(
                x => x.Attribute.Attribute.Name == attributeName && x.Attribute.FilterContentType == contentType);
        }

        public void SetAttributeListItemFromName()
        {
            if (IsSearchActive)
                foreach (var attributeListItem in _instantiatedAttributeListItems)
                {
                    // Case-insensitive substring match: the search "ag" keeps a row named "Age"
                    // and hides one named "Name"; an empty search keeps every row.
                    var searchQuery = SearchString.ToLower();
                    var attributeName = attributeListItem.Attribute.Attribute.Name.ToLower();
                    attributeListItem.gameObject.SetActive(attributeName.Contains(searchQuery));
                }
            else
                foreach (var attributeListItem in _instantiatedAttributeListItems)
                    attributeListItem.gameObject.SetActive(true);
        }

        public string GetFilterSource()
        {
            // An empty title yields null, not an empty string.
            if (!string.IsNullOrEmpty(_filterSourceName.text))
                return _filterSourceName.text;

            return null; 
        }

        private void Clear()
        {
            _openScrollRect.onValueChanged.RemoveListener(PopulateScrollRect);
        }

        private void OnDestroy()
        {
            ApplicationSettings.OnSetTheme -= OnThemeChanged;

            _openScrollRect.onValueChanged.RemoveListener(PopulateScrollRect);

            // Kills tweens that target the arrow's transform so a rotation does not keep running
            // after destruction.
            if (_scrollRectImage) 
                DOTween.Kill(_scrollRectImage.transform);
        }
    }
}
