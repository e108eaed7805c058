/*
 * Builds the advanced filters panel. It shows one CustomFilterPrefab row for each filter of every
 * data type content that has map objects and filters, and keeps those rows in step with
 * ContentManager. InitPanel must run first: it creates the content and links the show/hide versus
 * highlight/fade radio group to the HighlightFadeMapObjects preference in both directions. It also
 * subscribes to content and filter events. AddCustomFilter creates rows and RemoveCustomFilter
 * destroys them, and both share the _currentAddedFilters map.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.FilterEditor;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel.FilterControllers;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Popups.Filters;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.CustomFilterPanel
{
	public class CustomFilterPanel : UiPanel
	{
		protected override string InitialPanelName => "Advanced filters";
		public override UiManager.UiSectionRef SectionRef => UiManager.UiSectionRef.CustomFilter;
		public override bool DestroyOnClose => false;
		protected override RectTransform ClosingTarget => UiBlock.MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Windows");

		/// <summary>
		/// Maps each filter model to its row, so that RemoveCustomFilter can find and destroy the
		/// matching game object.
		/// </summary>
		private readonly Dictionary<IFilterModel, CustomFilterPrefab> _currentAddedFilters = new();
		/// <summary>
		/// Holds the contents whose filter events this panel is subscribed to; the activate-all and
		/// deactivate-all buttons walk this list.
		/// </summary>
		private readonly List<DataTypeContent> _registeredDataTypeContents = new();
		protected override bool AllShaderChannels { get; } = true;
		private RectTransform _panelOptionsContainer;
		private CustomFilterPanelContent _content;
		private bool _skippedUnloadedDatatype;
		public override IndividualLayoutSetting SavedIndividualOpenSetting =>
			ApplicationSettings.UserPreferences.MainPanelsIndividualLayoutSettings.Filters;

		protected override void SaveMainPanelOpenSetting()
		{
			ApplicationSettings.UserPreferences.MainPanelsIndividualLayoutSettings.Filters = GetIndividualLayoutSetting();
		}

		private CustomFiltersOverviewPopup FilterOverviewPopup => UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<CustomFiltersOverviewPopup>();

		public override UiPanel InitPanel()
		{
			_content = Instantiate(UiManager.Instance.UiContainer.Panels.CustomFilterPanelContentPrefab);
			InitUiPanel(_content.RectTr());
			// Radio index 0 is the show/hide button and index 1 the highlight/fade button, so a
			// true HighlightFadeMapObjects preference selects index 1.
			_content.FilterVisualizationRadioGroup.Init(
				new[] { _content.ShowHideButton, _content.HighlightFadeButton }, null,
				ApplicationSettings.UserPreferences.HighlightFadeMapObjects ? 1 : 0
			);
			// Keeps the radio group in step when the preference is changed elsewhere;
			// UpdateHighlightSettings carries changes the other way.
			ApplicationSettings.UserPreferences._wHighlightFadeMapObjects.OnValueChanged += () =>
			{
				_content.FilterVisualizationRadioGroup.Value = ApplicationSettings.UserPreferences.HighlightFadeMapObjects ? 1 : 0;
			};
			_content.FilterVisualizationRadioGroup.OnValueChanged += UpdateHighlightSettings;
			OnOpen += TryRefreshPanel;
			ContentManager.Instance.OnLoadedDataTypesUpdated += SyncDataTypeContentFilters;
			ContentManager.Instance.OnAnyDataTypeContentHasMapObjectsChanged += SyncDataTypeContentFilters;
			OnSetTheme += SetTheme;
			SetTheme(ApplicationSettings.Theme.UiStyle);
			FilterOverviewPopup.AddTrigger(_content.ViewFiltersButton.EnsureComponent<EventTrigger>(), OnOpenFilterOverviewPopup);
			// Runs an initial sync so that rows exist before the panel first opens;
			// TryRefreshPanel repeats the sync on each open.
			SyncDataTypeContentFilters();
			_content.ActivateAllFilterButton.onClick.AddListener(() =>
			{
				// With no registered contents there are no filters to change, so the click does
				// nothing.
				if(_registeredDataTypeContents.Count == 0)
				{
					return;
				}
				// Sets every filter of every registered content to true; the null-conditional call
				// skips null entries.
				foreach (FilterModel<bool, bool> filter in _registeredDataTypeContents.SelectMany(content => content.Filters.AllNew)
					.Select(filter => filter))
				{
					filter?.SetValue(true);
				}
			});
			_content.DeactivateAllFilterButton.onClick.AddListener(() =>
			{
				if (_registeredDataTypeContents.Count == 0) { return; }
				foreach (FilterModel<bool, bool> filter in _registeredDataTypeContents.SelectMany(content => content.Filters.AllNew)
				 .Select(filter => filter))
				{
					filter?.SetValue(false);
				}
			});
			FilterOverviewPopup.Init();
			return this;
		}

		private void SetTheme(IUiStyle style)
		{
			_content.SetTheme(style);
		}

		private void SyncDataTypeContentFilters()
		{
			// Only contents with map objects and at least one filter take part. The first callback
			// subscribes to a content's filter events, builds a row for each existing filter and
			// records the content. The second callback undoes the same steps, so unsubscribing
			// goes together with removing that content's rows.
			ContentManager.Instance.AllDataTypeContents.Where(item => item.HasMapObjects && item.Filters.HasFilters).SyncCollection(_registeredDataTypeContents, content =>
			{
				content.Filters.OnFilterAddedNew += AddCustomFilter;
				content.Filters.OnFilterRemovedNew += RemoveCustomFilter;
				foreach (var filter in content.Filters.AllNew)
				{
					AddCustomFilter(filter);
				}
				_registeredDataTypeContents.Add(content);
			}, content =>
			{
				content.Filters.OnFilterAddedNew -= AddCustomFilter;
				content.Filters.OnFilterRemovedNew -= RemoveCustomFilter;
				foreach (var filter in content.Filters.AllNew)
				{
					RemoveCustomFilter(filter);
				}
				_registeredDataTypeContents.Remove(content);
			});
		}

		private void RemoveCustomFilter(IFilterModel filter)
		{
			if (_currentAddedFilters.TryGetValue(filter, out var customFilter))
			{
				Destroy(customFilter.gameObject);
				_currentAddedFilters.Remove(filter);
				return;
			}
			// Reached when no row was recorded for the filter, for example when the same filter is
			// removed a second time.
			Debug.LogError($"Custom filter {filter.Name} not found in filter collection controller!");
		}

		private void AddCustomFilter(PermissionFilterModel<bool, bool> filter)
		{
			// The row is parented under the scroll view's content, so it appears in the panel's
			// scrolling list.
			CustomFilterPrefab newFilterPrefab = Instantiate(UiManager.Instance.UiContainer.Panels.CustomFilterPrefab,
				_content.ScrollRect.content);
			newFilterPrefab.Init(filter);
			// Leaves an existing entry for the same filter unchanged.
			_currentAddedFilters.TryAdd(filter, newFilterPrefab);
		}

		private void OnOpenFilterOverviewPopup()
		{
			FilterOverviewPopup.Init();
		}

		private void TryRefreshPanel()
		{
			SyncDataTypeContentFilters();
		}

		private void UpdateHighlightSettings(int value)
		{
			// Index 0 maps to false and any other index to true; for example, choosing the
			// highlight/fade button (index 1) sets the preference to true.
			ApplicationSettings.UserPreferences.HighlightFadeMapObjects = value != 0;
		}
	}
}
