/*
 * Creates filter-editor rows under a content transform and keeps the shared FilterSpecs model's
 * query list in step with them. CreateNewQueryRow stores the model, instantiates and initializes a
 * row, appends its query unless in edit mode, then syncs. A sync copies each child row's Params
 * into FilterQueries in child order and raises OnFilterRowParentUpdated with the model's query.
 * DeleteQueryParent depends on a model stored by an earlier CreateNewQueryRow, which Clear drops.
 */
using System;
using System.Linq;
using Dorvorio.Core.Filters;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.FilterEditor
{
	public class FilterRowServices
	{
		#region Public Properties

		public bool EditCustomModal;

		#endregion

		#region Events

		public Action<Dorvorio.Shared.Models.API.Content.SearchFilter.QueryParameterDto[]> OnFilterRowParentUpdated;

		#endregion

		#region Fields

		private readonly FilterRowInitializer _filterParameterPrefab;
		private readonly Transform _filterContent;
		private FilterSpecs _model;

		#endregion

		#region Ctors

		public FilterRowServices(FilterRowInitializer filterParameterPrefab, Transform filterContent,
			bool editCustomModal = false)
		{
			_filterParameterPrefab = filterParameterPrefab;
			_filterContent = filterContent;
			EditCustomModal = editCustomModal;
		}

		#endregion

		#region Public Methods

		public void CreateNewQueryRow(AttributeListItemModel attr, Guid filterRowId, FilterSpecs model,
			FilterQuery editFilterQuery)
		{
			_model = model;
			var filterParameterRow = InstantiateFilterRow(attr, filterRowId, editFilterQuery);
			InitializeFilterRow(filterParameterRow, attr);

			// Only edit-mode rows get the delete handler, and the edit flags are then reset so the
			// next row is built as a new one.
			if (!attr.IsEditMode) return;
			filterParameterRow.FilterParentDeleted += DeleteQueryParent;

			attr.IsEditMode = false;
			EditCustomModal = false;
		}

		public void Clear()
		{
			_model = null;
		}

		public void DeleteQueryParent(Guid filterRowId)
		{
			var filterRowParent = GetFilterRowInitializer(filterRowId);

			if (filterRowParent == null) return;

			// Matches the row's own query instance; ElementAt(0) throws when the model does not
			// hold it.
			var queryToRemove = _model.FilterQueries.Where(x =>
				ReferenceEquals(x, filterRowParent.Params)).ElementAt(0);

			_model.FilterQueries.Remove(queryToRemove);
			UnityEngine.Object.Destroy(filterRowParent.gameObject);
			// Listeners receive the model's query as it stands after the removal.
			OnFilterRowParentUpdated?.Invoke(_model.GetFilterQuery(false));
		}

		#endregion

		#region Private Methods

		private FilterRowInitializer InstantiateFilterRow(AttributeListItemModel attr, Guid filterRowId,
			FilterQuery editFilterQuery)
		{
			var filterParameterRow =
				UnityEngine.Object.Instantiate(_filterParameterPrefab, _filterContent);

			if (attr.IsEditMode)
			{
				if (editFilterQuery == null)
				{
					Debug.LogError("Edit filter query is null in filter row services");
					// Without an edit query the row falls back to the same initialization as a new
					// row.
					filterParameterRow.Init(attr.Attribute, true, filterRowId, attr.AttributeSource);
					return filterParameterRow;
				}

				filterParameterRow.Init(attr.Attribute, editFilterQuery, filterRowId, attr.AttributeSource);
				return filterParameterRow;
			}
			else
			{
				filterParameterRow.Init(attr.Attribute, true, filterRowId, attr.AttributeSource);
				return filterParameterRow;
			}
		}

		private void InitializeFilterRow(FilterRowInitializer row, AttributeListItemModel attr)
		{
			// Unsubscribing first stops the handler from being attached twice to one row.
			row.FilterRowParentUpdated -= FilterRowInitializerUpdated;
			row.Params.Query.Value = attr.FilterContentType;

			// An edit-mode row's query is not appended; the sync below places it by position
			// instead.
			if (!attr.IsEditMode) _model.FilterQueries.Add(row.Params);

			FilterRowInitializerUpdated();
			row.FilterRowParentUpdated += FilterRowInitializerUpdated;
		}

		private FilterRowInitializer GetFilterRowInitializer(Guid filterRowId)
		{
			if (_filterContent.childCount == 0) return null;

			return _filterContent.GetComponentsInChildren<FilterRowInitializer>().FirstOrDefault(x =>
				x.FilterRowId == filterRowId);
		}

		private void FilterRowInitializerUpdated()
		{
			// Writes start at index 1, so slot 0 is never overwritten: with three child rows,
			// indices 1, 2 and 3 are assigned, and the list must already reach each of them.
			const int startingInxed = 1;
			var filterQueryIndex = startingInxed;

			if (_filterContent.transform.childCount == 0) return;

			foreach (var child in _filterContent.transform.Children())
			{
				var row = child.transform.GetComponent<FilterRowInitializer>();
				// Each child is expected to carry a FilterRowInitializer, whose source is stamped
				// onto its query before storing.
				row.Params.Source = row.AttributeSource;
				_model.FilterQueries[filterQueryIndex] = row.Params;

				filterQueryIndex++;
			}

			OnFilterRowParentUpdated?.Invoke(_model.GetFilterQuery(false));
		}

		#endregion
	}
}
