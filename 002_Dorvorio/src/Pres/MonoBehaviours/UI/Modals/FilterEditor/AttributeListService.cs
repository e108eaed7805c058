/*
 * Builds and drives the attribute picker of the advanced filter modal. GenerateAttributeList
 * flattens the incoming FilterAttributes into deduplicated AttributeListItemModel entries, creates
 * one AttributeGroupPrefab per source name taken from the modal under the scroll rect's content,
 * then hooks the model events and the search field. Adding an attribute asks FilterRowServices for
 * a new query row and passes the current EditFilterQuery. SetEditFilterQuery replays saved queries
 * by searching those instantiated groups for a matching item and triggering its add, so it finds
 * nothing until GenerateAttributeList has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Shared.Models.Internal.Filters;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.FilterEditor
{
    public class AttributeListService
    {
        /// <summary>
        /// Created once per service instance and used as the id for the deferred offset reset in
        /// EnsureLayoutHeight.
        /// </summary>
        private readonly Guid _dirtyGuid = Guid.NewGuid();

        public AttributeListService(AdvancedFilterModal advancedFilterModal, FilterSpecs modal)
        {
            _advancedFilterModal = advancedFilterModal;
            _attributeItemScrollRect = _advancedFilterModal.AdvanceFilterContent.AttributeItemScrollRect;
            _searchInputField = _advancedFilterModal.AdvanceFilterContent.SearchInputField;
            _clearButton = _advancedFilterModal.AdvanceFilterContent.ClearButton;
            _filterRowService = _advancedFilterModal.FilterRowServices;
            _attributeGroupItem = _advancedFilterModal.AdvanceFilterContent.AttributeGroupItem;
            _filterSpec = modal;
        }

        private AttributeListItemModel[] _attributeModel;
        private ScrollRect _attributeItemScrollRect;
        private TMP_InputField _searchInputField;
        private Button _clearButton;
        private FilterRowServices _filterRowService;
        private AttributeGroupPrefab _attributeGroupItem;
        private AdvancedFilterModal _advancedFilterModal;
        private FilterSpecs _filterSpec { get; }
        private FilterQuery EditFilterQuery { get; set; }


        /// <summary>
        /// Hides the scroll rect and stops when the array has no content; otherwise builds the
        /// models, shows the search field and list, creates the groups and wires up search.
        /// </summary>
        public void GenerateAttributeList(FilterAttributes[] attr)
        {
            var hasContent = attr.HasContent();
            SetAttributeItemScrollRectActive(hasContent);

            if (!hasContent)
            {
                return;
            }

            _attributeModel = CreateAttributeModels(attr);
            ShowSearchInputFieldAndAttributeItemScrollRect();
            InstantiateAttributeListItem(_attributeModel);
            SetupSearchAndClearForAttributeList();
        }

        /// <summary>
        /// Pairs every attribute with its parent's FilterContentType and Source, then groups on
        /// that anonymous object; anonymous types compare by property values, so entries whose
        /// three values all compare equal collapse into the first one.
        /// </summary>
        private AttributeListItemModel[] CreateAttributeModels(FilterAttributes[] attributes)
        {
            var modelArray = attributes.SelectMany(item => 
                    item.Attributes.Select(f => new
                    {
                        Attribute = f,
                        FilterContentType = item.FilterContentType,
                        Source = item.Source
                    }))
                .Select(x => new
                {
                    Attribute = x.Attribute,
                    FilterContentType = x.FilterContentType,
                    Source = x.Source
                })
                .GroupBy(g => g)
                .Select(g => g.First())
                .Select(item => new AttributeListItemModel(item.Attribute, item.FilterContentType, item.Source, true)).ToArray();

            return modelArray;
        }

        private void InstantiateAttributeListItem(AttributeListItemModel[] attributeListItemModel)
        {
            UnsubscribeFromAttributeModelEvents();

            // Group names come from the modal, not from the models; a missing source list logs an
            // error and leaves the list with no groups or subscriptions.
            var sources = _advancedFilterModal.GetSource();
            if (sources == null)
            {
                Debug.LogError("No source found in InstantiateAttributeListItem");
                return;
            }

            InstantiateAttributeGroups(sources, attributeListItemModel);
            SubscribeToAttributeListItemModelEvents(attributeListItemModel);
        }

        private void InstantiateAttributeGroups(string[] source, AttributeListItemModel[] attributeListItemModel)
        {
            foreach (var filterDataSource in source)
            {
                var attributeGroupItem = UnityEngine.Object.Instantiate(_attributeGroupItem, _attributeItemScrollRect.content);
                
                // A model goes into the group whose name equals its AttributeSource. Example:
                // sources [A, B] with models from A and C give group A holding the A models, an
                // empty group B, and no place for the C models.
                var filteredAttributes = attributeListItemModel.Where(x => x.AttributeSource == filterDataSource);

                attributeGroupItem.Init(filteredAttributes.ToList(), filterDataSource);
                attributeGroupItem.AttributeMainScrolRect = _attributeItemScrollRect;
                // Opening or closing a group changes its height, so every toggle rebuilds the list
                // layout.
                attributeGroupItem.IsOpenScrollRect.OnValueChanged += RefreshAttributeLayout;
            }
        }

        /// <summary>
        /// Add creates a query row, delete goes straight to FilterRowServices, and a change in an
        /// item's parameter view rebuilds the layout the same way a group toggle does.
        /// </summary>
        private void SubscribeToAttributeListItemModelEvents(AttributeListItemModel[] attributeListItemModel)
        {
            foreach (var att in attributeListItemModel)
            {
                att.OnAdd += AttributeSelected;
                att.OnDelete += _filterRowService.DeleteQueryParent; 
                att.ViewAttributeParameter.OnValueChanged += RefreshAttributeLayout;
            }
        }

        private void UnsubscribeFromAttributeModelEvents()
        {
            if (_attributeModel == null)
            {
                return;
            }

            foreach (var att in _attributeModel)
            {
                att.OnAdd -= AttributeSelected;
                att.ViewAttributeParameter.OnValueChanged -= RefreshAttributeLayout;
                att.OnDelete -= _filterRowService.DeleteQueryParent;
            }
        }

        private void AttributeSelected(AttributeListItemModel attr)
        {
            // Each selection gets a fresh id that is stored on the model and handed to the new
            // row, so the two share one identifier even when the same attribute is added twice.
            var rowRandomId = Guid.NewGuid();
            attr.FilterRowId = rowRandomId;
            _filterRowService.CreateNewQueryRow(attr, rowRandomId, _filterSpec, EditFilterQuery);
        }

        private void RefreshAttributeLayout()
        {
            // The rebuild is queued for the next frame through InputHandler instead of running
            // inside the event that changed the content.
            InputHandler.Instance.CallNextFrame(() =>
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(_attributeItemScrollRect.content);
            });
        }

        private void SetupSearchAndClearForAttributeList()
        {
            _searchInputField.onValueChanged.AddListener(Search);
            _clearButton.onClick.AddListener(ClearSearch);
        }

        private void Search(string text)
        {
            // Whitespace-only text counts as empty: for " " the clear button hides and the groups
            // get IsSearchActive false; any other text keeps search active and shows the clear
            // button.
            var isEmpty = text.IsNullOrWhitespace();
            _clearButton?.gameObject.SetActive(!isEmpty);
            if (isEmpty)
            {
                SetFilteredLayout(text, false);
                return;
            }

            SetFilteredLayout(text);
        }

        private void ClearSearch()
        {
            // Assigning text raises the field's onValueChanged, which runs Search with empty text
            // and resets the groups.
            _searchInputField.text = "";
        }

        /// <summary>
        /// Filters the attribute items based on the search string.
        /// </summary>
        private void SetFilteredLayout(string search, bool isSearchActive = true)
        {
            // Only direct children that carry an AttributeGroupPrefab are updated; each one
            // receives the search state and text and then refreshes its items.
            foreach (Transform attributeGroupObject in _attributeItemScrollRect.content)
            {
                var group = attributeGroupObject.GetComponent<AttributeGroupPrefab>();

                if (group == null)
                {
                    continue;
                }

                group.IsSearchActive = isSearchActive;
                group.SearchString = search;
                group.SetAttributeListItemFromName();
            }

            EnsureLayoutHeight();
        }


        /// <summary>
        /// This prevents weird visual artifacts
        /// on first time initiation
        /// </summary>
        private void EnsureLayoutHeight()
        {
            // Half a second later the content's right edge is pushed out by one unit and set back
            // to zero on the next frame, so the layout sees a one-frame size change.
            InputHandler.Instance.CallTimer(.5f, () =>
            {
                var offset = new Vector2(1, 0);
                _attributeItemScrollRect.content.offsetMax = offset;

                InputHandler.Instance.CallNextFrameId(_dirtyGuid.ToString(), () => _attributeItemScrollRect.content.offsetMax = Vector2.zero);
            });
        }

        private void ShowSearchInputFieldAndAttributeItemScrollRect()
        {
            _searchInputField.gameObject.SetActive(true);
            _attributeItemScrollRect.gameObject.SetActive(true);
        }

        private void SetAttributeItemScrollRectActive(bool isActive)
        {
            _attributeItemScrollRect.gameObject.SetActive(isActive);
        }

        public void SetEditFilterQuery(List<FilterQuery> filterQueries) {
            // The update notification is raised only after every saved query has been replayed and
            // EditCustomModal has been cleared.
            ProcessFilterQueries(filterQueries);
            _filterRowService.EditCustomModal = false;
            _filterRowService.OnFilterRowParentUpdated.Invoke(_filterSpec.GetFilterQuery(false));
        }

        private void ProcessFilterQueries(List<FilterQuery> filterQueries)
        {
            // Entries whose LogicalOperator is "INITIAL" are skipped; every other entry is matched
            // against the groups.
            foreach (var parameter in filterQueries.Where(parameter => parameter.Query.LogicalOperator != "INITIAL")) {
                SetAttributeListItem(parameter);
            }
        }
        
        private void SetAttributeListItem(FilterQuery parameter)
        {
            // The query's Value holds a content type name; a null or blank value matches no group,
            // so the query is dropped.
            if (parameter.Query.Value == null || parameter.Query.Value.ToString().IsNullOrWhitespace()) {
                return;
            }

            foreach (Transform attributeGroupObject in _attributeItemScrollRect.content)
            {
                var attributeGroupPrefab = attributeGroupObject.GetComponent<AttributeGroupPrefab>();

                if (!attributeGroupPrefab.FilterContentTypes.Contains((string)parameter.Query.Value))
                {
                    continue;
                }
                
                var filterSource = attributeGroupPrefab.GetFilterSource();

                // A query without a source is applied to every group that lists the type; one with
                // a source is applied only where GetFilterSource equals it. Example: groups A and
                // B both list the type; Source null edits in both, Source "B" only in B.
                if (parameter.Source == null)
                {
                    SelectAttributeToEdit(attributeGroupPrefab, parameter);
                } else if (filterSource.Equals(parameter.Source))
                {
                    SelectAttributeToEdit(attributeGroupPrefab, parameter);
                }
            }
        }
        
        private void SelectAttributeToEdit(AttributeGroupPrefab attributeGroupPrefab, FilterQuery filterQuery)
        {
            // Opens the group first, then looks up the item by the query's PropertyName and
            // content type; if nothing matches, it logs an error and skips the query.
            attributeGroupPrefab.ToggleScrollRect(true);

            var attributeToEdit = attributeGroupPrefab.GetAttributeListItemFromContentType(
                filterQuery.Query.PropertyName, 
                filterQuery.Query.Value.ToString());
           
            if (attributeToEdit == null)
            {
                Debug.LogError("Attribute to edit is null");
                return;
            }

            attributeToEdit.Attribute.IsEditMode = true;
            // Assigned before the add is triggered so that, once the add reaches
            // AttributeSelected, CreateNewQueryRow receives this saved query; the field keeps this
            // value afterwards.
            EditFilterQuery = filterQuery;

            attributeToEdit.TriggerAddButton();
        }
    }
}
