/*
 * Shows the attribute values of selected prospects as chart series. InitData fetches the names of
 * plottable attributes. CheckData then fetches each selected prospect's values, keeps them sorted
 * by name in _filterResult, rebuilds PossibleAttributes and the prospect toggles, and refreshes
 * the graphs. GetMapobjectGraphData turns each requested attribute pairing into series through
 * DeserializeData, which reads values with DeserializeAttributeValue and ConvertToFloat and adds
 * low, mode and high markers. The selection handlers keep SelectedMapObjectIdentifiers in step
 * with SelectionManager, keep only prospects, and rerun InitData, so graph data is only meaningful
 * after CheckData has filled _filterResult.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BestHTTP;
using E2C;
using E2C.ChartBuilder;
using Dorvorio.Core.Managers.AppManagers;
using static Dorvorio.Core.Managers.AppManagers.UiManager;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.GraphPanel;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.Generic.Plotting;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.NOD.Prospect;
using static Dorvorio.Shared.Models.NOD.Prospect.ProspectParameters;
using Dorvorio.Startup;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Phase = Dorvorio.Shared.Models.NOD.Prospect.Phase;
using Debug = UnityEngine.Debug;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.ProspectPlotPanel
{
    /// <summary>
    /// Prospect variant of the graph panel: it fills the base panel's content, toggles and graph
    /// data from prospect plotting values fetched over the session's web client.
    /// </summary>
    public class ProspectPlotPanel : BaseGraphPanel
    {
        protected override string InitialPanelName => "Prospect plot";
        
        protected override bool AllShaderChannels => true;
        
        protected override Vector2 PreferredSize => new(600, 300);
        
        public override Vector2 MinimumSize => new(305, 200);
        
        public override bool DestroyOnClose => false;
        
        public override UiManager.UiSectionRef SectionRef => UiManager.UiSectionRef.ProspectPlot;
        
        protected override RectTransform ClosingTarget => UiBlock.MainCanvas.MainTaskbar.MenuBar
            .GetMenuButton("Windows");
        
        /// <summary>
        /// The getter and SaveMainPanelOpenSetting read and write the same ZoneAttribute entry, so
        /// changing one without the other would restore layouts from a different slot than they
        /// were saved to.
        /// </summary>
        public override IndividualLayoutSetting SavedIndividualOpenSetting
        {
            get => ApplicationSettings.UserPreferences.MainPanelsIndividualLayoutSettings.ZoneAttribute;
        }
        protected override void SaveMainPanelOpenSetting()
        {
            ApplicationSettings.UserPreferences.MainPanelsIndividualLayoutSettings.ZoneAttribute = GetIndividualLayoutSetting();
        }
        

        /// <summary>
        /// Plotting values from the last successful CheckData, limited to the requested content ids
        /// and sorted by ReferenceContentName. It is set to an empty array when InitData gets no
        /// identifiers, and DeserializeData iterates it for every series.
        /// </summary>
        private ProspectPlottingValues[] _filterResult;
        private List<string> _zoneNames = new List<string>();
        /// <summary>
        /// Distinct attribute names from the plottable attribute request, sent with every
        /// GetProspectPlottingValues call; empty until the first successful InitData response.
        /// </summary>
        private List<string> _propertyNames = new List<string>();

        /// <summary>
        /// Repurposes the shared base-panel UI for prospects. It hides the reservoir inputs, the
        /// zone case dropdown and both toggle groups, shows the uncertainty and mode toggles, and
        /// relabels two menus. The labels are found by GameObject name, so Content.MenusText must
        /// hold objects named "Zones" and "MapObjectType".
        /// </summary>
        private void Start()
        {
            Content.DefaultText.text = "No data were found for the selected prospects. Please try a different selection.";
            RightPanel.TopReservoirInputField.transform.parent.gameObject.SetActive(false);
            RightPanel.BaseReservoirInputField.transform.parent.gameObject.SetActive(false);
            RightPanel.ShowUncertaintyToggle.gameObject.SetActive(true);
            RightPanel.ShowModeToggle.gameObject.SetActive(true);
            RightPanel.ToggleGroup.transform.parent.parent.parent.gameObject.SetActive(false);
            RightPanel.ToggleGroup2.transform.parent.parent.parent.gameObject.SetActive(false);
            Content.MenusText.FirstOrDefault(text => text.gameObject.name == "Zones").text = "Volumes";
            Content.MenusText.FirstOrDefault(text => text.gameObject.name == "MapObjectType").text = "Prospects";
            RightPanel.ZoneCaseDropdown.transform.parent.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Entry point for a new set of prospects. An empty set clears _filterResult and the graphs
        /// without any request. Otherwise the attribute list is loaded first, because CheckData
        /// sends _propertyNames, which that response fills.
        /// </summary>
        public void InitData(IEnumerable<IMapObjectIdentifier> mapObjectIdentifiers, bool restartToggles = true)
        {
            UpdateButton(LeftPanel.SetSelectionButton, "Replace selection", false);
            // Copied into a new list, so the panel owns its selection and the caller's sequence is
            // enumerated only once.
            SelectedMapObjectIdentifiers = new List<IMapObjectIdentifier>(mapObjectIdentifiers);
            var ids = new List<Guid>();
            foreach (var m in SelectedMapObjectIdentifiers)
            {
                ids.Add(m.ContentId);
            }

            if (ids.Count == 0)
            {
                _filterResult = Array.Empty<ProspectPlottingValues>();
                DestroyGraphs();
                RefreshGraphs();
                return;
            }

            ManageMapObjectsSubscription();

            // The loading bar stays visible until the callback hides it, on both the success and
            // the failure branch.
            Content.ShowLoadingBar(true);
            SessionManager.Instance.WebClient.GetPossiblePlottableAttributes((req, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    // The response body must be a JSON object whose "result" member is an array of
                    // attribute entries.
                    var attributeList = JObject.Parse(res.DataAsText)["result"]
                        .ToObject<List<PlottableProspectAttributeValue>>();

                    // The list is replaced wholesale here, and CheckData replaces it again from
                    // the returned values, so it never accumulates across calls.
                    PossibleAttributes.Clear();
                    foreach (PlottableProspectAttributeValue attribute in attributeList)
                    {
                        PossibleAttributes.Add(attribute);
                    }

                    // Duplicate names collapse: two entries named "Depth" send "Depth" only once
                    // in the values request.
                    _propertyNames = PossibleAttributes.Select(attribute => attribute.AttributeName).Distinct().ToList();
                    
                    Content.ShowLoadingBar(false);
                    // The text of the dropdown's current option is passed as the zone case even
                    // though Start hides that dropdown.
                    CheckData(RightPanel.ZoneCaseDropdown.options[RightPanel.ZoneCaseDropdown.value].text,
                        restartToggles);
                }
                else
                {
                    Content.ShowLoadingBar(false);
                    Debug.LogWarning($"Request failed for prospect plottable attributes: {res.DataAsText}");
                    // The failure path makes the same NoZoneAttributesFoundInCloud(true) call that
                    // CheckData makes when no prospect returns values.
                    NoZoneAttributesFoundInCloud(true);
                }
            });
        }
        
        /// <summary>
        /// Requests plotting values for the selected prospects and rebuilds the panel from them.
        /// Graphs are destroyed only once a successful model arrives. A failed request or an
        /// unsuccessful model only logs and hides the loading bar, leaving the current graphs in
        /// place.
        /// </summary>
        protected override void CheckData(string zoneCase, bool restartToggles = true)
        {
            List<Guid> contentIds = new List<Guid>();
            foreach (var mapObjectIdentifier in SelectedMapObjectIdentifiers)
            {
                contentIds.Add(mapObjectIdentifier.ContentId); 
            }

            // Sorting the panel's list by name makes the toggles built below appear in the same
            // order as the sorted values.
            SelectedMapObjectIdentifiers.SortAlphabetically(m => m.ReferenceContentName);
            
            Content.ShowLoadingBar(true);
            // The default "no data" text is hidden while loading and only comes back through the
            // empty-result path.
            Content.DefaultText.gameObject.SetActive(false);
            
            SessionManager.Instance.WebClient.GetProspectPlottingValues(contentIds, _propertyNames, (request, response) =>
            {
                if (response.IsNonNullAndSuccess())
                {
                    GetCosmosItemsAsStringModel getCosmosItemsAsStringModel =
                        JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(response.DataAsText);
                    if (getCosmosItemsAsStringModel.success)
                    {
                        string data = getCosmosItemsAsStringModel.result.ToString();
                        // Records whose ReferenceContentId is not among the requested ids are
                        // dropped. Each ReferenceContentId must be a Guid string, because the Guid
                        // constructor throws FormatException on any other format.
                        _filterResult = JsonConvert.DeserializeObject<ProspectPlottingValues[]>(data).Where(x => contentIds.Contains(new Guid(x.ReferenceContentId))).ToArray();
                        // Destroyed before the empty check, so charts from a previous selection do
                        // not remain when nothing comes back.
                        DestroyGraphs();
                        
                        _zoneNames.Clear();
                        if (_filterResult.Length == 0)
                        {
                            NoZoneAttributesFoundInCloud(true);
                            Content.ShowLoadingBar(false);
                            return;
                        }

                        // Sorted by name so that the categories DeserializeData adds, which follow
                        // _filterResult order, line up with the sorted toggles.
                        var valuesAsList = _filterResult.ToList();
                        valuesAsList.SortAlphabetically(dto => dto.ReferenceContentName);
                        _filterResult = valuesAsList.ToArray();

                        // The attribute choices come only from the first prospect's values,
                        // skipping null entries. For example, [Depth, null, Volume] gives two
                        // choices, and an attribute present only on later prospects is not
                        // offered.
                        var attributes = new List<PlottableProspectAttributeValue>();

                        foreach (var attribute in _filterResult[0].Values)
                        {
                            if (attribute == null)
                            {
                                continue;
                            }
                            var newAttribute = new PlottableProspectAttributeValue(attribute.AttributeName, attribute.AttributeValue, attribute.AttributeUnit);
                            attributes.Add(attribute);
                        }
                        
                        PossibleAttributes.Clear();
                        foreach (PlottableProspectAttributeValue attribute in attributes)
                        {
                            PossibleAttributes.Add(attribute);
                        }
                        
                        // Offers the rebuilt attribute list to the graph-creation control, with
                        // OnGraphAdded as its callback.
                        Content.CreateNewGraph.Init(PossibleAttributes, OnGraphAdded);

                        // Selected prospects without a returned record get their toggle turned
                        // off; the match is exact string equality between the identifier's
                        // ReferenceContentId and the record's id.
                        var validContentIds = new HashSet<string>(_filterResult.Select(dto => dto.ReferenceContentId));

                        var toggleData = SelectedMapObjectIdentifiers
                            .Select(mapObjectIdentifier => new WellZoneToggleGroup.ToggleGroupData(
                                mapObjectIdentifier.NameRef,
                                validContentIds.Contains(mapObjectIdentifier.ReferenceContentId.ToString()),
                                mapObjectIdentifier.Sprite, 
                                mapObjectIdentifier.Reference)).ToList();

                        // The toggles are updated in place and then rebuilt from the same data by
                        // AddWellboresToToggleList, so the rebuilt state is what remains.
                        LeftPanel.MapobjectsToggleGroup.UpdateToggles(toggleData, false);

                        AddWellboresToToggleList(toggleData);

                        //Initialize graph
                        RightPanel.RightPanelScrollRect.transform.parent.gameObject.SetActive(true);
                        Content.GraphsNormalSizeParent.gameObject.SetActive(true);
                        NoZoneAttributesFoundInCloud(false);
                        RefreshGraphs();

                        // Graph sizes are adjusted now and again one frame later through
                        // CallNextFrame, so the second pass runs after the newly shown content has
                        // had a frame to lay out.
                        AdjustGraphsSize(true);
                        InputHandler.Instance.CallNextFrame(() => AdjustGraphsSize(false), 1);
                        
                        Content.ShowLoadingBar(false);
                    }
                    else
                    {
                        // Only the HTTP-level success is checked above; this branch handles a
                        // response that parsed but whose model reports failure.
                        Debug.LogError("model not success?");
                        Content.ShowLoadingBar(false);
                    }
                }
                else
                {
                    Debug.LogError(response.FormatMessage());
                    Content.ShowLoadingBar(false);
                }
            });
        }
        
        /// <summary>
        /// Builds chart data for one graph: one series per y attribute, or a single series from the
        /// first x attribute when there are none. The x attribute array must hold at least one
        /// entry. Categories and custom labels are shared across all series of the returned object.
        /// </summary>
        public override ZonesGraphData GetMapobjectGraphData(
            (string[] xAttributes, string[] yAttributes, E2Chart.ChartType chartType) attributeAndGraphType)
        {
            var newGraphData = new ZonesGraphData();

            if (attributeAndGraphType.yAttributes.Length != 0)
            {
                // Example: with x [A, B] and y [P, Q, R], P pairs with A, the index moves to 1, Q
                // pairs with B, the index stays at 1 because 2 > 2 fails, and R also pairs with B.
                int toggleIndex = 0;

                for (int i = 0; i < attributeAndGraphType.yAttributes.Length; i++)
                {
                    var xValues = new List<float>();
                    var yValues = new List<float>();

                    // A chartType whose integer value is 0 routes the series into Series, and any
                    // other value routes it into ScatterSeries.
                    DeserializeData(new ProspectDataParameters
                    {
                        XAttribute = attributeAndGraphType.xAttributes[toggleIndex],
                        YAttribute = attributeAndGraphType.yAttributes[i],
                        Categories = newGraphData.Categories,
                        XValues = xValues,
                        YValues = yValues,
                        Series = (int)attributeAndGraphType.chartType == 0 ? newGraphData.Series : newGraphData.ScatterSeries,
                        CustomLabelInfos = newGraphData.CustomLabels
                    });

                    // The x attribute index advances only while more than i + 1 x entries exist,
                    // so with fewer x attributes than y attributes the last x is reused for the
                    // remaining y values.
                    if (attributeAndGraphType.xAttributes.Length > i + 1)
                    {
                        toggleIndex++;
                    }
                }
            }
            else
            {
                // With no y attributes the series has only the first x attribute, which
                // DeserializeData also uses as y.
                var xValues = new List<float>();
                var yValues = new List<float>();
                DeserializeData(new ProspectDataParameters
                {
                    XAttribute = attributeAndGraphType.xAttributes[0],
                    YAttribute = string.Empty,
                    Categories = newGraphData.Categories,
                    XValues = xValues,
                    YValues = yValues,
                    Series = (int)attributeAndGraphType.chartType == 0 ? newGraphData.Series : newGraphData.ScatterSeries,
                    CustomLabelInfos = newGraphData.CustomLabels
                });
            }

            return newGraphData;
        }
        
        /// <summary>
        /// Clears the prospect toggle group before initialising it, so toggles from the previous
        /// list do not linger.
        /// </summary>
        private void AddWellboresToToggleList(List<WellZoneToggleGroup.ToggleGroupData> toggleGroupData)
        {
            LeftPanel.MapobjectsToggleGroup.Clear();
            LeftPanel.MapobjectsToggleGroup.Init(toggleGroupData, true);
        }
        
        /// <summary>
        /// Replaces the panel's prospects with every prospect in the current selection, showing all
        /// of them as enabled, then reloads the data without resetting toggles.
        /// </summary>
        protected override void UpdateSelection()
        {
            LeftPanel.SetSelectionButton.interactable = false;
            LeftPanel.SetSelectionButton.GetComponentInChildren<TMP_Text>().text = "Replace selection";
            SelectedMapObjectIdentifiers = SelectionManager.Instance.SelectedMapObjects
                .Where(identifier => identifier.DataType == DataType.Prospect).ToList();

            var toggleGroupData = new List<WellZoneToggleGroup.ToggleGroupData>();

            foreach (var m in SelectedMapObjectIdentifiers)
            {
                toggleGroupData.Add(new WellZoneToggleGroup.ToggleGroupData(m.NameRef, true, m.Sprite, m.Reference));
            }

            AddWellboresToToggleList(toggleGroupData);
            // InitData disables the Replace selection button again, matching the state set at the
            // top of this method.
            InitData(SelectedMapObjectIdentifiers, false);
        }
        
        /// <summary>
        /// Appends selected prospects whose ContentId is not already shown. Example: with {a, b}
        /// shown and {b, c, a well} selected, only c is appended. Except also removes duplicates
        /// within the selection itself.
        /// </summary>
        protected override void AddSelection()
        {
            LeftPanel.AddSelectionButton.interactable = false;
            LeftPanel.AddSelectionButton.GetComponentInChildren<TMP_Text>().text = "Add selection";
            foreach (Guid contentId in SelectionManager.Instance.SelectedMapObjects.Where(identifier => identifier.DataType == DataType.Prospect).Select(identifier => identifier.ContentId).Except(SelectedMapObjectIdentifiers.Select(x => x.ContentId)))
            {
                SelectedMapObjectIdentifiers = SelectedMapObjectIdentifiers.Append(SelectionManager.Instance.SelectedMapObjects.First(x => x.ContentId == contentId)).ToList();
            }
            var toggleGroupData = SelectedMapObjectIdentifiers
                .Select(m => new WellZoneToggleGroup.ToggleGroupData(m.NameRef, true, m.Sprite, m.Reference))
                .ToList();
            AddWellboresToToggleList(toggleGroupData);
            InitData(SelectedMapObjectIdentifiers, false);
        }
        
        /// <summary>
        /// Keeps the two selection buttons' labels and states in step with the global selection.
        /// The replace count is the number of selected prospects, while the add count is the number
        /// of selected prospect ContentIds not already shown. Example: 3 selected prospects with 2
        /// shown give "Replace selection (3)" and "Add selection (1)".
        /// </summary>
        protected override void OnSelectionChanged()
        {
            // Content may still be null when the selection changes before the panel content
            // exists; nothing can be updated then.
            if (Content == null)
            {
                return;
            }

            if (!SelectionManager.Instance.SelectedMapObjects.Any())
            {
                UpdateButton(LeftPanel.SetSelectionButton, "Replace selection", false);
                UpdateButton(LeftPanel.AddSelectionButton, "Add selection", false);
                return;
            }
            
            var allValidSelectedIds = SelectionManager.Instance.SelectedMapObjects
                .Where(identifier => identifier.DataType == DataType.Prospect).Select(identifier => identifier.ReferenceContentId)
                .ToList();

            UpdateButton(
                LeftPanel.SetSelectionButton,
                $"Replace selection ({allValidSelectedIds.Count})",
                allValidSelectedIds.Count != 0
            );

            // With nothing shown yet, there is nothing to add to, so Add selection stays disabled
            // and only Replace is offered.
            if (SelectedMapObjectIdentifiers is not null && SelectedMapObjectIdentifiers.Any())
            {
                var notInSelectedButValid = SelectionManager.Instance.SelectedMapObjects
                    .Where(identifier => identifier.DataType == DataType.Prospect).Select(identifier => identifier.ContentId)
                    .Except(SelectedMapObjectIdentifiers.Select(x => x.ContentId)).ToList();

                UpdateButton(
                    LeftPanel.AddSelectionButton,
                    $"Add selection ({notInSelectedButValid.Count})",
                    notInSelectedButValid.Count != 0
                );
            }
            else
            {
                UpdateButton(LeftPanel.AddSelectionButton, "Add selection", false);
            }

            // The side panel is shown, and the default text hidden, only when the selection holds
            // at least one object.
            LeftPanel.SelectionSidePanel.SetActive(true);
            Content.DefaultText.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Writes the label into the first TMP_Text found under the button and sets whether it can
        /// be clicked.
        /// </summary>
        private void UpdateButton(Button button, string text, bool interactable)
        {
            button.GetComponentInChildren<TMP_Text>().text = text;
            button.interactable = interactable;
        }
        
        /// <summary>
        /// Builds one series from _filterResult, using only prospects whose toggle is enabled. With
        /// both attribute names set, it adds one point per prospect that has both values and skips
        /// the rest. With one name, it keeps one slot per enabled prospect, NaN and hidden where
        /// the value is missing, so slots stay index-aligned with Categories. The series is
        /// appended only if it ends with data.
        /// </summary>
        private void DeserializeData(ProspectDataParameters parameters)
        {
            var newSeries = new E2ChartData.Series
            {
                name = parameters.YAttribute,
                dataY = new List<float>(),
                dataShow = new List<bool>()
            };

            // Categories are filled only by the first series built for a graph, giving one
            // category per enabled prospect in _filterResult order; later series rely on the same
            // order.
            bool addCategories = parameters.Categories.Count == 0;
            // True only when both names are non-empty. A single x attribute with an empty y
            // therefore uses the one-value slot mode.
            bool hasXAttribute = !string.IsNullOrEmpty(parameters.XAttribute) &&
                                 !string.IsNullOrEmpty(parameters.YAttribute);

            if (hasXAttribute)
            {
                // Colons are stripped from the series name: "Depth: top" and "Volume" give "Depth
                // top vs Volume".
                string xAttributeFormatted = parameters.XAttribute.Replace(":", "");
                string yAttributeFormatted = parameters.YAttribute.Replace(":", "");
                string newSeriesName = xAttributeFormatted + " vs " + yAttributeFormatted;

                newSeries.name = newSeriesName;
                newSeries.dataX = new List<float>();
                newSeries.dataName = new List<string>();
            }

            // A prospect whose content id is not among the enabled toggles is skipped entirely,
            // with no category, slot or point.
            var activeToggles = LeftPanel.MapobjectsToggleGroup.GetEnabledToggleContentID();

            foreach (var zone in _filterResult)
            {
                object xValue = null, yValue = null;

                if (!activeToggles.Contains(zone.ReferenceContentId))
                {
                    continue;
                }

                if (addCategories)
                {
                    parameters.Categories.Add(zone.ReferenceContentName);
                }

                bool zoneDataAdded = false;

                if (!string.IsNullOrEmpty(parameters.XAttribute))
                {
                    xValue = DeserializeAttributeValue(parameters.XAttribute, zone);
                }

                if (!string.IsNullOrEmpty(parameters.YAttribute))
                {
                    yValue = DeserializeAttributeValue(parameters.YAttribute, zone);
                }

                if ((xValue == null && !string.IsNullOrEmpty(parameters.XAttribute)) ||
                    (yValue == null && !string.IsNullOrEmpty(parameters.YAttribute)))
                {
                    Debug.Log(
                        $"Attribute {parameters.XAttribute} or {parameters.YAttribute} not found in property {parameters.PropertyName} and volume {parameters.VolumeName}");
                    // Only this prospect is left out: with no values it gives no point below, and a
                    // bar series keeps its hidden slot.
                    xValue = yValue = null;
                }

                try
                {
                    var xValueFloat = xValue != null ? ConvertToFloat(xValue) : float.NaN;
                    // A missing y falls back to the x value. This is how an x-only series plots x
                    // on the y axis: an x of -1200 gives a y of -1200. When both are missing, both
                    // stay NaN and nothing is added.
                    var yValueFloat = yValue != null ? ConvertToFloat(yValue) : xValueFloat;

                    // A point needs a y that is not NaN, and in two-attribute mode also an x that
                    // is not NaN.
                    if (!float.IsNaN(yValueFloat) && (!hasXAttribute || !float.IsNaN(xValueFloat)))
                    {
                        if (hasXAttribute)
                        {
                            parameters.XValues.Add(xValueFloat);
                            parameters.YValues.Add(yValueFloat);
                            newSeries.dataX.Add(xValueFloat);
                            newSeries.dataY.Add(yValueFloat);
                            newSeries.dataName.Add(zone.ReferenceContentName);
                            // Markers are added after the point, so their dataIndex, dataY.Count -
                            // 1, refers to this point.
                            AddUncertaintyLabels(xValue, xValueFloat, "x", parameters, newSeries);
                            AddUncertaintyLabels(yValue, yValueFloat, "y", parameters, newSeries);
                        }
                        else
                        {
                            newSeries.dataShow.Add(true);
                            newSeries.dataY.Add(yValueFloat);
                            AddUncertaintyLabels(yValue, yValueFloat, "y", parameters, newSeries);
                        }

                        zoneDataAdded = true;
                    }
                }
                catch (Exception ex)
                {
                    // A conversion failure only drops this prospect's value. In one-value mode it
                    // still gets the hidden NaN slot added below.
                    Debug.LogError("Conversion error: " + ex.Message);
                }

                // Placeholder that keeps one-value series aligned with Categories when a prospect
                // has no usable value.
                if (!zoneDataAdded && !hasXAttribute)
                {
                    newSeries.dataShow.Add(false);
                    newSeries.dataY.Add(float.NaN);
                }
            }

            // A one-value series with only NaN slots is emptied so the check below leaves it out;
            // an empty list also passes All and is unchanged.
            if (!hasXAttribute && newSeries.dataY.All(float.IsNaN))
            {
                newSeries.dataY.Clear();
                newSeries.dataShow.Clear();
            }

            // The series is appended last, so its index equals the Series count that
            // AddUncertaintyLabel recorded as seriesIndex.
            if ((newSeries.dataY.Count > 0) ||
                (hasXAttribute && parameters.XValues.Count > 0 && parameters.YValues.Count > 0))
            {
                parameters.Series.Add(newSeries);
            }
        }

        /// <summary>
        /// Deserializes the attribute value based on the type of the attribute. If the value has three values combined, the attribute is deserialized based on type
        /// on the specific value. These are separated based on the prioritized value per property.
        /// </summary>
        /// <param name="attribute">Name of the attribute</param>
        /// <param name="prospectAttribute">The plotting values of a prospect</param>
        private object DeserializeAttributeValue(string attribute, ProspectPlottingValues prospectAttribute)
        {
            // Returns the value of the first entry whose AttributeName equals the attribute
            // exactly, case-sensitive; null when no usable entry matches.
            foreach (PlottableProspectAttributeValue values in prospectAttribute.Values)
            {
                if (values == null)
                {
                    continue;
                }

                if (values.AttributeName.Equals(attribute))
                {
                    // Names containing "depth" or "Depth", such as "TopDepth", get negated depths;
                    // a name like "DEPTH" does not match and is returned raw.
                    if (attribute.Contains("depth") || attribute.Contains("Depth"))
                    {
                        if (values.AttributeValue is JObject jObject)
                        {
                            // Two distinct types share the name Phase here:
                            // ProspectParameters.Phase, with Low, Base and High, is tried before
                            // the aliased Prospect.Phase, with LowP90, BaseMode, BaseMean and
                            // HighP10.
                            var prospectAttributeValues = TryDeserializeBestMatch(jObject,
                                typeof(Dorvorio.Shared.Models.NOD.Prospect.ProspectParameters.Phase), typeof(Phase));

                            switch (prospectAttributeValues)
                            {
                                case Dorvorio.Shared.Models.NOD.Prospect.ProspectParameters.Phase depths:
                                {
                                    // An entry whose base is NaN is skipped, and the loop moves on
                                    // to any later entry with the same name.
                                    if (double.IsNaN(depths.Base))
                                    {
                                        continue;
                                    }
                    
                                    // Depths got converted to positive values. This fix is temporary. DsLog file seems to be broken.
                                    if (depths.Low > 0)
                                    {
                                        // Example: Low 1800, Base 2000 and High 2200 become -1800,
                                        // -2000 and -2200, while values already negative or zero
                                        // stay as they are.
                                        depths.Low = -depths.Low;
                                    }
                    
                                    if (depths.Base > 0)
                                    {
                                        depths.Base = -depths.Base;
                                    }
                    
                                    if (depths.High > 0)
                                    {
                                        depths.High = -depths.High;
                                    }
                    
                                    // Returned as a JObject again, so ConvertToFloat and
                                    // AddUncertaintyLabels read the negated values by matching the
                                    // type once more.
                                    return JObject.FromObject(depths, _jsonSerializerSettings);
                                }
                                case Phase phase:
                                {
                                    if (double.IsNaN(phase.BaseMean))
                                    {
                                        continue;
                                    }
                    
                                    // Depths got converted to positive values. This fix is temporary. DsLog file seems to be broken.
                                    if (phase.LowP90 > 0)
                                    {
                                        phase.LowP90 = -phase.LowP90;
                                    }
                    
                                    if (phase.BaseMode > 0)
                                    {
                                        phase.BaseMode = -phase.BaseMode;
                                    }
                                    
                                    if (phase.BaseMean > 0)
                                    {
                                        phase.BaseMean = -phase.BaseMean;
                                    }
                                    
                                    if (phase.HighP10 > 0)
                                    {
                                        phase.HighP10 = -phase.HighP10;
                                    }
                    
                                    return JObject.FromObject(phase, _jsonSerializerSettings);
                                }
                                default:
                                    // A JObject that fits neither type is skipped like a NaN base,
                                    // so only non-object values reach the conversion below.
                                    continue;
                            }
                        }

                        // A plain depth such as 1500 becomes -1500f. ConvertToFloat throws
                        // InvalidCastException for values it cannot convert.
                        float depth = ConvertToFloat(values.AttributeValue);
                        if (depth > 0)
                        {
                            depth = -depth;
                        }
                        return depth;
                    }

                    // Attributes whose names do not contain "depth" or "Depth" are returned
                    // unchanged, whatever their type.
                    return values.AttributeValue;
                }
            }

            return null;
        }

        /// <summary>
        /// Tries each type in the given order and returns the first one for which every JSON
        /// property name, compared case-insensitively, is a property of that type's contract. The
        /// type may have extra properties, so the order decides between types that both fit. Any
        /// exception moves on to the next type, and null means none fit.
        /// </summary>
        private object TryDeserializeBestMatch(JObject jObject, params Type[] candidateTypes)
        {
            foreach (var type in candidateTypes)
            {
                try
                {
                    var candidate = jObject.ToObject(type, _jsonSerializerSettings);
                    var contract = _jsonSerializerSettings.ContractResolver.ResolveContract(type) as JsonObjectContract;

                    var typePropertyNames = contract.Properties.Select(p => p.PropertyName).ToHashSet(StringComparer.OrdinalIgnoreCase);
                    var jsonPropertyNames = jObject.Properties().Select(p => p.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);

                    bool allMatch = jsonPropertyNames.All(p => typePropertyNames.Contains(p));

                    if (allMatch)
                        return candidate;
                }
                catch
                {
                    // Probably not a valid match; keep going
                }
            }

            return null;
        }



        /// <summary>
        /// Converts a value to a float based on its type.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The converted float value.</returns>
        /// <exception cref="InvalidCastException">Thrown if the value type cannot be converted to a float.</exception>
        private float ConvertToFloat(object value)
        {
            // Turns a plotted value into a float. Numeric primitives are converted directly.
            // Strings are parsed with the invariant culture, so "1.5" works but "1,5" throws. A
            // JObject uses its base value, Base or BaseMean, depending on which type it matches.
            // Anything else, including null, throws InvalidCastException.
            switch (value)
            {
                // Only the numeric type codes are accepted here, so strings, booleans and other
                // IConvertible values do not take this branch.
                case IConvertible convertible when Type.GetTypeCode(convertible.GetType()) is TypeCode.Byte or TypeCode.SByte or TypeCode.UInt16 or TypeCode.UInt32  or TypeCode.UInt64 or TypeCode.Int16 or TypeCode.Int32 or TypeCode.Int64 or TypeCode.Decimal or TypeCode.Double or TypeCode.Single:
                    return Convert.ToSingle(convertible);
                case string strFloat:
                {
                    // "NaN", "Infinity" and "-Infinity", in any letter case, all become NaN, which
                    // drops the point or leaves a hidden slot.
                    if (string.Equals(strFloat, "NaN", StringComparison.OrdinalIgnoreCase))
                        return float.NaN;
                    if (string.Equals(strFloat, "Infinity", StringComparison.OrdinalIgnoreCase))
                        return float.NaN;
                    if (string.Equals(strFloat, "-Infinity", StringComparison.OrdinalIgnoreCase))
                        return float.NaN;
    
                    if (float.TryParse(strFloat, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
                        return result;
                    break;
                }
                case JObject valuesJObject:
                {
                    var result = TryDeserializeBestMatch(valuesJObject,
                        typeof(Dorvorio.Shared.Models.NOD.Prospect.ProspectParameters.Phase), typeof(Phase));
            
                    switch (result)
                    {
                        case Dorvorio.Shared.Models.NOD.Prospect.ProspectParameters.Phase depths:
                            // For a depth JObject coming from DeserializeAttributeValue, this Base
                            // has already been negated.
                            return (float)depths.Base;
                        case Phase phase:
                            return (float)phase.BaseMean;
                    }   
    
                    break;
                }
            }
            throw new InvalidCastException($"Unhandled type: {value?.GetType()}");
        }
        
        /// <summary>
        /// Reads the uncertainty range from a JObject value and adds a marker for each bound. Plain
        /// numbers, and values whose plotted result is exactly 0, get no markers because all bounds
        /// stay NaN.
        /// </summary>
        private void AddUncertaintyLabels(object axisValue, float resultValue, string axis, ProspectDataParameters parameters, E2ChartData.Series newSeries)
        {
            float lowValue = float.NaN, highValue = float.NaN, modeValue = float.NaN;
            if (axisValue is JObject valuesJObject)
            {
                if (resultValue != 0)
                {
                    var result = TryDeserializeBestMatch(valuesJObject,
                        typeof(Dorvorio.Shared.Models.NOD.Prospect.ProspectParameters.Phase), typeof(Phase));
                    
                    switch (result)
                    {
                        case Dorvorio.Shared.Models.NOD.Prospect.ProspectParameters.Phase depths:
                        {
                            // A NaN low value leaves every bound NaN, so no markers are drawn for
                            // that point.
                            if (double.IsNaN(depths.Low))
                            {
                                break;
                            }
                            lowValue = (float)depths.Low;
                            highValue = (float)depths.High;
                            break;
                        }
                        case Phase phase:
                        {
                            if (double.IsNaN(phase.LowP90))
                            {
                                break;
                            }
                            lowValue = (float)phase.LowP90;
                            modeValue = (float)phase.BaseMode;
                            highValue = (float)phase.HighP10;
                            break;
                        }
                    }
                }
            }
            
            // Markers are added in the order low, mode, high. The depth form has no mode, so
            // modeValue stays NaN and no mode marker is added.
            AddUncertaintyLabel(lowValue, resultValue, axis, "", parameters, newSeries);
            AddUncertaintyLabel(modeValue, resultValue, axis, "Mode", parameters, newSeries);
            AddUncertaintyLabel(highValue, resultValue, axis, "", parameters, newSeries);
        }
        
        /// <summary>
        /// Adds one marker when the value is not NaN, not zero, and more than 0.001 away from the
        /// plotted value. Example: plotted -2000 with low -1800 adds a marker labelled "-1800",
        /// while -2000.0005 is skipped. Callers must pass parameters and newSeries whenever a
        /// marker can be added. The label text is drawn in a clear colour, leaving only the icon
        /// visible: a 5×1 bar on the y axis, or a 1×5 bar placed at the value on the x axis.
        /// </summary>
        private void AddUncertaintyLabel(float value, float resultValue, string axis, string description = "", ProspectDataParameters parameters = null, E2ChartData.Series newSeries = null)
        {
            if (!float.IsNaN(value) && Math.Abs(resultValue - value) > 0.001f && value != 0)
            {
                parameters.CustomLabelInfos.Add(new E2ChartCustomLabels.CustomLabelInfo()
                {
                    seriesIndex = parameters.Series.Count,
                    dataIndex = newSeries.dataY.Count - 1,
                    labelContent = value.ToString(),
                    labelTextOption =new E2ChartOptions.TextOptions(Color.clear, null, 14, null),
                    labelOffset = 0,
                    labelAnchoredPosition = 1f,
                    iconSprite = null,
                    iconColor = Content.chartComponentPrefab.CustomIconColor,
                    iconOffset = 5,
                    iconOffsetX = axis.Equals("x") ? value : 0,
                    iconAxis = axis,
                    iconAnchoredPosition = 1f,
                    iconSize = axis.Equals("y") ? new Vector2(5, 1) : new Vector2(1, 5),
                    iconDescription = description
                });
            }
        }

        /// <summary>
        /// Truncates toward zero, then negates positive results: 1234.7 gives -1234, -5.9 gives -5,
        /// and 0.4 gives 0.
        /// </summary>
        internal static int ToNegativeInt(float value)
        {
            int result = (int)value;
            if (result > 0)
            {
                result = -result;
            }
            return result;
        }
    }
}
