/*
 * Loads zone attribute data for the selected wellbores and turns it into chart series, with extra
 * prospect depth values used to fill reservoir inputs. InitData reads the selection and requests
 * the zone cases. It picks a case, keeping the previous one when it is still offered, and hands
 * that case to CheckData. CheckData chains two requests: first the plottable attributes, then the
 * per-well values for every attribute. It stores the values in _filterResult and rebuilds the zone
 * and wellbore toggles. GetMapobjectGraphData later reads _filterResult through DeserializeData,
 * producing one series per enabled zone. Every request raises _pendingApiCallCount and every
 * callback lowers it through OnApiCallCompleted, so the loading bar hides only when no request is
 * outstanding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BestHTTP;
using E2C;
using static E2C.E2ChartData;
using Dorvorio.Core.Managers.AppManagers;
using static Dorvorio.Core.Managers.AppManagers.UiManager;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.Generic.Plotting;
using Dorvorio.Shared.Models.Generic.ZoneAttributes;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.NOD.Prospect;
using Dorvorio.Startup;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vector2 = UnityEngine.Vector2;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.GraphPanel
{
    public class GraphPanel : BaseGraphPanel
    {
        /// <summary>
        /// Latest per-well zone attribute response, sorted by ReferenceContentName once received;
        /// DeserializeData reads its result array each time graphs are built.
        /// </summary>
        private GetZoneAttributesForContentModel _filterResult;
        /// <summary>
        /// Distinct zone names across all returned wells, sorted, which become the zone toggles of
        /// the right panel.
        /// </summary>
        private List<string> _zoneNames = new();
        /// <summary>
        /// Prospect depth values keyed by ReferenceContentId; InitData clears it before each new
        /// prospect request.
        /// </summary>
        private Dictionary<string, ProspectValues> _prospectValues = new();
        /// <summary>
        /// Prospect content ids in the order they were added, so prospect dropdown index n maps to
        /// entry n-1, with index 0 treated as no prospect.
        /// </summary>
        private List<string> _dropdownContentIds;
        /// <summary>
        /// Requests started but not yet answered; the loading bar hides only once this reaches zero
        /// or below.
        /// </summary>
        private int _pendingApiCallCount;


        protected override string InitialPanelName => "Zone attributes plot";
        protected override bool AllShaderChannels => true;
        protected override Vector2 PreferredSize => new(600, 300);

        public override Vector2 MinimumSize => new(305, 200);
        public override bool DestroyOnClose => false;
        public override UiManager.UiSectionRef SectionRef => UiManager.UiSectionRef.Graph;

        protected override RectTransform ClosingTarget => UiBlock.MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Windows");

        /// <summary>
        /// Read from the same ZoneAttribute slot of the user preferences that
        /// SaveMainPanelOpenSetting writes back to.
        /// </summary>
        public override IndividualLayoutSetting SavedIndividualOpenSetting =>
            ApplicationSettings.UserPreferences.MainPanelsIndividualLayoutSettings.ZoneAttribute;

        protected override void SaveMainPanelOpenSetting()
        {
            ApplicationSettings.UserPreferences.MainPanelsIndividualLayoutSettings.ZoneAttribute =
                GetIndividualLayoutSetting();
        }


        /// <summary>
        /// Shows the parent object of the zone case dropdown so the case choice is visible in this
        /// panel.
        /// </summary>
        private void Start()
        {
            RightPanel.ZoneCaseDropdown.transform.parent.gameObject.SetActive(true);
        }

        /// <summary>
        /// Entry point for a new set of map objects; restartToggles true rebuilds the zone toggles
        /// from scratch, while false only updates them, which keeps user toggle states on refresh.
        /// </summary>
        public void InitData(IEnumerable<IMapObjectIdentifier> mapObjectIdentifiers, bool restartToggles = true)
        {
            // Prospects come from the live map selection rather than from mapObjectIdentifiers,
            // and are identified by ReferenceContentId.
            var prospectsSelected = SelectionManager.Instance.SelectedMapObjects
                .Where(identifier => identifier.DataType == DataType.Prospect).Select(m => m.ReferenceContentId)
                .ToList();

            // The count restarts here so it covers only the requests this call starts.
            _prospectValues.Clear();
            _pendingApiCallCount = 0;

            if (prospectsSelected.Count > 0)
            {
                GetProspectValues(prospectsSelected);
            }
            else
            {
                // With no prospects selected, the prospect options are cleared by passing null.
                RightPanel.SetProspectOptions(null);
            }

            UpdateButton(LeftPanel.SetSelectionButton, "Replace selection", false);

            // A new list is built from the argument, so later edits to
            // SelectedMapObjectIdentifiers leave the caller's sequence alone.
            SelectedMapObjectIdentifiers = new List<IMapObjectIdentifier>(mapObjectIdentifiers);

            var contentIds = new List<Guid>();
            foreach (var mapObjectIdentifier in SelectedMapObjectIdentifiers)
            {
                contentIds.Add(mapObjectIdentifier.ContentId);
            }

            // No content ids: if GetProspectValues has just started a request the count is 1, so
            // the bar stays until that request answers.
            if (contentIds.Count == 0)
            {
                if (_pendingApiCallCount <= 0)
                {
                    Content.ShowLoadingBar(false);
                }

                // An empty result lets DeserializeData loop over nothing, so refreshed graphs come
                // out empty.
                _filterResult.result = Array.Empty<ZoneAttributesDto>();
                DestroyGraphs();
                RefreshGraphs();
                return;
            }

            ManageMapObjectsSubscription();


            //GET NON-GENERIC ZONE 
            Content.ShowLoadingBar(true);
            _pendingApiCallCount++;
            var sessionManager = SessionManager.Instance;
            // The callback always ends with OnApiCallCompleted, so this increment is balanced on
            // both the success and the failure path.
            sessionManager.WebClient.GetZoneCaseValuesForWells(contentIds, (_, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    // The old case text is read before ClearOptions so the choice survives a
                    // refresh; for example, old "Base" with new list [Alpha, Base] selects index
                    // 1.
                    var oldCase = string.Empty;
                    if (RightPanel.ZoneCaseDropdown.options.Count != 0)
                    {
                        oldCase = RightPanel.ZoneCaseDropdown.options[RightPanel.ZoneCaseDropdown.value].text;
                    }

                    RightPanel.ZoneCaseDropdown.ClearOptions();
                    // Cases are taken from the "result" array as strings and sorted before being
                    // shown.
                    var filterResult = JObject.Parse(res.DataAsText)["result"].ToObject<List<string>>();
                    filterResult = filterResult.OrderBy(x => x).ToList();
                    // The pending call is completed before this return, so the loading bar can
                    // hide.
                    if (filterResult.Count == 0)
                    {
                        NoZoneAttributesFoundInCloud(true);
                        OnApiCallCompleted();
                        return;
                    }

                    RightPanel.ZoneCaseDropdown.AddOptions(filterResult);
                    if (filterResult.Contains(oldCase))
                    {
                        RightPanel.ZoneCaseDropdown.value = filterResult.IndexOf(oldCase);
                    }
                    else
                    {
                        RightPanel.ZoneCaseDropdown.value = 0;
                    }

                    // CheckData raises the pending count before the OnApiCallCompleted below
                    // lowers it, so the bar stays visible while the attribute requests run.
                    CheckData(RightPanel.ZoneCaseDropdown.options[RightPanel.ZoneCaseDropdown.value].text,
                        restartToggles);
                }
                else
                {
                    Debug.LogWarning("Request failed for zone cases: " + res.DataAsText);
                    NoZoneAttributesFoundInCloud(true);
                }

                OnApiCallCompleted();
            });
        }

        /// <summary>
        /// Fetches the attribute list and then the data for the chosen zone case, rebuilding
        /// toggles and graphs; runs whenever a case is chosen or the selection is reloaded.
        /// </summary>
        protected override void CheckData(string zoneCase, bool restartToggles = true)
        {
            var contentIds = new List<Guid>();
            foreach (var mapObjectIdentifier in SelectedMapObjectIdentifiers)
            {
                contentIds.Add(mapObjectIdentifier.ContentId);
            }

            // Orders the selection by name, so the wellbore toggles built later follow the same
            // order as the sorted result.
            SelectedMapObjectIdentifiers.SortAlphabetically(m => m.ReferenceContentName);
            //GET POSSIBLE ATTRS START
            Content.ShowLoadingBar(true);
            Content.DefaultText.gameObject.SetActive(false);
            _pendingApiCallCount++;
            SessionManager.Instance.WebClient.GetAllPossibleZoneAttributeValues((_, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    // Every plottable attribute the server offers is kept except those with P10 or
                    // P90 units.
                    var potentialAttributes =
                        JObject.Parse(res.DataAsText)["result"].ToObject<List<PlottableZoneAttributeValue>>();
                    PossibleAttributes.Clear();
                    foreach (var scenePlottingAttribute in potentialAttributes)
                    {
                        var unit = scenePlottingAttribute.AttributeUnit;
                        if (unit != ZoneUnitType.P10 && unit != ZoneUnitType.P90)
                        {
                            PossibleAttributes.Add(scenePlottingAttribute);
                        }
                    }

                    // "Av Depth" is not a server attribute; DeserializeAttributeValue computes it
                    // from each zone's Top and Bottom.
                    PossibleAttributes.Add(new PlottableZoneAttributeValue("Av Depth", 0, ZoneUnitType.Undefined));

                    // The new-graph control is rebuilt with the filtered attribute list and calls
                    // OnGraphAdded when a graph is created.
                    Content.CreateNewGraph.Init(PossibleAttributes, OnGraphAdded);

                    //GET NON-GENERIC ZONE START
                    _pendingApiCallCount++;
                    var sessionManager = SessionManager.Instance;
                    // Values for every possible attribute, including "Av Depth", are requested at
                    // once, so switching axes later needs no new request.
                    sessionManager.WebClient.GetZoneAttributeDataForWells
                    (
                        contentIds, zoneCase, PossibleAttributes.Select(x => x.AttributeName).ToList(),
                        (_, res2) =>
                        {
                            // Graphs and zone names are dropped before success is checked, so a
                            // failed request leaves the panel without graphs.
                            DestroyGraphs();
                            _zoneNames.Clear();
                            if (res2.IsNonNullAndSuccess())
                            {
                                var filterResult =
                                    JsonConvert.DeserializeObject<
                                        GetZoneAttributesForContentModel>(res2.DataAsText);
                                // The count is now 2 from both nested requests; each callback
                                // lowers it once.
                                _filterResult = filterResult;
                                // An empty result completes the pending call before it returns,
                                // so the count is decreased for this call.
                                if (_filterResult.result.Length == 0)
                                {
                                    NoZoneAttributesFoundInCloud(true);
                                    OnApiCallCompleted();
                                    return;
                                }

                                // Sorting by reference name keeps categories and wellbore toggles
                                // in the same order.
                                var unordered = _filterResult.result.ToList();
                                unordered.SortAlphabetically(dto => dto.ReferenceContentName);
                                var sorted = unordered.ToArray();
                                _filterResult.result = sorted.ToArray();

                                // Zone names are collected across all wells without duplicates; a
                                // zone present in any well gets a toggle.
                                foreach (var containers in _filterResult.result)
                                {
                                    foreach (var zoneAttribute in containers.ZoneAttributeValues.Where(
                                                 zoneAttribute => !_zoneNames.Contains(zoneAttribute.ZoneName)))
                                    {
                                        _zoneNames.Add(zoneAttribute.ZoneName);
                                    }
                                }

                                _zoneNames = _zoneNames.OrderBy(x => x).ToList();
                                if (restartToggles)
                                {
                                    AddUnitsToToggleList(_zoneNames);
                                }
                                else
                                {
                                    // With restartToggles false, every zone is passed as enabled
                                    // to UpdateToggles instead of clearing the group.
                                    var toggleGroupData = _zoneNames.Select(zoneName =>
                                            new WellZoneToggleGroup.ToggleGroupData(zoneName, true))
                                        .ToList();
                                    RightPanel.ToggleGroup.UpdateToggles(toggleGroupData, false);
                                }

                                // A selected wellbore with no returned data gets its toggle flag
                                // set to false; ids are compared as strings.
                                var validContentIds =
                                    new HashSet<string>(_filterResult.result.Select(dto => dto.ReferenceContentId));
                                var wellboreToggleGroupData = SelectedMapObjectIdentifiers
                                    .Select(mapObjectIdentifier =>
                                        new WellZoneToggleGroup.ToggleGroupData(mapObjectIdentifier.NameRef,
                                            validContentIds.Contains(
                                                mapObjectIdentifier.ReferenceContentId.ToString()),
                                            mapObjectIdentifier.Sprite, mapObjectIdentifier.Reference)).ToList();
                                LeftPanel.MapobjectsToggleGroup.UpdateToggles(wellboreToggleGroupData, false);
                                AddWellboresToToggleList(wellboreToggleGroupData);

                                Content.GraphsNormalSizeParent.gameObject.SetActive(true);
                                NoZoneAttributesFoundInCloud(false);
                                RefreshGraphs();
                                AdjustGraphsSize(true);
                                // AdjustGraphsSize runs with true now and again with false on the
                                // next frame, scheduled through InputHandler.
                                InputHandler.Instance.CallNextFrame(() => { AdjustGraphsSize(false); });
                            }
                            else
                            {
                                Debug.LogError(string.Concat("Request failed for zone attributes"));
                            }

                            // Balances the zone data request; the call below balances the
                            // attribute list request.
                            OnApiCallCompleted();
                        });
                }
                else
                {
                    Debug.LogError(string.Concat("Request failed for zone attributes"));
                }

                OnApiCallCompleted();
            });
        }


        /// <summary>
        /// Returns null when no zone toggle is enabled, otherwise one DeserializeData pass per
        /// enabled zone. Only the first x and y attributes are used. Plot charts fill Series and
        /// other types fill ScatterSeries. Categories are shared across passes, so each well name
        /// is added once.
        /// </summary>
        public override ZonesGraphData GetMapobjectGraphData(
            (string[] xAttributes, string[] yAttributes, E2Chart.ChartType chartType) attributeAndGraphType)
        {
            var zonesGraphData = new ZonesGraphData();
            var enabledToggleLabels = RightPanel.ToggleGroup.GetEnabledToggleLabels();


            if (enabledToggleLabels.Count == 0)
            {
                return null;
            }

            foreach (var toggle in enabledToggleLabels)
            {
                // Fresh per zone; DeserializeData fills them only in two-attribute mode and checks
                // their counts to decide whether to keep the series.
                var xValues = new List<float>();
                var yValues = new List<float>();

                DeserializeData(new WellboreDataParameters
                {
                    XAttribute = attributeAndGraphType.xAttributes[0],
                    YAttribute = attributeAndGraphType.yAttributes[0],
                    Categories = zonesGraphData.Categories,
                    XValues = xValues,
                    YValues = yValues,
                    Series = attributeAndGraphType.chartType == E2Chart.ChartType.Plot
                        ? zonesGraphData.Series
                        : zonesGraphData.ScatterSeries,
                    ZoneName = toggle
                });
            }


            return zonesGraphData;
        }

        /// <summary>
        /// Rebuilds the zone toggles with every unit enabled, clearing any earlier states.
        /// </summary>
        private void AddUnitsToToggleList(List<string> units)
        {
            RightPanel.ToggleGroup.Clear();
            var toggleGroupData = new List<WellZoneToggleGroup.ToggleGroupData>();

            foreach (var unit in units)
            {
                toggleGroupData.Add(new WellZoneToggleGroup.ToggleGroupData(unit, true));
            }

            RightPanel.ToggleGroup.Init(toggleGroupData, false);
        }

        /// <summary>
        /// Clears the left wellbore toggles and initialises them from the given data.
        /// </summary>
        private void AddWellboresToToggleList(List<WellZoneToggleGroup.ToggleGroupData> toggleGroupData)
        {
            LeftPanel.MapobjectsToggleGroup.Clear();
            LeftPanel.MapobjectsToggleGroup.Init(toggleGroupData);
        }

        /// <summary>
        /// Replaces the shown wells with the wellbores of the current map selection and reloads,
        /// keeping zone toggle states through restartToggles false.
        /// </summary>
        protected override void UpdateSelection()
        {
            LeftPanel.SetSelectionButton.interactable = false;
            LeftPanel.SetSelectionButton.GetComponentInChildren<TMP_Text>().text = "Replace selection";
            // Replace keeps only the wellbores from the map selection. Prospects
            // are read separately in InitData.
            SelectedMapObjectIdentifiers = SelectionManager.Instance.SelectedMapObjects
                .Where(identifier => identifier.DataType == DataType.Wellbore).ToList();

            var toggleGroupData = new List<WellZoneToggleGroup.ToggleGroupData>();
            foreach (var mapObjectIdentifier in SelectedMapObjectIdentifiers)
            {
                toggleGroupData.Add(new WellZoneToggleGroup.ToggleGroupData(mapObjectIdentifier.NameRef, true,
                    mapObjectIdentifier.Sprite, mapObjectIdentifier.Reference));
            }

            AddWellboresToToggleList(toggleGroupData);
            InitData(SelectedMapObjectIdentifiers, false);
        }

        /// <summary>
        /// Appends newly selected wellbores to the shown ones and reloads with zone toggle states
        /// kept.
        /// </summary>
        protected override void AddSelection()
        {
            LeftPanel.AddSelectionButton.interactable = false;
            LeftPanel.AddSelectionButton.GetComponentInChildren<TMP_Text>().text = "Add selection";

            // Only wellbores not yet shown are appended, matched by ContentId.
            // Existing wells keep their order.
            var enabledContentIds = SelectionManager.Instance.SelectedMapObjects
                .Where(identifier => identifier.DataType == DataType.Wellbore).Select(identifier => identifier.ContentId)
                .Except(SelectedMapObjectIdentifiers.Select(x => x.ContentId));

            foreach (var contentId in enabledContentIds)
            {
                // First takes the first selected object with that ContentId; each pass builds a
                // new list with Append and ToList.
                SelectedMapObjectIdentifiers = SelectedMapObjectIdentifiers.Append(SelectionManager.Instance
                    .SelectedMapObjects.First(x => x.ContentId == contentId)).ToList();
            }


            var toggleGroupData = SelectedMapObjectIdentifiers.Select(mapObjectIdentifier =>
                    new WellZoneToggleGroup.ToggleGroupData(mapObjectIdentifier.NameRef, true,
                        mapObjectIdentifier.Sprite, mapObjectIdentifier.Reference))
                .ToList();
            AddWellboresToToggleList(toggleGroupData);
            InitData(SelectedMapObjectIdentifiers, false);
        }

        /// <summary>
        /// Keeps the two selection buttons' labels and enabled state in step with the map
        /// selection; does nothing before Content exists.
        /// </summary>
        protected override void OnSelectionChanged()
        {
            if (Content == null) return;

            if (!SelectionManager.Instance.SelectedMapObjects.Any())
            {
                UpdateButton(LeftPanel.SetSelectionButton, "Replace selection", false);
                UpdateButton(LeftPanel.AddSelectionButton, "Add selection", false);
                return;
            }

            var selectedIds = SelectionManager.Instance.SelectedMapObjects
                .Where(identifier => identifier.DataType == DataType.Wellbore).Select(identifier => identifier.ReferenceContentId)
                .ToList();

            // The count in the label covers only wellbores, not prospects in the
            // selection.
            UpdateButton(LeftPanel.SetSelectionButton, $"Replace selection ({selectedIds.Count})", selectedIds.Count != 0);

            if (SelectedMapObjectIdentifiers != null && SelectedMapObjectIdentifiers.Any())
            {
                // Counts selected wellbores not already shown; for example, 3 selected with 2
                // already shown gives "Add selection (1)".
                var newEnabledIds = SelectionManager.Instance.SelectedMapObjects
                    .Where(identifier => identifier.DataType == DataType.Wellbore).Select(identifier => identifier.ContentId)
                    .Except(SelectedMapObjectIdentifiers.Select(x => x.ContentId)).ToList();

                UpdateButton(LeftPanel.AddSelectionButton, $"Add selection ({newEnabledIds.Count})",
                    newEnabledIds.Count != 0);
            }
            else
            {
                UpdateButton(LeftPanel.AddSelectionButton, "Add selection", false);
            }

            LeftPanel.SelectionSidePanel.SetActive(true);
            Content.DefaultText.gameObject.SetActive(false);
        }


        /// <summary>
        /// Sets the button's child label text and whether it can be clicked.
        /// </summary>
        private void UpdateButton(Button button, string text, bool interactable)
        {
            button.GetComponentInChildren<TMP_Text>().text = text;
            button.interactable = interactable;
        }


        /// <summary>
        /// Builds one series for a zone over every well enabled in the left toggles. With both
        /// attributes it stores x, y and well name pairs. With one attribute it stores one y per
        /// well, with a NaN placeholder and dataShow false where no value exists, so positions
        /// follow the wells in result order.
        /// </summary>
        private void DeserializeData(WellboreDataParameters parameters)
        {
            Series series = new()
            {
                name = parameters.ZoneName,
                dataY = new List<float>(),
                dataShow = new List<bool>()
            };
            bool hasBothAttributes =
                !string.IsNullOrEmpty(parameters.XAttribute) && !string.IsNullOrEmpty(parameters.YAttribute);
            if (hasBothAttributes)
            {
                series.dataX = new List<float>();
                series.dataName = new List<string>();
            }

            // Enabled wellbore ids from the left toggles; wells that are switched off are skipped
            // entirely.
            var filter = LeftPanel.MapobjectsToggleGroup.GetEnabledToggleContentID();
            foreach (ZoneAttributesDto containers in _filterResult.result)
            {
                if (!filter.Contains(containers.ReferenceContentId))
                {
                    continue;
                }

                // Categories collect well names in result order and are shared with the other
                // zones' passes.
                if (!parameters.Categories.Contains(containers.ReferenceContentName))
                {
                    parameters.Categories.Add(containers.ReferenceContentName);
                }

                bool valueIsFound = false;
                // Only the first entry matching the zone is used; every path through this loop
                // breaks after handling it.
                foreach (ZoneAttribute zoneAttribute in containers.ZoneAttributeValues)
                {
                    if (!zoneAttribute.ZoneName.Equals(parameters.ZoneName))
                    {
                        continue;
                    }

                    object xValue = null;
                    object yValue = null;

                    if (!string.IsNullOrEmpty(parameters.XAttribute))
                    {
                        xValue = DeserializeAttributeValue(parameters.XAttribute, zoneAttribute);
                    }

                    if (!string.IsNullOrEmpty(parameters.YAttribute))
                    {
                        yValue = DeserializeAttributeValue(parameters.YAttribute, zoneAttribute);
                    }

                    // An attribute asked for but missing in this zone skips just this well, not
                    // the whole series.
                    if ((xValue == null && !string.IsNullOrEmpty(parameters.XAttribute)) ||
                        (yValue == null && !string.IsNullOrEmpty(parameters.YAttribute)))
                    {
                        Debug.Log("Attribute " + parameters.XAttribute + " or " + parameters.YAttribute +
                                  " not found in zone " + parameters.ZoneName);
                        break;
                    }

                    // If no y attribute is set, the x value is plotted as y; for example,
                    // XAttribute "Porosity" with an empty YAttribute gives yFloat equal to xFloat.
                    try
                    {
                        float xFloat = xValue != null ? ConvertToFloat(xValue) : float.NaN;
                        float yFloat = yValue != null ? ConvertToFloat(yValue) : xFloat;
                        if (float.IsNaN(yFloat))
                        {
                            //no value for this attribute in this zone
                            break;
                        }

                        if (hasBothAttributes && float.IsNaN(xFloat))
                        {
                            //no x value for this attribute in this zone
                            break;
                        }

                        if (hasBothAttributes)
                        {
                            parameters.XValues.Add(xFloat);
                            parameters.YValues.Add(yFloat);
                            series.dataX.Add(xFloat);
                            series.dataY.Add(yFloat);
                            series.dataName.Add(containers.ReferenceContentName);
                        }
                        else
                        {
                            series.dataShow.Add(true);
                            series.dataY.Add(yFloat);
                        }

                        valueIsFound = true;
                        break;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Conversion error: " + e.Message);
                        break;
                    }
                }

                // The placeholder keeps single-attribute series the same length for every enabled
                // well.
                if (!valueIsFound && !hasBothAttributes)
                {
                    series.dataShow.Add(false);
                    series.dataY.Add(float.NaN);
                }
            }

            // A series that is NaN for every well is emptied, and the check below then drops it;
            // for example, three wells without this zone add no series.
            if (!hasBothAttributes && series.dataY.All(val => float.IsNaN(val)))
            {
                series.dataY.Clear();
                series.dataShow.Clear();
            }

            // Two-attribute series are kept only when at least one pair was found.
            if (series.dataY.Count > 0 || (hasBothAttributes && parameters.XValues.Count > 0 &&
                                           parameters.YValues.Count > 0))
            {
                parameters.Series.Add(series);
            }
        }
        
        /// <summary>
        /// Requests depth to top and reservoir thickness for the given prospects and fills
        /// _prospectValues, the dropdown options and its listener; the pending count brackets the
        /// request.
        /// </summary>
        private void GetProspectValues(List<Guid> selectedProspects)
        {
            _pendingApiCallCount++;
            List<string> attributes = new List<string>
            {
                "Parameters_Depth_To_Top_Of_Prospect",
                "Parameters_Reservoir_Thickness"
            };
            SessionManager.Instance.WebClient.GetProspectPlottingValues(selectedProspects, attributes, (request, response) =>
            {
                if (response.IsNonNullAndSuccess())
                {
                    // The response wraps its payload; result is turned back into text and parsed
                    // as a prospect array.
                    var model = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(response.DataAsText);
                    if (model.success)
                    {
                        var prospectModel = JsonConvert.DeserializeObject<ProspectPlottingValues[]>(model.result.ToString());
                        // Only prospects whose id is among the requested Guids are kept.
                        var filteredProspects = prospectModel.Where(x => 
                            selectedProspects.Contains(new Guid(x.ReferenceContentId))).ToArray();
                        

                        _dropdownContentIds = new List<string>();
                        foreach (var prospectPlottingValues in filteredProspects)
                        {
                            // DEFAULT VALUES
                            float depthToTopProspect = -1f;
                            float baseReservoirThickness = -1f;

                            // Extract values based on attribute name
                            foreach (var value in prospectPlottingValues.Values)
                            {
                                // The names matched here differ in form from the request keys
                                // above, so both strings must be kept in step with the server.
                                if (value.AttributeName == "Parameters: Depth to top of prospect")
                                {
                                    // Cast AttributeValue to JObject and extract the base value
                                    if (value.AttributeValue is JObject jObject && jObject["base"] != null)
                                    {
                                        var baseValue = jObject["base"].ToString();
                                        // The "base" value is parsed and made positive with
                                        // Math.Abs; the text "NaN" is rejected explicitly.
                                        if (float.TryParse(baseValue, out var depth) && baseValue != "NaN")
                                        {
                                            depthToTopProspect = Math.Abs(depth);
                                        }
                                    }
                                }
                                else if (value.AttributeName == "Parameters: Reservoir thickness")
                                {
                                    // Cast AttributeValue to JObject and extract the base value
                                    if (value.AttributeValue is JObject jObject && jObject["base"] != null)
                                    {
                                        var baseValue = jObject["base"].ToString();
                                        if (float.TryParse(baseValue, out var thickness) && baseValue != "NaN")
                                        {
                                            baseReservoirThickness = Math.Abs(thickness);
                                        }
                                    }
                                }
                            }


                            // The sum of depth and thickness becomes NaN when thickness adds
                            // nothing; for example, depth 1500 and thickness 0 give 1500, so NaN.
                            // The sum is passed as the third ProspectValues argument, so
                            // BaseReservoirThickness holds this sum.
                            var topOfAnticlinalTrap = depthToTopProspect + baseReservoirThickness;
                            if (Mathf.Approximately(topOfAnticlinalTrap, depthToTopProspect)) 
                            {
                                topOfAnticlinalTrap = float.NaN;
                            }

                            
                            // Add values to dictionary
                            _prospectValues.Add(prospectPlottingValues.ReferenceContentId, new ProspectValues(prospectPlottingValues.ReferenceContentName, depthToTopProspect, topOfAnticlinalTrap));
                            _dropdownContentIds.Add(prospectPlottingValues.ReferenceContentId);
                        }

                        // Option names come from the dictionary, while _dropdownContentIds keeps
                        // the insertion order used for index lookup.
                        RightPanel.SetProspectOptions(_prospectValues.Select(kvp => kvp.Value.ProspectName).ToList());
                        InitializeProspectOptions(_prospectValues);
                    }
                    else
                    {
                        Debug.LogError("model not success?");
                    }
                }

                OnApiCallCompleted();
            });
        }
        
        /// <summary>
        /// Immutable holder of a prospect's name and the two depth values passed to the reservoir
        /// input handlers.
        /// </summary>
        private class ProspectValues
        {
            public ProspectValues(string prospectName, float depthToTopBase, float baseReservoirThickness)
            {
                DepthToTopBase = depthToTopBase;
                BaseReservoirThickness = baseReservoirThickness;
                ProspectName = prospectName;
            }

            public string ProspectName { get; }
            public float DepthToTopBase { get; }
            public float BaseReservoirThickness { get; }
        }

        /// <summary>
        /// Index 0 clears both reservoir inputs; any other index n looks up
        /// _dropdownContentIds[n-1] and passes its values as text, with NaN becoming an empty
        /// string.
        /// </summary>
        private void InitializeProspectOptions(Dictionary<string, ProspectValues> prospectOptions)
        {
            RightPanel.prospectsDropdown.onValueChanged.AddListener(index =>
            {
                if (index == 0)
                {
                    RightPanel.TopReservoirInputField.text = "";
                    RightPanel.BaseReservoirInputField.text = "";
                    OnTopReservoirInputFieldEndEdit("");
                    OnBaseReservoirInputFieldEndEdit("");
                    return;
                }
                
                var rootId = _dropdownContentIds[index-1];
                var prospectValues = prospectOptions[rootId];
                OnTopReservoirInputFieldEndEdit(float.IsNaN(prospectValues.DepthToTopBase) ? "" : prospectValues.DepthToTopBase.ToString());
                OnBaseReservoirInputFieldEndEdit(float.IsNaN(prospectValues.BaseReservoirThickness) ? "" : prospectValues.BaseReservoirThickness.ToString());
            });


            // Choosing option 1 preselects the first prospect; Unity's Dropdown raises
            // onValueChanged when its value changes, so the listener fills the inputs.
            if (RightPanel.prospectsDropdown.options.Count > 1)
            {
                RightPanel.prospectsDropdown.value = 1;
            }
        }

        /// <summary>
        /// Returns the named attribute's raw value for a zone, or null when the zone lacks it. "Av
        /// Depth" is the mean of Top and Bottom, forced negative; for example, Top 1000 and Bottom
        /// 1200 give -1100.
        /// </summary>
        private object DeserializeAttributeValue(string attribute, ZoneAttribute zoneAttribute)
        {
            if (attribute.Equals("Av Depth"))
            {
                var avDepth = (zoneAttribute.Bottom + zoneAttribute.Top) / 2d;
                if (avDepth > 0)
                {
                    avDepth = -avDepth;
                }

                return avDepth;
            }

            // The first FilterableValues entry whose name matches exactly is returned, and its
            // value is left unconverted.
            foreach (var plottableZoneAttributeValue in zoneAttribute.FilterableValues)
            {
                if (plottableZoneAttributeValue.AttributeName.Equals(attribute))
                {
                    return plottableZoneAttributeValue.AttributeValue;
                }
            }

            return null;
        }

        /// <summary>
        /// Each request callback must call this exactly once; the bar hides at zero or below.
        /// </summary>
        private void OnApiCallCompleted()
        {
            _pendingApiCallCount--;
            if (_pendingApiCallCount <= 0)
            {
                Content.ShowLoadingBar(false);
            }
        }


        /// <summary>
        /// Numeric types convert directly. The strings "NaN", "Infinity" and "-Infinity" become
        /// NaN, ignoring case. Other strings parse with invariant culture, so "1e3" gives 1000,
        /// while "1,5" fails. Anything else, including bool and null, throws InvalidCastException,
        /// which DeserializeData catches and logs.
        /// </summary>
        private float ConvertToFloat(object value)
        {
            return value switch
            {
                IConvertible convertible when
                    Type.GetTypeCode(convertible.GetType()) == TypeCode.Byte ||
                    Type.GetTypeCode(convertible.GetType()) == TypeCode.SByte ||
                    Type.GetTypeCode(convertible.GetType()) == TypeCode.Int16 ||
                    Type.GetTypeCode(convertible.GetType()) == TypeCode.UInt16 ||
                    Type.GetTypeCode(convertible.GetType()) == TypeCode.Int32 ||
                    Type.GetTypeCode(convertible.GetType()) == TypeCode.UInt32 ||
                    Type.GetTypeCode(convertible.GetType()) == TypeCode.Int64 ||
                    Type.GetTypeCode(convertible.GetType()) == TypeCode.UInt64 ||
                    Type.GetTypeCode(convertible.GetType()) == TypeCode.Single ||
                    Type.GetTypeCode(convertible.GetType()) == TypeCode.Double ||
                    Type.GetTypeCode(convertible.GetType()) == TypeCode.Decimal =>
                    Convert.ToSingle(convertible),
                string str when string.Equals(str, "NaN", StringComparison.OrdinalIgnoreCase) => float.NaN,
                string str when string.Equals(str, "Infinity", StringComparison.OrdinalIgnoreCase) => float.NaN,
                string str when string.Equals(str, "-Infinity", StringComparison.OrdinalIgnoreCase) => float.NaN,
                string str when float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) => result,
                _ => throw new InvalidCastException($"Cannot convert {value} to float.")
            };
        }
    }
}
