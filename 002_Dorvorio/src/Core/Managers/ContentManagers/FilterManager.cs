/*
 * Keeps the app's filters in step across loaded data types. It fetches filter attribute
 * definitions and saved custom filter specs from a cloud item store, keeps the specs in a list,
 * and turns specs into filter models on each DataTypeContent's filter collection. Filter changes
 * go through TryInvokeFilterChange, which raises the static OnAnyFilterChange; Init hooks that
 * event so each unpaused change is written into the user preferences, and SetFilterSettings pauses
 * it while it restores saved settings. Cloud filter queries get their "$VALUE$" placeholders
 * replaced before they are sent, and the returned ids become per-filter match flags on map
 * objects, while active filters and their result counts are tracked for display. Specs whose data
 * type is not loaded yet are queued and retried when the loaded data types change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using EGIS.ObjectModels;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.API.Content;
using Dorvorio.Models.API.Filter;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.Filters;
using Dorvorio.Startup;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using FilterAttributes = Dorvorio.Shared.Models.Internal.Filters.FilterAttributes;
using Range = Dorvorio.Shared.Models.Internal.Filters.Range;

namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// Reached through Instance, which resolves the singleton through the base class GetInstance
    /// with the _instance field.
    /// </summary>
    public class FilterManager : AbstractManager
    {
        /// <summary>
        /// Raised by OnFilterSaved when a saved spec replaces one that is already in the available
        /// list.
        /// </summary>
        public Action<FilterSpecs> OnSingleFiltersUpdated;
        /// <summary>
        /// Raised when the set of tracked active filters changes: on the first ApplyFilterResult
        /// for a filter, on either reset, and on removal from the panel.
        /// </summary>
        public Action OnFilterToggled;
        /// <summary>
        /// Init subscribes RefreshActiveFilters, so invoking this with an id drops that filter from
        /// the active tracking and its result count.
        /// </summary>
        public Action<Guid> OnFilterRemovedFromPanel;

        /// <summary>
        /// Receives the whole live spec list after a load that returned content, or after a newly
        /// saved spec was appended.
        /// </summary>
        public event Action<IEnumerable<FilterSpecs>> OnAvailableNewFiltersUpdated;

        private static FilterManager _instance;
        public static FilterManager Instance => GetInstance(ref _instance);

        /// <summary>
        /// Exposes the live list, so readers see later loads and saves without asking again.
        /// </summary>
        public IEnumerable<FilterSpecs> CurrentAvailableFiltersSpec => _newFilters;
        /// <summary>
        /// Custom filter specs from the cloud; a load that returns content replaces the whole list,
        /// and saves replace or append single entries.
        /// </summary>
        private readonly List<FilterSpecs> _newFilters = new();
        /// <summary>
        /// True while a custom filter request is in flight; LoadCustomFilters queues instead of
        /// starting a second request, and SetFilterSettingsAfterLoad waits on it.
        /// </summary>
        public readonly BoolWatchable IsLoadingCustomFilters = new();

        /// <summary>
        /// Rebuilt by GotFilterAttributes from every fetched entry except "NpdInactiveLicence" and
        /// "Prospect" ones, plus one merged Prospect entry at the end.
        /// </summary>
        public List<FilterAttributes> AdvancedFilterAttributes = new();

        public event Action<List<FilterAttributes>> OnAvailableFilterAttribute;
        /// <summary>
        /// This class only ever sets it to true, when the attribute request fails.
        /// </summary>
        public readonly BoolWatchable FilterAttributeError = new (false);

        /// <summary>
        /// Static, so the handler added in Init stays attached to the type, not to one instance.
        /// </summary>
        public static Action OnAnyFilterChange;

        /// <summary>
        /// Holds the on/off value of a custom filter captured by EditFilter so RefreshFilter can
        /// restore it after the save; EditFilter clears it first, so it holds at most one entry.
        /// </summary>
        private readonly Dictionary<Guid, bool> _filterAppliedStatus = new Dictionary<Guid, bool>();
        /// <summary>
        /// While true, TryInvokeFilterChange drops events; SetFilterSettings sets it for the span
        /// of its restore coroutine.
        /// </summary>
        private bool _pauseFilterChangeInvoking;

        /// <summary>
        /// Source strings of every Prospect attribute set merged so far; never cleared, so later
        /// fetches keep earlier sources in the joined Source.
        /// </summary>
        private readonly HashSet<string> _sources = new();

        /// <summary>
        /// Fixed groups built once in Init; GetFilterGroup searches them in list order.
        /// </summary>
        private List<FilterGroup> _filterGroups;

        /// <summary>
        /// Attributes are requested before the custom filters load. Saved settings are applied
        /// once the custom filter load has finished.
        /// </summary>
        protected override void Init()
        {
            GetAdvancedFilterAttributesFromCloud();
            _filterGroups = new List<FilterGroup>();
            GetFilterGroupsLocal();
            LoadCustomFilters();
            // The settings are read now, at Init time, but only applied once the custom specs have
            // loaded, because the restore looks up specs by ContentId.
            StartCoroutine(SetFilterSettingsAfterLoad(ApplicationSettings.UserPreferences.FilterSettings));

            // Saves the full current settings, not only the changed filter, each time an unpaused
            // change is raised.
            OnAnyFilterChange += () =>
            {
                ApplicationSettings.UserPreferences.FilterSettings = GetCurrentFilterSettings();
            };

            // A spec queued by ActivateFilter is retried each time the loaded data types change.
            ContentManager.Instance.OnLoadedDataTypesUpdated += TryRefreshPendingFilters;
            OnFilterRemovedFromPanel += RefreshActiveFilters;
        }

        /// <summary>
        /// WaitWhile checks the loading flag once per frame, so the restore starts on the first
        /// frame after loading ends.
        /// </summary>
        private IEnumerator SetFilterSettingsAfterLoad(FilterSettings settings)
        {
            yield return new WaitWhile(() => IsLoadingCustomFilters.Value);
            SetFilterSettings(settings);
        }
        
        public void GetAdvancedFilterAttributesFromCloud()
        {
            // The response is handled by GotFilterAttributes.
            SessionManager.Instance.WebClient.GetAllCosmosItemsOfType("FilterAttributes", GotFilterAttributes);
        }

        /// <summary>
        /// While a restore runs, changes made by its own calls are swallowed here; the restore
        /// raises one event at its end if anything changed.
        /// </summary>
        private void TryInvokeFilterChange()
        {
            if (_pauseFilterChangeInvoking) return;
            OnAnyFilterChange?.Invoke();
        }

        public void ResetAllLegacyFilters()
        {
            // Resets the legacy filters of each loaded content; raises no change event here.
            foreach (DataTypeContent content in ContentManager.Instance.AllDataTypeContents)
            {
                content.Filters.Reset();
            }
        }

        private void ResetAllAdvanceFilters()
        {
            foreach (DataTypeContent content in ContentManager.Instance.AllDataTypeContents)
            {
                content.Filters.ResetAdvanceFilters();
            }
        }

        /// <summary>
        /// Only contents whose Filters.HasFilters is true are saved, keyed by DataType; each
        /// DataType must appear once in AllDataTypeContents, because ToDictionary throws on a
        /// repeated key.
        /// </summary>
        public FilterSettings GetCurrentFilterSettings()
        {
            return new FilterSettings()
            {
                Settings = ContentManager.Instance.AllDataTypeContents
                    .Where(c => c.Filters.HasFilters)
                    .ToDictionary(c => c.DataType, c => c.Filters.GetCurrentSettings())
            };
        }

        /// <summary>
        /// The restore that is running now; a new SetFilterSettings call stops it so two restores
        /// never interleave.
        /// </summary>
        private Coroutine _filterSettingsCoroutine;

        /// <summary>
        /// Returns something callers can yield on: a WaitForEndOfFrame when there is nothing to
        /// apply, else the restore coroutine.
        /// </summary>
        public YieldInstruction SetFilterSettings(FilterSettings settings)
        {
            // Empty settings start no restore and leave change events unpaused.
            if (!settings.HasSettings || !settings.Settings.HasAny())
            {
                return new WaitForEndOfFrame();
            }

            // Paused before the coroutine starts, so a stopped earlier restore cannot leave events
            // flowing halfway.
            _pauseFilterChangeInvoking = true;

            if (_filterSettingsCoroutine != null)
            {
                StopCoroutine(_filterSettingsCoroutine);
            }


            // Unity runs a coroutine synchronously up to its first yield, so when no data type
            // triggers a frame wait, the whole restore, unpause included, is done before this
            // returns.
            _filterSettingsCoroutine = StartCoroutine(SetFilterWithDelay());


            IEnumerator SetFilterWithDelay()
            {
                // Accumulates across data types; once any type reports a change, every later type
                // also waits a frame.
                bool invokeChange = false;
                
                foreach (DataType dataType in settings.Settings.Keys)
                {
                    // Settings for a data type that is not loaded are skipped for good; they are
                    // not queued.
                    if (!ContentManager.Instance.TryGetDataTypeContent(dataType, out DataTypeContent content))
                    {
                        continue;
                    }

                    List<FilterSpecs> availableDataFilters =
                        CurrentAvailableFiltersSpec.Where(f => f.DataType == dataType).ToList();

                    // The key comes from Keys, so this lookup always finds an entry.
                    settings.Settings.TryGetValue(dataType, out ContentFilterSettings contentFilterSettings);

                    if (!contentFilterSettings.HasSettings)
                    {
                        continue;
                    }

                    // SetCurrentSettings sits on the left so it runs every time; with invokeChange
                    // first, the short-circuit would skip it after the first change.
                    invokeChange = content.Filters.SetCurrentSettings(settings.Settings[dataType]) || invokeChange;

                    // Iterates a copy because DeactivateFilter removes entries from AllNew during
                    // the loop; every current custom filter with a known spec is removed so the
                    // saved ones replace them.
                    foreach (IFilterModel dFilterModel in new List<IFilterModel>(content.Filters.AllNew))
                    {
                        // Models whose spec is missing are logged and left in place.
                        FilterSpecs filterSpecs =
                            availableDataFilters.FirstOrDefault(f => f.ContentId == dFilterModel.ContentId);
                        if (filterSpecs == null)
                        {
                            Debug.LogError($"FilterSpec not found for setting filter in {dataType}");
                            continue;
                        }

                        DeactivateFilter(filterSpecs);
                    }

                    // Each key is a filter's ContentId and the value holds its saved on/off state.
                    foreach (var item in contentFilterSettings.AdvanceFilterSettings)
                    {
                        FilterSpecs filterSpecs =
                            availableDataFilters.FirstOrDefault(f => f.ContentId == item.Key);
                        if (filterSpecs == null)
                        {
                            Debug.LogError($"FilterSpec not found for setting filter in {dataType}");
                            continue;
                        }
                        // Guards against a second model with the same ContentId, such as one left
                        // in place above.
                        if (CheckHasFilter(content.Filters, item.Key))
                        {
                            continue;
                        }
                        // The model is added to the collection before its value is set.
                        FilterModelCustom filterModel = new FilterModelCustom(filterSpecs, content);
                        content.Filters.AddFilter<bool, bool>(filterModel);
                        filterModel.SetValue(item.Value.Value);
                    }

                    // Until something changes, data types are processed in the same frame.
                    if (!invokeChange)
                    {
                        continue;
                    }

                    // After a change, each further data type is applied on a later frame,
                    // spreading the work.
                    yield return new WaitForEndOfFrame();
                }

                // Unpausing first lets TryInvokeFilterChange raise the single change event for the
                // whole restore.
                _pauseFilterChangeInvoking = false;
                if (invokeChange)
                {
                    TryInvokeFilterChange();
                }
            }

            return _filterSettingsCoroutine;
        }

        /// <summary>
        /// True when any custom model in the collection carries the given ContentId.
        /// </summary>
        private static bool CheckHasFilter(FilterCollection filterCollection, Guid guid)
        {
            return filterCollection.AllNew.Any(x => x.ContentId == guid);
        }

        /// <summary>
        /// Builds the fixed groups from LegacyFilterFactory; the general group is added first,
        /// before the others, and the list order is the order GetFilterGroup searches.
        /// </summary>
        private void GetFilterGroupsLocal()
        {
            FilterGroup nodFilter = LegacyFilterFactory.NodFilterGroup();
            FilterGroup rwiFilter = LegacyFilterFactory.RwiFilterGroup();
            FilterGroup diskosFilter = LegacyFilterFactory.DiskosGroup();
            FilterGroup advancedGroup = LegacyFilterFactory.AdvancedGroup();
            FilterGroup belnezaGroup = LegacyFilterFactory.BELNEZAGroup();
            FilterGroup jallatorGroup = LegacyFilterFactory.JallatorGroup();
            FilterGroup customGroup = LegacyFilterFactory.CustomFilterGroup();
            FilterGroup generalGroup = LegacyFilterFactory.GeneralFilterGroup();
            _filterGroups.Add(generalGroup);
            _filterGroups.Add(nodFilter);
            _filterGroups.Add(rwiFilter);
            _filterGroups.Add(diskosFilter);
            _filterGroups.Add(advancedGroup);
            _filterGroups.Add(belnezaGroup);
            _filterGroups.Add(jallatorGroup);
            _filterGroups.Add(customGroup);
        }

        public FilterGroup GetFilterGroup(Guid id)
        {
            // Returns null when no group has the id; the first match in list order wins.
            return _filterGroups.FirstOrDefault(x => x.ContentId.Equals(id));
        }

        private void TryAddToPendingFilters(FilterSpecs filter)
        {
            // Contains uses FilterSpecs equality, which is by reference unless FilterSpecs
            // overrides Equals, so one spec object is queued at most once.
            if (_pendingToAddFilters.Contains(filter))
            {
                return;
            }
            
            _pendingToAddFilters.Add(filter);
        }

        private void TryRefreshPendingFilters()
        {
            // Iterates a copy because successful specs are removed during the loop; a failed retry
            // goes through TryAddToPendingFilters, which keeps it from being queued twice.
            foreach (FilterSpecs pendingFilter in new List<FilterSpecs>(_pendingToAddFilters))
            {
                bool filterActivated = ActivateFilter(pendingFilter);

                if (filterActivated)
                {
                    _pendingToAddFilters.Remove(pendingFilter);
                }
            }
        }

        /// <summary>
        /// Returns false and queues the spec when its data type is not loaded; otherwise creates a
        /// FilterModelCustom bound to the content, switches it on, raises a change and returns
        /// true.
        /// </summary>
        public bool ActivateFilter(FilterSpecs filter)
        {

            if (!ContentManager.Instance.TryGetDataTypeContent(filter.DataType, out DataTypeContent content))
            {
                Debug.LogError($"Can't add filter, DataTypeContent {filter.DataType} isn't loaded yet");
                TryAddToPendingFilters(filter);
                return false;
            }
            FilterModelCustom filterModel = new FilterModelCustom(filter, content);
            filterModel.SetActive(true);

            TryInvokeFilterChange();
            return true;
        }

        /// <summary>
        /// Restores the value saved by EditFilter onto the newest model with the spec's ContentId;
        /// returns quietly when no model exists.
        /// </summary>
        private void RefreshFilter(FilterSpecs filter)
        {
            if (!ContentManager.Instance.TryGetDataTypeContent(filter.DataType, out DataTypeContent content))
            {
                Debug.LogError($"Can't refresh filter, DataTypeContent {filter.DataType} isn't loaded yet");
                return;
            }

            IFilterModel f = content.Filters.AllNew.LastOrDefault(f => f.ContentId == filter.ContentId);
            
            if (f == null)
            {
                return;
            }
            
            if (f is FilterModelCustom customFilter)
            {
                if (_filterAppliedStatus.TryGetValue(f.ContentId, out var appliedStatus))
                {
                    // Runs one frame later; OnFilterSaved already deferred this call a frame, so
                    // the value comes back two frames after the save response. The saved entry is
                    // removed once used.
                    InputHandler.Instance.CallNextFrame(() =>
                    {
                        customFilter.SetValue(appliedStatus);
                        _filterAppliedStatus.Remove(filter.ContentId);
                        TryInvokeFilterChange();
                    });
                }
                else
                {
                    Debug.LogError($"RefreshFilter: Filter applied status not found. _filterAppliedStatus.Count: {_filterAppliedStatus.Count}");
                }
            }
            else
            {
                Debug.LogError($"Filter modal not found in refresh filter method");
            }
        }

        /// <summary>
        /// Finds the newest model with the spec's ContentId, switches it off first if it is on, so
        /// the off state is applied before removal, then removes it and raises a change.
        /// </summary>
        public void DeactivateFilter(FilterSpecs filter)
        {
            if (!ContentManager.Instance.TryGetDataTypeContent(filter.DataType, out DataTypeContent content))
            {
                Debug.LogError($"Can't remove filter, DataTypeContent {filter.DataType} isn't loaded yet");
                return;
            }

            PermissionFilterModel<bool, bool> filterModelToBeRemoved = content.Filters.AllNew.LastOrDefault(f => f.ContentId == filter.ContentId);
            if (filterModelToBeRemoved is FilterModelCustom fmc && fmc.CurrentValue)
            {
                fmc.SetValue(false);
            }
            content.Filters.RemoveFilter(filterModelToBeRemoved);
            TryInvokeFilterChange();
        }

        /// <summary>
        /// Checks only that a model with the id is present in AllNew, not whether it is switched
        /// on.
        /// </summary>
        public bool IsActive(FilterSpecs filter)
        {
            if (!ContentManager.Instance.TryGetDataTypeContent(filter.DataType, out DataTypeContent content))
            {
                return false;
            }

            return content.Filters.AllNew.FirstOrDefault(f => f.ContentId == filter.ContentId) != null;
        }

        /// <summary>
        /// Sends the spec as UTF-8 JSON; in the callback OnFilterSaved updates the spec list and
        /// ActivateFilter runs whatever the response.
        /// </summary>
        public void SaveAndAddFilter(FilterSpecs filter)
        {
            var filterJson = JsonConvert.SerializeObject(filter);
            byte[] data = System.Text.Encoding.UTF8.GetBytes(filterJson);
            SessionManager.Instance.WebClient.CreateAndAddToCosmos(filter.ContentId, ContentTypeConstants.Filter,
                data, FileNameConstants.FilterFileName, (req, res) =>
                {
                    OnFilterSaved(req, res, filter);
                    ActivateFilter(filter);
                });
        }

        /// <summary>
        /// Captures the filter's on/off value, removes the filter, then uploads the edited spec; on
        /// success OnFilterSaved replaces the spec and schedules RefreshFilter to restore the
        /// value. If the data type is not loaded, nothing is uploaded.
        /// </summary>
        public void EditFilter(FilterSpecs filter)
        {
            _filterAppliedStatus.Clear();
            if (!ContentManager.Instance.TryGetDataTypeContent(filter.DataType, out DataTypeContent content))
            {
                return;
            }

            if (content.Filters.AllNew.FirstOrDefault(x => x.ContentId == filter.ContentId) is FilterModelCustom fmc)
            {
                _filterAppliedStatus.TryAdd(fmc.ContentId, fmc.CurrentValue);
            }
            else
            {
                Debug.LogError($"EditFilter: Filter not found: {filter?.Name}, id {filter?.ContentId}");
            }
            
            DeactivateFilter(filter);
            var filterJson = JsonConvert.SerializeObject(filter);
            byte[] data = System.Text.Encoding.UTF8.GetBytes(filterJson);
            SessionManager.Instance.WebClient.CreateAndAddToCosmos(filter.ContentId, ContentTypeConstants.Filter,
                data, FileNameConstants.FilterFileName, (req, res) =>
                {
                    OnFilterSaved(req, res, filter);
                });
        }

        private void OnFilterSaved(HTTPRequest req, HTTPResponse res, FilterSpecs filter)
        {
            // A null response fails this pattern and counts as a failed upload.
            if (res is {IsSuccess: true})
            {
                FilterSpecs existingFilterSpec = _newFilters.FirstOrDefault(x => x.ContentId == filter.ContentId);
                if (existingFilterSpec != null)
                {
                    // Replacing in place keeps the spec's position in the list; a spec not in the
                    // list is appended and announced with the whole list.
                    int existingFilterIndex = _newFilters.IndexOf(existingFilterSpec);
                    _newFilters[existingFilterIndex] = filter;
                    OnSingleFiltersUpdated?.Invoke(filter);
                    InputHandler.Instance.CallNextFrame(() => { RefreshFilter(filter); });
                }
                else
                {
                    _newFilters.Add(filter);
                    OnAvailableNewFiltersUpdated?.Invoke(_newFilters);
                }
                Debug.Log("Filter upload success.");
            }
            else
            {
                Debug.Log("Filter upload failed. " + res?.Message + ".");
            }
        }

        /// <summary>
        /// Several calls during one load collapse into a single queued reload.
        /// </summary>
        public void LoadCustomFilters()
        {
            // The watchable is read as a bool here.
            if (IsLoadingCustomFilters)
            {
                _queuedRefreshCustomFilters = true;
                return;
            }

            _queuedRefreshCustomFilters = false;
            IsLoadingCustomFilters.Value = true;

            SessionManager.Instance.WebClient.GetAllCosmosItemsOfType("Filter", (req, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    try
                    {
                        // The body wraps the items in a result field, so it is decoded twice:
                        // first the wrapper, then result turned back into text and read as a spec
                        // array.
                        var filters =
                            JsonConvert.DeserializeObject<FilterSpecs[]>(JsonConvert
                                .DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText).result
                                .ToString());
                        // A null or empty array keeps the previous list and raises no event.
                        if (filters.HasContent())
                        {
                            _newFilters.Clear();
                            _newFilters.AddRange(filters);
                            OnAvailableNewFiltersUpdated?.Invoke(_newFilters);
                        }
                        else
                        {
                            Debug.LogError("No filters available");
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                        IsLoadingCustomFilters.Value = false;
                    }
                }
                else
                {
                    Debug.LogError("Failed loading filters. " + res.FormatMessage());
                }

                // Cleared on every path before the queued check, so the recursive call below gets
                // past the loading guard.
                IsLoadingCustomFilters.Value = false;

                if (_queuedRefreshCustomFilters)
                {
                    LoadCustomFilters();
                }
            });
        }

        private void GotFilterAttributes(HTTPRequest req, HTTPResponse res)
        {
            // Decodes the wrapped result the same way as LoadCustomFilters.
            if (res.IsNonNullAndSuccess())
            {
                var filterAttributes =
                    JsonConvert.DeserializeObject<List<FilterAttributes>>(JsonConvert
                        .DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText).result.ToString());

                // An empty list keeps the previous attributes and raises no event.
                if (filterAttributes.Any())
                {
                    AdvancedFilterAttributes.Clear();
                    foreach (var filterAttribute in filterAttributes)
                    {
                        // "NpdInactiveLicence" entries are dropped and "Prospect" entries are
                        // merged into one entry instead of being added one by one.
                        if (filterAttribute.FilterContentType != "NpdInactiveLicence" && filterAttribute.FilterContentType != "Prospect")
                        {
                            AdvancedFilterAttributes.Add(filterAttribute);
                        }
                        if (filterAttribute.FilterContentType == "Prospect")
                        {
                            MergeProspectFilterAttributes(filterAttribute);
                        }
                    }

                    // _prospectFilterAttributes is not reset between fetches, so a later response
                    // merges into the earlier merge.
                    if (_prospectFilterAttributes.Attributes.Any())
                    {
                        AdvancedFilterAttributes.Add(_prospectFilterAttributes);
                    }
                    

                    OnAvailableFilterAttribute?.Invoke(AdvancedFilterAttributes);
                }
                else
                {
                    Debug.LogError("No filter attributes available");
                }
            }
            else
            {
                FilterAttributeError.Value = true;
                Debug.LogError(res.FormatMessage());
            }
        }


        /// <summary>
        /// The first Prospect set is adopted by reference, so later merges change that fetched
        /// object itself.
        /// </summary>
        private FilterAttributes _prospectFilterAttributes = new ();
        /// <summary>
        /// Scratch list reused by each merge to collect names that are new.
        /// </summary>
        private readonly FilterAttributes _tempFilterAttributes = new ();

        /// <summary>
        /// Merges a Prospect attribute set into the combined one by attribute name: PRIMITIVE
        /// values are widened by CheckPrimitiveAttribute, JOIN entry lists are merged entry by
        /// entry, names not seen before are appended, and Source becomes every seen source joined
        /// with " / ".
        /// </summary>
        private void MergeProspectFilterAttributes(FilterAttributes incomingFilterAttributes)
        {
            _sources.Add(incomingFilterAttributes.Source);
            // Empty attributes mean nothing has been merged yet, so the incoming set is taken as
            // the start.
            if (!_prospectFilterAttributes.Attributes.Any())
            {
                _prospectFilterAttributes = incomingFilterAttributes;
                return;
            }
            
            foreach (var incomingAttribute in incomingFilterAttributes.Attributes)
            {
                foreach (var existingAttribute in _prospectFilterAttributes.Attributes)
                {
                    // Compares every incoming attribute with every existing one; the existing
                    // attribute with the same name is updated in place.
                    if (incomingAttribute.Name == existingAttribute.Name)
                    {
                        if (incomingAttribute.Operation == "PRIMITIVE")
                        {
                            CheckPrimitiveAttribute(incomingAttribute, existingAttribute);
                        }
                        else if(incomingAttribute.Operation == "JOIN")
                        {
                            // A JOIN value is an array of attribute objects; each is turned into a
                            // FilterAttribute by a JSON round trip, and entries that come out null
                            // are dropped.
                            JArray incomingJoinAttributeValue = JArray.FromObject(incomingAttribute.Value);
                            JArray existingJoinAttributeValue = JArray.FromObject(existingAttribute.Value);
                            List<FilterAttribute> joinAttributes = existingJoinAttributeValue
                                .Select(x => JsonConvert.DeserializeObject<FilterAttribute>(JsonConvert.SerializeObject(x)))
                                .Where(x => x != null).ToList();
                            
                            foreach (var incomingJoinAttribute in incomingJoinAttributeValue)
                            {
                                var deserializeFilterAttr = JsonConvert.DeserializeObject<FilterAttribute>(JsonConvert.SerializeObject(incomingJoinAttribute));
                                bool matched = false;
                                foreach(var deserializeExistingFilterAttr in joinAttributes)
                                {
                                    if (deserializeFilterAttr != null && deserializeExistingFilterAttr != null && deserializeFilterAttr.Name == deserializeExistingFilterAttr.Name)
                                    { 
                                        if (deserializeFilterAttr.Operation == "PRIMITIVE")
                                        {
                                            CheckPrimitiveAttribute(deserializeFilterAttr, deserializeExistingFilterAttr);
                                        }
                                        // A matched join entry is merged into the existing one.
                                        // Join entries that have no match by name are appended.
                                        matched = true;
                                    }
                                }

                                if (!matched && deserializeFilterAttr != null)
                                {
                                    joinAttributes.Add(deserializeFilterAttr);
                                }
                            }
                            //Replacing existing attribute with updated attribute
                            existingAttribute.Value = JArray.FromObject(joinAttributes);
                        }
                        else
                        {
                            Debug.Log("Unhandled Operation " + incomingAttribute.Operation);
                        } 
                    }
                }
            }
            
            // Names are taken after the merge loop but before any are added, so names merged above
            // are not added again. Example: existing {depth, age}, incoming {age, status}: age is
            // merged and status is appended.
            string[] existingAttributeNames = _prospectFilterAttributes.Attributes.Select(x => x.Name).ToArray();
            
            _tempFilterAttributes.Attributes.Clear();
            foreach (var incomingAttribute in incomingFilterAttributes.Attributes)
            {
                if (!existingAttributeNames.Contains(incomingAttribute.Name))
                {
                    // _tempFilterAttributes holds only the names that are new in this merge.
                    _tempFilterAttributes.Attributes.Add(incomingAttribute);
                }

            }
            
            if (_tempFilterAttributes.Attributes.Any())
            {
                _prospectFilterAttributes.Attributes.AddRange(_tempFilterAttributes.Attributes);   
            }
            
            _prospectFilterAttributes.Source = string.Join(" / ", _sources);
        }
        /// <summary>
        /// Widens the existing attribute with the new one: STRING values become the union of both
        /// arrays, while LONG and DECIMAL ranges take the smaller Min and the larger Max. Example:
        /// existing 10..50, new 5..40 gives 5..50. Ranges are left alone when either is null.
        /// </summary>
        private void CheckPrimitiveAttribute(FilterAttribute newAttr, FilterAttribute existingAttr)
        {
            switch (newAttr.ValueType)
            {
                case "STRING":
                    JArray newAttrVal = JArray.FromObject(newAttr.Value);
                    JArray existingAttrVal = JArray.FromObject(existingAttr.Value);
                    existingAttr.Value = JArray.FromObject(existingAttrVal.Union(newAttrVal));
                    break;
                case "LONG":
                    var currentAttrLongRange = newAttr.Range;
                    var mergeAttrLongRange = existingAttr.Range;
                    if (currentAttrLongRange != null && mergeAttrLongRange != null) {
                        if(Convert.ToInt64(mergeAttrLongRange.Min) > Convert.ToInt64(currentAttrLongRange.Min)){
                            existingAttr.Range.Min = newAttr.Range.Min;
                        }
                        if(Convert.ToInt64(mergeAttrLongRange.Max) < Convert.ToInt64(currentAttrLongRange.Max)){
                            existingAttr.Range.Max = newAttr.Range.Max;
                        }
                    }
                    break;
                case "DECIMAL":
                    var currentAttrRange = newAttr.Range;
                    var mergeAttrRange = existingAttr.Range;
                    if (currentAttrRange != null && mergeAttrRange != null) {
                        if(Convert.ToDecimal(mergeAttrRange.Min) > Convert.ToDecimal(currentAttrRange.Min)){
                            existingAttr.Range.Min = newAttr.Range.Min;
                        }
                        if(Convert.ToDecimal(mergeAttrRange.Max) < Convert.ToDecimal(currentAttrRange.Max)){
                            existingAttr.Range.Max = newAttr.Range.Max;
                        }
                    }
                    break;
                default:
                    Debug.Log("Unhandled Type " + newAttr.ValueType);
                    break;
            }
        }

        /// <summary>
        /// Fills each placeholder with value.True and sends the query; the handler gets the value
        /// it ran for with the ids and success flag.
        /// </summary>
        public void RunCosmosBooleanFilter(CloudFilterHandler<BooleanToggle> filterHandler, BooleanToggle value,
            QueryParameterDto[] filter)
        {
            var dynamicFilter = ReplaceDynamicBoolFilterValues(filter, value);
            SessionManager.Instance.WebClient.Filter(dynamicFilter,
                (req, res) => OnGotFilterResult(req, res,
                    (result, success) => { filterHandler.OnGotResults(value, result, success); }));
        }

        /// <summary>
        /// Queries with an "INITIAL" logical operator (any case) go to GenericFilter; all others go
        /// to Filter.
        /// </summary>
        public void RunCosmosListFilter(CloudFilterHandler<string> filterHandler, string value,
            QueryParameterDto[] filter)
        {
            var dynamicFilter = ReplaceDynamicListFilterValues(filter, value);

            if (filter.Any(x => x.LogicalOperator.Equals("INITIAL", StringComparison.CurrentCultureIgnoreCase)))
            {
                SessionManager.Instance.WebClient.GenericFilter(dynamicFilter,
                    (req, res) => OnGotFilterResult(req, res,
                        (result, success) => { filterHandler.OnGotResults(value, result, success); }));
                return;
            }
            else
            {
                SessionManager.Instance.WebClient.Filter(dynamicFilter,
                    (req, res) => OnGotFilterResult(req, res,
                        (result, success) => { filterHandler.OnGotResults(value, result, success); }));
            }
        }

        /// <summary>
        /// For an "INITIAL" query, writes the value into the first subquery of the second entry and
        /// returns the same array, changing the caller's query. Otherwise it builds a new array
        /// with "$VALUE$" replaced inside each value text, so "%$VALUE$%" with "abc" becomes
        /// "%abc%".
        /// </summary>
        private QueryParameterDto[] ReplaceDynamicListFilterValues(QueryParameterDto[] dynamicQuery, string value)
        {
            if (dynamicQuery.Any(x => x.LogicalOperator.Equals("INITIAL", StringComparison.CurrentCultureIgnoreCase)))
            {
                dynamicQuery[1].SubQuery[0].Value = value;
                return dynamicQuery;
            }

            QueryParameterDto[] dynamic = new QueryParameterDto[dynamicQuery.Length];
            for (int i = 0; i < dynamicQuery.Length; i++)
            {
                var queryFilter = dynamicQuery[i];
                var subQueryFilter = queryFilter.SubQuery;
                string queryValue = string.Empty;
                if (queryFilter.Value.ToString().Contains("$VALUE$"))
                {
                    queryValue = queryFilter.Value.ToString().Replace("$VALUE$", value);
                }
                else
                {
                    queryValue = queryFilter.Value.ToString();
                }

                dynamic[i] = new QueryParameterDto(queryFilter.LogicalOperator, queryFilter.PropertyName,
                    queryFilter.ComparisonOperator, queryValue);
            }

            return dynamic;
        }

        /// <summary>
        /// Entries whose value text contains "$VALUE$" get value.True as a typed value; the others
        /// keep their original value object.
        /// </summary>
        private QueryParameterDto[] ReplaceDynamicBoolFilterValues(QueryParameterDto[] dynamicQuery,
            BooleanToggle value)
        {
            QueryParameterDto[] dynamic = new QueryParameterDto[dynamicQuery.Length];
            for (int i = 0; i < dynamicQuery.Length; i++)
            {
                var queryFilter = dynamicQuery[i];
                var subQueryFilter = queryFilter.SubQuery;
                object queryValue;
                if (queryFilter.Value.ToString().Contains("$VALUE$"))
                {
                    queryValue = value.True;
                }
                else
                {
                    queryValue = queryFilter.Value;
                }

                dynamic[i] = new QueryParameterDto(queryFilter.LogicalOperator, queryFilter.PropertyName,
                    queryFilter.ComparisonOperator, queryValue);
            }

            return dynamic;
        }

        /// <summary>
        /// A "&gt;" entry whose value is exactly "$VALUE$" gets From and a "&lt;" one gets To, also
        /// inside subqueries. Example: From 2 and To 8 turn "&gt; $VALUE$" into 2 and "&lt;
        /// $VALUE$" into 8; other top-level values become text.
        /// </summary>
        private QueryParameterDto[] ReplaceDynamicRangeFilterValues(QueryParameterDto[] dynamicQuery,
            FloatRange value)
        {
            QueryParameterDto[] dynamic = new QueryParameterDto[dynamicQuery.Length];
            for (int i = 0; i < dynamicQuery.Length; i++)
            {
                var queryFilter = dynamicQuery[i];

                if (queryFilter.SubQuery != null)
                {
                    QueryParameterDto[] dynamicSubFilter = new QueryParameterDto[queryFilter.SubQuery.Length];
                    object subQueryValue = string.Empty;
                    for (int j = 0; j < queryFilter.SubQuery.Length; j++)
                    {
                        var subQueryFilter = queryFilter.SubQuery[j];

                        if (subQueryFilter.ComparisonOperator != null && subQueryFilter.ComparisonOperator.Equals(">") &&
                            subQueryFilter.Value.Equals("$VALUE$"))
                        {
                            subQueryValue = value.From;
                            dynamicSubFilter[j] = new QueryParameterDto(queryFilter.SubQuery[j].LogicalOperator,
                                queryFilter.SubQuery[j].PropertyName, queryFilter.SubQuery[j].ComparisonOperator,
                                subQueryValue);
                        }

                        if (subQueryFilter.ComparisonOperator != null && subQueryFilter.ComparisonOperator.Equals("<") &&
                            subQueryFilter.Value.Equals("$VALUE$"))
                        {
                            subQueryValue = value.To;
                            dynamicSubFilter[j] = new QueryParameterDto(queryFilter.SubQuery[j].LogicalOperator,
                                queryFilter.SubQuery[j].PropertyName, queryFilter.SubQuery[j].ComparisonOperator,
                                subQueryValue);
                        }
                    }

                    dynamic[i] = new QueryParameterDto(queryFilter.LogicalOperator, queryFilter.ComparisonOperator,
                        dynamicSubFilter);
                }
                else
                {
                    object queryValue = string.Empty;

                    if (queryFilter.ComparisonOperator != null && queryFilter.ComparisonOperator.Equals(">") &&
                        queryFilter.Value.Equals("$VALUE$"))
                    {
                        queryValue = value.From;
                    }
                    else if (queryFilter.ComparisonOperator != null && queryFilter.ComparisonOperator.Equals("<") &&
                             queryFilter.Value.Equals("$VALUE$"))
                    {
                        queryValue = value.To;
                    }
                    else
                    {
                        queryValue = queryFilter.Value.ToString();
                    }

                    dynamic[i] = new QueryParameterDto(queryFilter.LogicalOperator, queryFilter.PropertyName,
                        queryFilter.ComparisonOperator, queryValue);
                }
            }

            return dynamic;
        }

        /// <summary>
        /// The placeholder is replaced in the value text, which is then parsed as a JSON object, so
        /// the template must be JSON object text.
        /// </summary>
        private QueryParameterDto[] ReplaceDynamicSpatialFilterValues(QueryParameterDto[] dynamicQuery,
            NameGeoValue value)
        {
            QueryParameterDto[] dynamic = new QueryParameterDto[dynamicQuery.Length];
            for (int i = 0; i < dynamicQuery.Length; i++)
            {
                var queryFilter = dynamicQuery[i];
                var subQueryFilter = queryFilter.SubQuery;
                object queryValue;
                if (queryFilter.Value.ToString().Contains("$VALUE$"))
                {
                    queryValue = JObject.Parse(queryFilter.Value.ToString().Replace("$VALUE$", value.Value));
                }
                else
                {
                    queryValue = queryFilter.Value;
                }

                dynamic[i] = new QueryParameterDto(queryFilter.LogicalOperator, queryFilter.PropertyName,
                    queryFilter.ComparisonOperator, queryValue);
            }

            return dynamic;
        }

        /// <summary>
        /// A null or failed response passes null ids and false; otherwise the body's result ids and
        /// true.
        /// </summary>
        private void OnGotFilterResult(HTTPRequest req, HTTPResponse res, Action<Guid[], bool> result)
        {
            if (res is not {IsSuccess: true})
            {
                result(null, false);
                return;
            }

            var filterResponse = JsonConvert.DeserializeObject<GetFilterResultModel>(res.DataAsText);
            result(filterResponse.result, true);
        }

        /// <summary>
        /// An empty content type list puts every map object under the filter.
        /// </summary>
        public void ApplyFilterResult(DataType dataType, Guid filterId, Guid[] ids)
        {
            ApplyFilterResult(dataType, new List<string>(), filterId, ids);
        }

        /// <summary>
        /// Tracks the filter the first time it is applied, if a legacy or custom model has its id;
        /// the result count is stored only then, so later applies do not update it. Then sets each
        /// map object's match flag. A null id array counts as empty, so every object of a filtered
        /// type ends up unmatched.
        /// </summary>
        public void ApplyFilterResult(DataType dataType, List<string> contentTypes, Guid filterId, Guid[] ids)
        {
            ids ??= Array.Empty<Guid>();
            if (ContentManager.Instance.TryGetDataTypeContent(dataType, out DataTypeContent c))
            {
                List<IFilterModel> legacyFilterSearch =
                    c.Filters.AllLegacy.Where(x => x.ContentId == filterId).ToList();
                List<PermissionFilterModel<bool, bool>> advancedFilterSearch =
                    c.Filters.AllNew.Where(x => x.ContentId == filterId).ToList();
                if (legacyFilterSearch.Any() || advancedFilterSearch.Any())
                {
                    if (!_activeFilterDictionary.ContainsKey(filterId))
                    {
                        _activeFilterDictionary.Add(filterId, dataType);
                        _activeFilterResultCount.Add(filterId, ids.Length);
                        OnFilterToggled?.Invoke();
                    }
                }

                foreach (MapObject mapObject in c.MapObjects)
                {
                    bool isMatch = false;
                    // When content types are given, objects of other types are marked as
                    // matching so the filter leaves them alone.
                    if (contentTypes.Any() && !contentTypes.Contains(mapObject.ContentType))
                    {
                        isMatch = true;
                    }

                    // Example: ids {A}, content types {X}: an X object with id A matches, an X
                    // object with id B does not, and a Y object stays matched.
                    for (int j = 0; !isMatch && j < ids.Length; j++)
                    {
                        if (ids[j].Equals(mapObject.ContentId))
                        {
                            isMatch = true;
                            break;
                        }
                    }

                    mapObject.SetFilterMatch(filterId, isMatch);
                }

                TryInvokeFilterChange();
            }
        }

        /// <summary>
        /// Stops tracking the filter, marks every object of the data type as matching, refreshes
        /// visuals and raises both events.
        /// </summary>
        public void ResetFilter(DataType dataType, Guid filterId)
        {
            if (!ContentManager.Instance.TryGetDataTypeContent(dataType, out DataTypeContent content))
            {
                return;
            }

            var legacyFilterSearch = content.Filters.AllLegacy.Where(x => x.ContentId == filterId).ToList();
            var advancedFilterSearch = content.Filters.AllNew.Where(x => x.ContentId == filterId).ToList();
            if (legacyFilterSearch.Any() || advancedFilterSearch.Any())
            {
                if (_activeFilterDictionary.ContainsKey(filterId))
                {
                    _activeFilterDictionary.Remove(filterId);
                    _activeFilterResultCount.Remove(filterId);
                }
            }

            SetFilterMatch(content, filterId);
            TryInvokeFilterChange();
            OnFilterToggled?.Invoke();
        }

        /// <summary>
        /// Same as ResetFilter but leaves active filter tracking untouched.
        /// </summary>
        public void ResetBelnezaFilter(DataType dataType, Guid filterId)
        {
            if (!ContentManager.Instance.TryGetDataTypeContent(dataType, out DataTypeContent content))
            {
                return;
            }

            SetFilterMatch(content, filterId);
            TryInvokeFilterChange();
            OnFilterToggled?.Invoke();
        }

        /// <summary>
        /// Setting the match to true on every object removes this filter's effect on them.
        /// </summary>
        private void SetFilterMatch(DataTypeContent content, Guid filterId)
        {
            foreach (MapObject mapObject in content.MapObjects)
            {
                mapObject.SetFilterMatch(filterId, true);
                mapObject.RefreshVisualization();
            }
        }

        /// <summary>
        /// Prefers a custom model's name over a legacy one; empty when neither exists or the data
        /// type is not loaded.
        /// </summary>
        private string GetFilterName(Guid filterId, DataType dataType)
        {
            String filterName = string.Empty;
            if (!ContentManager.Instance.TryGetDataTypeContent(dataType, out DataTypeContent content))
            {
                return string.Empty;
            }

            PermissionFilterModel<bool, bool> advancedFilter =
                content.Filters.AllNew.FirstOrDefault(x => x.ContentId == filterId);
            IFilterModel legacyFilter =
                content.Filters.AllLegacy.FirstOrDefault(x => x.ContentId == filterId);
            if (advancedFilter != null)
            {
                filterName = advancedFilter.Name;
            }
            else if (legacyFilter != null)
            {
                filterName = legacyFilter.Name;
            }

            return filterName;
        }

        /// <summary>
        /// Counts tracked filters that belong to the data type.
        /// </summary>
        public int GetActiveFilterCount(DataType dataType)
        {
            return _activeFilterDictionary.Values.Where(x => x == dataType).ToList().Count;
        }

        public void ResetAllFilters()
        {
            // Custom filters are reset before legacy ones; no change event is raised here.
            ResetAllAdvanceFilters();
            ResetAllLegacyFilters();
        }

        /// <summary>
        /// Handler for OnFilterRemovedFromPanel; removing an id that is not tracked leaves both
        /// dictionaries unchanged.
        /// </summary>
        private void RefreshActiveFilters(Guid filterToBeRemovedId)
        {
            _activeFilterDictionary.Remove(filterToBeRemovedId);
            _activeFilterResultCount.Remove(filterToBeRemovedId);
            OnFilterToggled?.Invoke();
        }

        /// <summary>
        /// One entry per tracked filter; a missing count comes out as 0.
        /// </summary>
        public List<ActiveFilterInfo> GetActiveFilterInfo()
        {
            List<ActiveFilterInfo> filterInfos = new List<ActiveFilterInfo>();
            foreach (var filter in _activeFilterDictionary)
            {
                String filterName = GetFilterName(filter.Key, filter.Value);
                _activeFilterResultCount.TryGetValue(filter.Key, out int count);
                filterInfos.Add(new ActiveFilterInfo
                    {Name = filterName, ResultCount = count, DataType = filter.Value});
            }

            return filterInfos;
        }

        /// <summary>
        /// Filter id to data type for every filter ApplyFilterResult has started tracking.
        /// </summary>
        private readonly Dictionary<Guid, DataType> _activeFilterDictionary = new();
        /// <summary>
        /// Result count recorded when each filter was first tracked; kept in step with
        /// _activeFilterDictionary.
        /// </summary>
        private readonly Dictionary<Guid, int> _activeFilterResultCount = new();
        /// <summary>
        /// Specs waiting for their data type to load; filled by ActivateFilter and drained by
        /// TryRefreshPendingFilters.
        /// </summary>
        private readonly List<FilterSpecs> _pendingToAddFilters = new();
        /// <summary>
        /// Set when a load is asked for during another one; the finishing load starts one more.
        /// </summary>
        private bool _queuedRefreshCustomFilters;
    }
}
