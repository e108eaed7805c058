/*
 * Keeps the filters shown for one content data type in two separate stores: legacy boolean and
 * list filters, grouped into named sub-sections, and new custom permission filters, each paired
 * with a Guid list of their content ids. InitializeFilters builds the fixed boolean filters for
 * the data type, while AddFilter and RemoveFilter register filters, hook their watchables and
 * raise the matching events. The collection's active state combines a requested flag with whether
 * the content is still loading, and each change is pushed down to the legacy filters. Settings can
 * be captured with GetCurrentSettings and reapplied with SetCurrentSettings. If no filters exist
 * yet, the settings are parked in InitialState until TrySetInitialSettings applies them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;

namespace Dorvorio.Pres.Content
{
	public class FilterCollection
	{
		/// <summary>
		/// The owning content; its DataType selects the built-in filters, and its IsLoadingContent
		/// watchable gates IsActive.
		/// </summary>
		public readonly DataTypeContent Content;
		
		public System.Action OnAnyLegacyFilterCanResetChanged;
		
		public System.Action<IEnumerable<FilterSubSection>> OnValidFilterSubSectionsChanged;
		public System.Action<FilterSubSection> OnRefreshSubSection;

		public System.Action<IFilterModel> OnFilterAddedLegacy;
		public System.Action OnAllFiltersRemovedLegacy;
		
		/// <summary>
		/// Raised only for filters whose Version is NewCustom, after they are stored; legacy
		/// filters use OnFilterAddedLegacy instead.
		/// </summary>
		public System.Action<PermissionFilterModel<bool, bool>> OnFilterAddedNew;
		public System.Action<PermissionFilterModel<bool, bool>> OnFilterRemovedNew;
		
		
		public DataType DataType => Content.DataType;
		
		public IEnumerable<IFilterModel> AllLegacy => _filtersLegacy;
		public IEnumerable<PermissionFilterModel<bool, bool>> AllNew => _filtersNew;

		public IEnumerable<Guid> IdsLegacy => _filterIdsLegacy;
		public IEnumerable<Guid> IdsNew => _filterIdsNew;

		/// <summary>
		/// Evaluated again on every access, so each call sees the current legacy list, filtered by
		/// the Type tag and then cast.
		/// </summary>
		private IEnumerable<BooleanFilterModel> BooleanFilters => _filtersLegacy
			.Where(f => f.Type == FilterType.Boolean).Cast<BooleanFilterModel>();
		private IEnumerable<ListFilterModel> ListFilters => _filtersLegacy
			.Where(f => f.Type == FilterType.List).Cast<ListFilterModel>();
		
		/// <summary>
		/// True as soon as either store holds one filter; SetCurrentSettings and
		/// TrySetInitialSettings use it to decide whether settings can be applied now or must wait.
		/// </summary>
		public bool HasFilters => _filtersLegacy.Count > 0 || _filtersNew.Count > 0;
		/// <summary>
		/// Fixed at construction from the constructor argument and never changed afterwards.
		/// </summary>
		public bool WillHaveFilters { get; }

		/// <summary>
		/// Shared instance that replaces InitialState once the parked settings have been applied.
		/// </summary>
		private static readonly ContentFilterSettings Empty = new ContentFilterSettings();
		
		/// <summary>
		/// Legacy filters and their ids are added and cleared together, so both lists stay in the
		/// same order and length.
		/// </summary>
		private readonly List<IFilterModel> _filtersLegacy = new List<IFilterModel>();
		private readonly List<Guid> _filterIdsLegacy = new List<Guid>();
		
		private readonly List<PermissionFilterModel<bool, bool>> _filtersNew = new List<PermissionFilterModel<bool, bool>>();
		private readonly List<Guid> _filterIdsNew = new List<Guid>();

		private void InvokeAnyLegacyFilterCanResetChanged() => OnAnyLegacyFilterCanResetChanged?.Invoke();
		
		
		/// <summary>
		/// The state requested by callers, kept apart from IsActive so it can be reapplied after
		/// loading ends. For example, SetActive(true) while content loads gives IsActive false;
		/// when loading stops, RefreshActive sets IsActive to true.
		/// </summary>
		private bool _isActiveSelf = true;
		public readonly BoolWatchable IsActive = new BoolWatchable(true);
		/// <summary>
		/// Recomputed whenever any legacy filter's IsLoading changes; an empty list gives false.
		/// </summary>
		private readonly BoolWatchable _isLoadingLegacy = new BoolWatchable();
		
		private readonly BoolWatchable _isLoadingNewCustom = new BoolWatchable();

		private void RefreshIsLoadingLegacy()
		{
			_isLoadingLegacy.Value = AllLegacy.Any(f => f.IsLoading);
		}
		
		private void RefreshIsLoadingNewCustom()
		{
			_isLoadingNewCustom.Value = AllNew.Any(f => f.IsLoading);
		}
		
		private bool _isInitialized;

		/// <summary>
		/// One sub-section per distinct FilterGroup ContentId, created when the first legacy filter
		/// of that group is added.
		/// </summary>
		private readonly List<FilterSubSection> _filterSubSections = new List<FilterSubSection>();
		public IEnumerable<FilterSubSection> ValidFilterSubSections => _filterSubSections.Where(s => s.IsValid);
		
		
		/// <summary>
		/// Settings waiting for filters to exist; SetCurrentSettings writes them here when
		/// HasFilters is false.
		/// </summary>
		public ContentFilterSettings InitialState;

		/// <summary>
		/// IsActive changes call RefreshFilters, so every legacy filter re-evaluates its own active
		/// state whenever the collection's state flips.
		/// </summary>
		public FilterCollection(DataTypeContent content, bool willHaveFilters)
		{
			Content = content;
			WillHaveFilters = willHaveFilters;
			
			content.IsLoadingContent.OnValueChanged += RefreshActive;
			IsActive.OnValueChanged += RefreshFilters;
		}

		/// <summary>
		/// Builds the data type's built-in boolean filters; data types without a case get none.
		/// </summary>
		public void InitializeFilters()
		{
			// Reads the two labels from the filter's Settings and wraps runFilter in a handler
			// bound to this data type and the filter's ContentId; the model receives this
			// collection's Content.
			void AddBooleanFilter(LegacyFilter filter, Action<CloudFilterHandler<BooleanToggle>, BooleanToggle> runFilter)
			{
				string trueLabel = filter.Settings["TrueLabel"].ToString();
				string falseLabel = filter.Settings["FalseLabel"].ToString();
				CloudFilterHandler<BooleanToggle> filterHandler = new CloudFilterHandler<BooleanToggle>(DataType, filter.ContentId, runFilter);
				new BooleanFilterModel(filter, filterHandler, Content, trueLabel, falseLabel);
			}

			switch (Content.DataType)
			{
				case DataType.Prospect:
					LegacyFilter prospHasDocsFilter = LegacyFilterFactory.HasDocumentsFilter("Prospect", DataType.Prospect);
					// Each lambda captures its own local filter, so running the handler sends that
					// filter's FilterQuery to FilterManager.
					AddBooleanFilter(prospHasDocsFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, prospHasDocsFilter.FilterQuery));
					break;
				case DataType.Licence:
					LegacyFilter hasRelinquishmentReport = LegacyFilterFactory.HasRelinquishmentReportFilter();
					AddBooleanFilter(hasRelinquishmentReport, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, hasRelinquishmentReport.FilterQuery));
					
					LegacyFilter hasJallatorBdBookData = LegacyFilterFactory.HasJallatorBdBookData();
					AddBooleanFilter(hasJallatorBdBookData, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, hasJallatorBdBookData.FilterQuery));
					
					LegacyFilter licHasDocsFilter = LegacyFilterFactory.HasDocumentsFilter("NpdLicence", DataType.Licence);
					AddBooleanFilter(licHasDocsFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, licHasDocsFilter.FilterQuery));
					break;
				case DataType.Field:
					LegacyFilter fieldHasProdProfilesFilter = LegacyFilterFactory.HasNodProductionProfilesFilter("NpdField", DataType.Field);
					AddBooleanFilter(fieldHasProdProfilesFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, fieldHasProdProfilesFilter.FilterQuery));
					
					LegacyFilter fieldHasJallatorProdProfileData = LegacyFilterFactory.FieldHasJallatorProdProfileData();
					AddBooleanFilter(fieldHasJallatorProdProfileData, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, fieldHasJallatorProdProfileData.FilterQuery));
					
					LegacyFilter fieldHasDocsFilter = LegacyFilterFactory.HasDocumentsFilter("NpdField", DataType.Field);
					AddBooleanFilter(fieldHasDocsFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, fieldHasDocsFilter.FilterQuery));
					break;
				case DataType.Discovery:
					LegacyFilter discHasProdProfileFilter = LegacyFilterFactory.HasNodProductionProfilesFilter("NpdDiscovery", DataType.Discovery);
					AddBooleanFilter(discHasProdProfileFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, discHasProdProfileFilter.FilterQuery));
					
					LegacyFilter discHasJallatorProdProfileData = LegacyFilterFactory.DiscoveryHasJallatorProdProfileData();
					AddBooleanFilter(discHasJallatorProdProfileData, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, discHasJallatorProdProfileData.FilterQuery));
					
					LegacyFilter discHasDocsFilter = LegacyFilterFactory.HasDocumentsFilter("NpdDiscovery", DataType.Discovery);
					AddBooleanFilter(discHasDocsFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, discHasDocsFilter.FilterQuery));
					break;
				// Wellbore content gets the largest set, ending with the has-documents filter that
				// every data type case here builds.
				case DataType.Wellbore:
					
					LegacyFilter wellHasZoneAttributesFilter = LegacyFilterFactory.WellsWithZoneAttributesFilter();
					AddBooleanFilter(wellHasZoneAttributesFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, wellHasZoneAttributesFilter.FilterQuery));
					
					LegacyFilter compositeLogFilter = LegacyFilterFactory.WellboreCompositeLogFilter();
					AddBooleanFilter(compositeLogFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, compositeLogFilter.FilterQuery));
					
					LegacyFilter porPermFilter = LegacyFilterFactory.WellborePorPermFilter();
					AddBooleanFilter(porPermFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, porPermFilter.FilterQuery));
					
					LegacyFilter cuttingsReportFilter = LegacyFilterFactory.WellboreCuttingsReportFilter();
					AddBooleanFilter(cuttingsReportFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, cuttingsReportFilter.FilterQuery));
					
					LegacyFilter cuttingsXrfFilter = LegacyFilterFactory.WellboreCuttingsXrfFilter();
					AddBooleanFilter(cuttingsXrfFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, cuttingsXrfFilter.FilterQuery));
					
					LegacyFilter cuttingsSpeccamFilter = LegacyFilterFactory.WellboreCuttingsSpeccamFilter();
					AddBooleanFilter(cuttingsSpeccamFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, cuttingsSpeccamFilter.FilterQuery));
					
					LegacyFilter cuttingsQemscanFilter = LegacyFilterFactory.WellboreCuttingsQemscanFilter();
					AddBooleanFilter(cuttingsQemscanFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, cuttingsQemscanFilter.FilterQuery));
					
					LegacyFilter cuttingsXrdFilter = LegacyFilterFactory.WellboreCuttingsXrdFilter();
					AddBooleanFilter(cuttingsXrdFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, cuttingsXrdFilter.FilterQuery));
					
					LegacyFilter cuttingsTocFilter = LegacyFilterFactory.WellboreCuttingsTocFilter();
					AddBooleanFilter(cuttingsTocFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, cuttingsTocFilter.FilterQuery));
					
					LegacyFilter cuttingsImageFilter = LegacyFilterFactory.WellboreCuttingsImageFilter();
					AddBooleanFilter(cuttingsImageFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, cuttingsImageFilter.FilterQuery));
					
					LegacyFilter belnezaFilter = LegacyFilterFactory.WellboreBelnezaFilter();
					AddBooleanFilter(belnezaFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, belnezaFilter.FilterQuery));
					
					LegacyFilter wellHasDocsFilter = LegacyFilterFactory.HasDocumentsFilter("NpdWellbore", DataType.Wellbore);
					AddBooleanFilter(wellHasDocsFilter, (h, v) => FilterManager.Instance.RunCosmosBooleanFilter(h, v, wellHasDocsFilter.FilterQuery));
					
					break;
			}
		}
		
		/// <summary>
		/// Adding a filter whose ContentId is already present does nothing, so repeated calls are
		/// harmless; OldAdvanced filters throw NotSupportedException, and unknown versions throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void AddFilter<TOptionsModel, TValue>(FilterModel<TOptionsModel, TValue> filter)
		{
			switch (filter.Version)
			{
				case FilterVersion.NewCustom:
				{
					// New custom duplicates are checked against the id list, while legacy
					// duplicates are checked against the filter list itself.
					if (_filterIdsNew.Contains(filter.ContentId)) return;

					_filtersNew.Add(filter as PermissionFilterModel<bool, bool>);
					_filterIdsNew.Add(filter.ContentId);

					// Keeps the private new-custom loading flag in step with every stored filter.
					filter.IsLoading.OnValueChanged += RefreshIsLoadingNewCustom;

					OnFilterAddedNew?.Invoke(filter as PermissionFilterModel<bool, bool>);
					
					break;
				}
				case FilterVersion.Legacy:
				{
					if (_filtersLegacy.Any(f => f.ContentId == filter.ContentId)) return;
						
					_filtersLegacy.Add(filter);
					_filterIdsLegacy.Add(filter.ContentId);
					
					// Any legacy filter's CanReset change is forwarded as one parameterless event,
					// so listeners query AllLegacy themselves.
					filter.CanReset.OnValueChanged += InvokeAnyLegacyFilterCanResetChanged;
					filter.IsLoading.OnValueChanged += RefreshIsLoadingLegacy;

					FilterSubSection subSection = null;
					// Filters without a group are stored but not placed in any sub-section.
					if (filter.HasGroup)
					{
						subSection = _filterSubSections.FirstOrDefault(s => s.Id == filter.FilterGroup.ContentId);
						if (subSection == null)
						{
							subSection = new FilterSubSection(filter.FilterGroup.Name, filter.FilterGroup.ContentId, DataType);
							_filterSubSections.Add(subSection);
							
							// Only try refresh valid filters if the status of one filter sub-section has changed to true or false.
							subSection.IsValid.OnValueChanged += () => InputHandler.Instance.CallNextFrame(() =>
							{
								// Deferred through InputHandler, so the event is raised on a later
								// frame with the valid sub-sections as they are then.
								OnValidFilterSubSectionsChanged?.Invoke(ValidFilterSubSections);
							});
						}
					}

					// We are already checking to not create if it exists so can us that in the event down to avoid double checking.
					OnFilterAddedLegacy?.Invoke(filter);

					// The sub-section receives the filter only after OnFilterAddedLegacy handlers
					// have run.
					subSection?.AddFilter(filter);
					break;
				}
				case FilterVersion.OldAdvanced:
					throw new NotSupportedException("We don't support advanced filters?");
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Only new custom filters can be removed one at a time; any other version throws
		/// ArgumentOutOfRangeException, and legacy filters are cleared in bulk by DeleteAllFilters.
		/// </summary>
		public void RemoveFilter<TOptionsModel, TValue>(FilterModel<TOptionsModel, TValue> filter)
		{
			switch (filter.Version)
			{
				case FilterVersion.NewCustom:
				{
					// Removing an id that was never added does nothing, so no events are raised
					// twice.
					if (!_filterIdsNew.Contains(filter.ContentId)) return;

					_filtersNew.Remove(filter as PermissionFilterModel<bool, bool>);
					_filterIdsNew.Remove(filter.ContentId);
					
					filter.IsLoading.OnValueChanged -= RefreshIsLoadingNewCustom;

					OnFilterRemovedNew?.Invoke(filter as PermissionFilterModel<bool, bool>);

					// Tells FilterManager the filter's id is gone after this collection's own
					// listeners have been told.
					FilterManager.Instance.OnFilterRemovedFromPanel?.Invoke(filter.ContentId);
				
					break;
				}
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Reactivates the collection and resets legacy filters only; new custom filters are reset
		/// by ResetAdvanceFilters.
		/// </summary>
		public void Reset()
		{
			SetActive(true);
			
			foreach (IFilterModel f in AllLegacy)
				f.ResetFilter();
		}

		public void ResetAdvanceFilters()
		{
			SetActive(true);
			
			foreach (PermissionFilterModel<bool, bool> f in AllNew)
				((IFilterModel)f).ResetFilter();
		}

		private void RefreshFilters()
		{
			foreach (IFilterModel f in AllLegacy)
				f.RefreshActive();
		}
		
		/// <summary>
		/// The collection can only be active while the owning content is not loading.
		/// </summary>
		private bool CanBeActive() => !Content.IsLoadingContent;

		public void RefreshActive() => SetActive(_isActiveSelf);
		/// <summary>
		/// Stores the request first, so RefreshActive can reapply it after loading ends even if
		/// IsActive is forced false now.
		/// </summary>
		public void SetActive(bool active)
		{
			_isActiveSelf = active;
			IsActive.Value = CanBeActive() && active;
		}
		
		/// <summary>
		/// Reports false through isDeleted when filter is null or the server delete fails. On
		/// success the filter is removed locally before the callback reports true.
		/// </summary>
		public void DeleteFilter(PermissionFilterModel<bool, bool> filter, Action<bool> isDeleted)
		{
			if(filter == null)
			{
				isDeleted?.Invoke(false);
				Debug.Log("Filter is null in the FilterCollection.DeleteFilter");
				return;
			}
			
			// Turns the filter off before deleting it, so its effect is cleared even if the delete
			// fails.
			if(filter.CurrentValue)
				filter.SetValue(false);

			SessionManager.Instance.WebClient.DeleteCosmosItem(filter.ContentId, ContentTypeConstants.Filter, FileNameConstants.FilterFileName, (_, res) =>
			{
				if (res.IsSuccess)
				{
					Debug.Log("Filter deleted successfully");
					RemoveFilter(filter);
					isDeleted?.Invoke(true);
				}
				else
				{
					isDeleted?.Invoke(false);
				}
			});
		}

		/// <summary>
		/// Snapshot keyed by ContentId; AddFilter's duplicate check keeps the keys unique, so
		/// ToDictionary does not throw on repeated ids. Every new filter is cast to
		/// FilterModelCustom here.
		/// </summary>
		public ContentFilterSettings GetCurrentSettings()
		{
			return new ContentFilterSettings
			{
				IsActive = _isActiveSelf, 
				BooleanSettings = BooleanFilters.ToDictionary(f => f.ContentId, f => new BooleanFilterSetting(f)),
				ListSettings = ListFilters.ToDictionary(f => f.ContentId, f => new ListFilterSetting(f)),
				AdvanceFilterSettings = _filtersNew.ToDictionary(f => f.ContentId, f => new AdvanceFilterSetting((FilterModelCustom)f))
			};
		}

		/// <summary>
		/// Applies the parked InitialState only when it has settings and filters exist. Any
		/// exception is logged with its message and rethrown.
		/// </summary>
		public void TrySetInitialSettings()
		{
			try
			{
				if(!InitialState.HasSettings || !HasFilters)
					return;

				SetCurrentSettings(InitialState);
				InitialState = Empty;
			}
			catch (Exception e)
			{
				PlatformSpecificCodeSwitcher.Log($"Stopped during TrySetInitialSettings with message: {e.Message}.", false);
				throw;
			}
		}
		
		/// <summary>
		/// Sets the current settings by updating values.
		/// </summary>
		/// <param name="settings">The new set of settings to apply. If this is a default ContentFilterSettings object, no changes will be made.</param>
		/// <returns>True if any of the settings were updated, false if no updates were performed.</returns>
		public bool SetCurrentSettings(ContentFilterSettings settings)
		{
			// Returns false both when nothing is given and when settings are only parked for
			// later. Only the active flag and legacy filter changes set wasAnyUpdated; advanced
			// filter settings are applied without affecting the result.
			if(!settings.HasSettings) return false;
			
			// If no filters exist it must have not been initialized so just set the new initial state.
			if (!HasFilters)
			{
				InitialState = settings;
				return false;
			}
			
			bool wasAnyUpdated = false;
			
			if (_isActiveSelf != settings.IsActive)
			{
				wasAnyUpdated = true;
				SetActive(settings.IsActive);
			}
			
			if(BooleanFilters != null)
			{
				foreach (var setting in settings.BooleanSettings)
				{
					// Setting entries whose id matches no current filter are skipped, and filters
					// already equal to the setting are left alone.
					var filter = BooleanFilters.FirstOrDefault(f => f.ContentId == setting.Key);
					if (filter != null && !filter.EqualsSettings(setting.Value))
					{
						wasAnyUpdated = true;
						filter.SetValue(setting.Value);
					}
				}
			}
			
			if(ListFilters != null)
			{
				foreach (var setting in settings.ListSettings)
				{
					var filter = ListFilters.FirstOrDefault(f => f.ContentId == setting.Key);
					if (filter != null && !filter.EqualsSettings(setting.Value))
					{
						wasAnyUpdated = true;
						filter.SetValue(setting.Value);
					}
				}
			}

			if(AllNew != null && settings.AdvanceFilterSettings != null && settings.AdvanceFilterSettings.Count != 0)
			{
				// Checked once before the loop. If no new filters existed, every entry goes down
				// the creation path, even after earlier entries in the same call have added
				// filters.
				bool hadNewFilters = AllNew.Any();
				foreach (var setting in settings.AdvanceFilterSettings)
				{
					if (hadNewFilters)
					{
						foreach (var filter in AllNew)
						{
							if (filter.ContentId != setting.Key) continue;
							
							// Every stored filter with the matching ContentId receives the
							// setting's value.
							filter?.SetValue(setting.Value.Value);
						}
					}
					else
					{
						// Go through the ones that you had before the panels was loaded that matches with the content and add them.
						foreach (var filterSpecs in FilterManager.Instance.CurrentAvailableFiltersSpec.Where(f => f.ContentId == setting.Key).ToList())
						{
							// Each spec whose ContentId matches becomes a FilterModelCustom for
							// this content, is registered through AddFilter, and then receives the
							// saved value.
							var filter = new FilterModelCustom(filterSpecs, Content);
							AddFilter(filter);
							filter.SetValue(setting.Value.Value);
						}
					}
				}
			}
			
			return wasAnyUpdated;
		}
		
		/// <summary>
		/// Disposes and drops every sub-section, then calls Delete on each legacy filter and clears
		/// both legacy lists. New custom filters are left in place.
		/// </summary>
		public void DeleteAllFilters()
		{
			foreach (var section in _filterSubSections)
				section.Dispose();

			_filterSubSections.Clear();
			
			// Go through all the legacy listed filter to delete them meticulously.
			foreach (var filter in AllLegacy)
				filter.Delete();
			_filtersLegacy.Clear();
			_filterIdsLegacy.Clear();
		}
	}
}
