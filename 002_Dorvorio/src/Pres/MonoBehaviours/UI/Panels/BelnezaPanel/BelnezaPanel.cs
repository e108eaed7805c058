/*
 * Filters wellbore map objects by litho, chrono and sequence stratigraphy chosen in eight
 * dropdowns. The per-wellbore stratigraphy is loaded through an asynchronous search, and only
 * wellbores that have all three kinds are kept. Each dropdown change rebuilds one of three ID
 * lists with the depth range in which the chosen units of that kind overlap, and
 * HighlightMapObjects intersects those lists per wellbore into one depth window. Matching
 * wellbores are marked under one fixed filter id, receive their combined record for display and
 * are listed in the panel, while the other dropdowns are narrowed to units inside the matched
 * windows. The state of the wellbore content group drives an overlay that blocks the panel while
 * data is loading or absent, and InitPanel must run first because the filter, list and overlay
 * methods all use the content it creates.
 */
using System;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Core.Managers.AppManagers;
using System.Collections.Generic;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Inspector;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Pres.Theme;
using UnityEngine;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Models.API.Filter;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Core.Managers.ContentManagers;
using Newtonsoft.Json;
using BestHTTP;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Pres.Utils;
using System.Linq;
using UnityEngine.UI;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.WellboreData;
using TMPro;
using UnityEngine.Events;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using CoordinateSharp;
using Dorvorio.Shared.Models;
using Dorvorio.Startup;
using Dorvorio.Pres.MonoBehaviours.UI.Components;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.BelnezaPanel
{
    /// <summary>
    /// Floating UI panel for filtering wellbores by stratigraphy. Because DestroyOnClose is false,
    /// the instance, its loaded stratigraphy and its listeners stay alive after the panel is closed
    /// and are reused on the next open.
    /// </summary>
    public class BelnezaPanel : UiPanel
    {
        /// <summary>
        /// Litho filter hits, one GenericStatrigraphy per wellbore, rebuilt by GroupFilter or
        /// FormationFilter. When both litho dropdowns show their first option, HighlightMapObjects
        /// fills it with one FloatRange.Zero entry per wellbore, meaning no litho depth limit.
        /// </summary>
        private List<GenericStatrigraphy> lithostratigraphyIDs = new List<GenericStatrigraphy>();
        /// <summary>
        /// Chrono filter hits from SystemFilter, SeriesFilter or StagesFilter. It follows the same
        /// FloatRange.Zero convention as the litho list when all three chrono dropdowns are at
        /// their first option.
        /// </summary>
        private List<GenericStatrigraphy> chronostratigraphyIDs = new List<GenericStatrigraphy>();
        /// <summary>
        /// Sequence filter hits from the three order filters. HighlightMapObjects walks this list
        /// as its outer loop, so a wellbore can only match if it has an entry here.
        /// </summary>
        private List<GenericStatrigraphy> sequencesIDs = new List<GenericStatrigraphy>();
        /// <summary>
        /// Wellbores for which litho, chrono and sequence records were all found, built by the
        /// search callback in DeserializeObjects. Every filter, dropdown builder and list fill
        /// reads from it, so until that asynchronous search returns, filtering finds nothing.
        /// </summary>
        private List<stratigraphyWellbore> stratigraphyList = new List<stratigraphyWellbore>();
        /// <summary>
        /// Raw deserialized search result, replaced on each response before being split by type.
        /// </summary>
        private List<WellMetadata> metadata = new List<WellMetadata>();

        /// <summary>
        /// One wellbore's combined stratigraphy plus how it should be drawn. HighlightMapObjects
        /// assigns these instances to each matching map object's showStratigraphy, so changes to
        /// Display or the depths here are what the map side receives.
        /// </summary>
        public class stratigraphyWellbore
        {
            public string referenceContentId { get; set; }
            public LithoStratigraphies lithoStratigraphy { get; set; }
            public ChronoStratigraphies chronoStratigraphy { get; set; }
            public SequenceStratigraphies sequenceStratigraphy { get; set; }
            /// <summary>
            /// Top of the matched depth window, written by HighlightMapObjects from the combined
            /// constraint; it stays 0 on records only created by the join. UpdateDropdownsOptions
            /// treats a 0 at either end as no window.
            /// </summary>
            public float TopDepth { get; set; }
            /// <summary>
            /// Bottom of the matched depth window, set together with TopDepth.
            /// </summary>
            public float BaseDepth { get; set; }
            /// <summary>
            /// Which unit level is drawn, set from the visualization dropdown index.
            /// </summary>
            public Visualization Display { get; set; }
            /// <summary>
            /// Which zones are drawn, set from the radio group index in ChangeVisualizationZones.
            /// </summary>
            public VisualizationZones DisplayFilterRange { get; set; }

            /// <summary>
            /// The search callback passes one stratigraphy kind per record, while the join passes
            /// all three; depths default to 0, meaning no window.
            /// </summary>
            public stratigraphyWellbore(string ReferenceContentId, LithoStratigraphies LithoStratigraphy = null, 
                ChronoStratigraphies ChronoStratigraphy = null, SequenceStratigraphies SequenceStratigraphy = null, float tDepth = 0, float bDepth = 0)
            {
                referenceContentId = ReferenceContentId;
                lithoStratigraphy = LithoStratigraphy;
                chronoStratigraphy = ChronoStratigraphy;
                sequenceStratigraphy = SequenceStratigraphy;
                TopDepth = tDepth;
                BaseDepth = bDepth;
                // New records show all zones until the radio group changes.
                DisplayFilterRange = VisualizationZones.allZones;
            }

            /// <summary>
            /// InitPanel builds the visualization dropdown from these names with the leading
            /// underscore trimmed, and the selected index is cast straight back to this enum, so
            /// member order must match option order. For example, index 5 is _2ndOrder and shows as
            /// 2ndOrder.
            /// </summary>
            public enum Visualization { _Group, _Formation, _System, _Serie, _Stage, _2ndOrder, _3rdOrder, _4thOrder }
            /// <summary>
            /// Cast directly from the radio group index: 0 is allZones, 1 is upper, 2 is lower.
            /// </summary>
            public enum VisualizationZones { allZones, upper, lower }
        }
        /// <summary>
        /// A single filter hit: a wellbore id, the depth range in which the chosen units overlap,
        /// and the unit that was matched. Filters fill only the field of their own kind;
        /// HighlightMapObjects also creates entries with only an id and FloatRange.Zero to mean no
        /// limit.
        /// </summary>
        private class GenericStatrigraphy
        {
            public string referenceContentId { get; set; }
            /// <summary>
            /// FloatRange.Zero here means the entry sets no depth limit. HighlightMapObjects
            /// compares against it with != to decide which ranges to intersect.
            /// </summary>
            public FloatRange depthRangeToCheck { get; set; }
            public LithoStratigraphy lithoStratigraphy { get; set; }
            public ChronoStratigraphy chronoStratigraphy { get; set; }
            public SequenceStratigraphy sequenceStratigraphy { get; set; }

            /// <summary>
            /// Trailing unit arguments default to null. HighlightMapObjects uses the two-argument
            /// form for its no-limit entries.
            /// </summary>
            public GenericStatrigraphy(string ReferenceContentId, FloatRange DepthRangeToCheck, LithoStratigraphy LithoStratigraphy = null,
                ChronoStratigraphy ChronoStratigraphy = null, SequenceStratigraphy SequenceStratigraphy = null)
            {
                referenceContentId = ReferenceContentId;
                depthRangeToCheck = DepthRangeToCheck;
                lithoStratigraphy = LithoStratigraphy;
                chronoStratigraphy = ChronoStratigraphy;
                sequenceStratigraphy = SequenceStratigraphy;
            }
        }

        /// <summary>
        /// Backing list for the panel's MapObjectList component. ResetFilters and
        /// HighlightMapObjects clear and refill it, and FillMapObjectList appends to it only while
        /// the component shows no items.
        /// </summary>
        private WatchableList<IMapObjectIdentifier> mapObjectList = new WatchableList<IMapObjectIdentifier>(null, null);

        public override UiManager.UiSectionRef SectionRef => UiManager.UiSectionRef.BELNEZA;
        protected override string InitialPanelName => "Strat filter";
        public override bool DestroyOnClose => false;

        /// <summary>
        /// Default panel size in UI units.
        /// </summary>
        protected override Vector2 PreferredSize { get; } = new Vector2(296, 425);
        /// <summary>
        /// The panel closes towards the Windows menu button.
        /// </summary>
        protected override RectTransform ClosingTarget => UiBlock.MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Windows");
        /// <summary>
        /// Per-panel layout setting stored under StratFilter; SaveMainPanelOpenSetting writes the
        /// same slot.
        /// </summary>
        public override IndividualLayoutSetting SavedIndividualOpenSetting => ApplicationSettings.UserPreferences.MainPanelsIndividualLayoutSettings.StratFilter;

        /// <summary>
        /// Instantiated content prefab holding all dropdowns, buttons and overlays. It is null
        /// until InitPanel runs, and the filter, list and overlay methods dereference it.
        /// </summary>
        private BelnezaPanelContent _content;
        /// <summary>
        /// SetTheme forwards the style to each drawer stored here; entries are keyed by the nested
        /// DataType enum.
        /// </summary>
        private readonly Dictionary<DataType, DataTypeOptionsDrawer> _activeOptionsDrawers = new Dictionary<DataType, DataTypeOptionsDrawer>();

        /// <summary>
        /// Shared ContentManager, used to look up the wellbore content group and its map objects.
        /// </summary>
        private ContentManager contentManager = Singleton<ContentManager>.Instance;
        /// <summary>
        /// A fixed id, so each call to SetFilterMatch or ResetBelnezaFilter refers to the same filter
        /// entry.
        /// </summary>
        private Guid filterID = new Guid("688cfd51-3c4f-4094-8c41-bea5f83b6ee3");

        /// <summary>
        /// Inside this class, the name DataType refers to this nested enum. That is why the
        /// wellbore content type is written with its full namespace everywhere.
        /// </summary>
        private enum DataType
        {
            optionA,
            optionB,
            optionC
        }

        /// <summary>
        /// Records which stratigraphy dropdown fired last. UpdateDropdownsOptions skips rebuilding
        /// that dropdown's options unless it is back at its first option, so the dropdown just
        /// changed keeps its full list of choices; afterwards this is reset to none.
        /// </summary>
        private enum dropdownActivated
        {
            none,
            group,
            formation,
            system,
            series,
            stages,
            secondOrder,
            thirdOrder,
            fourthOrder
        }

        private dropdownActivated _dropdownActivated;

        /// <summary>
        /// Stores the current layout into the StratFilter slot read by SavedIndividualOpenSetting.
        /// </summary>
        protected override void SaveMainPanelOpenSetting()
        {
            ApplicationSettings.UserPreferences.MainPanelsIndividualLayoutSettings.StratFilter = GetIndividualLayoutSetting();
        }
        public object CreateWellboreBar { get; private set; }

        /// <summary>
        /// Builds the panel once. The content prefab must be instantiated and initialized before
        /// DeserializeObjects, since the search callback writes options into its dropdowns.
        /// Listeners are then wired for the eight filter dropdowns, the reset button, the
        /// visualization dropdown, the zone radio group, content loading, theme changes and
        /// opening, and the panel returns itself.
        /// </summary>
        public override UiPanel InitPanel()
        {
            // Instantiated from the prefab held by the UI container; InitUiPanel then receives its
            // RectTransform.
            _content = Instantiate(UiManager.Instance.UiContainer.Panels.BelnezaPanelContentPrefab);
            InitUiPanel(_content.RectTr());

            _content.Init();
            // Starts the asynchronous metadata search. The dropdowns have no stratigraphy options
            // until the response arrives and SetDropdownOptions runs.
            DeserializeObjects();

            // Registered as method groups because UpdateDropdownsOptions removes and re-adds
            // exactly these handlers. UnityEvent.RemoveListener only removes a delegate equal to
            // the one added, which holds for the same method on the same instance.
            _content.DropdownGroup.onValueChanged.AddListener(UpdateGroupFilter);
            _content.DropdownFormation.onValueChanged.AddListener(UpdateFormationFilter);
            _content.DropdownChronoSystem.onValueChanged.AddListener(UpdateSystemFilter);
            _content.DropdownChronoSeries.onValueChanged.AddListener(UpdateSeriesFilter);
            _content.DropdownChronoStages.onValueChanged.AddListener(UpdateStagesFilter);
            _content.Dropdown2ndOrder.onValueChanged.AddListener(UpdateSecondOrderFilter);
            _content.Dropdown3rdOrder.onValueChanged.AddListener(UpdateThirdOrderFilter);
            _content.Dropdown4thOrder.onValueChanged.AddListener(UpdateFourthOrderFilter);

            // Reset clears every filter and returns all dropdowns to their first option.
            _content.ResetFilterButton.onClick.AddListener(ResetFilters);

            // Option labels come from the Visualization enum names; for example "_3rdOrder"
            // becomes "3rdOrder".
            List<string> visualizationData = new List<string>();
            foreach (string name in Enum.GetNames(typeof(stratigraphyWellbore.Visualization)))
            {
                visualizationData.Add(name.TrimStart('_'));
            }
            _content.DropdownVisualization.SetOptions(visualizationData);
            _content.DropdownVisualization.onValueChanged.AddListener(ChangeVisualization);
            // The zone radio group exposes a C# event rather than a UnityEvent, so it is
            // subscribed with +=.
            _content._labelSizeRadioGroup.OnValueChanged += ChangeVisualizationZones;

            // The list shows mapObjectList, which only ever receives wellbores that have a
            // combined stratigraphy record.
            _content.MapObjectList.Init(mapObjectList, new MapObjectList.Settings(
                MapObjectList.Type.Standard, true, false, true), null, null, null);

            _content.MapObjectList.OnRefreshed += () => { _content.MapObjectList.TryRefresh(); };

            // Every content load re-runs CheckLoadedWellbore, so the overlay and the list follow
            // wellbore loading even while the panel is open.
            ContentState.OnAnyContentLoaded += CheckLoadedWellbore;

            OnSetTheme += SetTheme;

            // Opening the panel re-checks the wellbore state, since loading may have progressed
            // while it was closed.
            OnOpen += () => { CheckLoadedWellbore(); };
            OnClose -= () => { CheckLoadedWellbore(); };
            // Applies the current style right away so the panel is styled before any theme change
            // event.
            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        /// <summary>
        /// Drives the blocking overlay from the state of the wellbore content group. While loading,
        /// the loading bar and blocker are shown; with no wellbore content or no map objects, the
        /// info text and blocker are shown. Once objects exist, the first call removes the blocker
        /// and a later call fills the map object list, so the list is only filled while the panel
        /// is unblocked.
        /// </summary>
        private void CheckLoadedWellbore()
        {
            // The lookup result and the out group are checked separately. If the lookup reports
            // false but still yields a group, that case is handled like an empty group.
            var wellBoreIsInHierarchy = contentManager.TryGetDataTypeContent(Dorvorio.Shared.Models.Internal.DataManagement.DataType.Wellbore, out var wellboreProjectionGroup);

            // Without a wellbore group nothing changes, and the overlay stays in whatever state it
            // was in.
            if (wellboreProjectionGroup == null) return;

            if (wellboreProjectionGroup.IsLoadingContent)
            {
                // Loading: the info text is hidden and the loading bar plus blocker are shown on
                // every call.
                _content.backgroundInfo.gameObject.SetActive(false);
                _content.LoadingBar.gameObject.SetActive(true);
                _content.disableInteractions.SetActive(true);
            }
            else if (!wellBoreIsInHierarchy || wellboreProjectionGroup.MapObjectCount == 0)
            {
                // Only acts when interactions are not already blocked, so repeated calls do not
                // toggle the overlay again.
                if (!_content.disableInteractions.activeSelf)
                {
                    _content.backgroundInfo.gameObject.SetActive(true);
                    _content.disableInteractions.SetActive(true);
                    _content.LoadingBar.gameObject.SetActive(false);
                }
            }
            else
            {
                // First call after objects appear: this only removes the overlay, and the list is
                // filled on the next call.
                if (_content.disableInteractions.activeSelf)
                {
                    _content.backgroundInfo.gameObject.SetActive(false);
                    _content.LoadingBar.gameObject.SetActive(false);
                    _content.disableInteractions.SetActive(false);
                }
                else
                {
                    // FillMapObjectList does nothing if the list component already has items, so
                    // repeated calls do not duplicate entries.
                    FillMapObjectList();
                }
            }
        }
        /// <summary>
        /// Applies the style to the content and to each registered options drawer.
        /// </summary>
        private void SetTheme(IUiStyle style)
        {
            _content.SetTheme(style);

            foreach (DataTypeOptionsDrawer optionsDrawer in _activeOptionsDrawers.Values)
            {
                optionsDrawer.SetTheme(style);
            }
        }

        /// <summary>
        /// Pushes the chosen visualization level onto each listed wellbore's stratigraphy, casting
        /// the index to Visualization in the option order built in InitPanel. The value is set to
        /// null and then back to the same instance so that the watched value registers a change
        /// even though only a field of the object changed.
        /// </summary>
        private void ChangeVisualization(int index)
        {
            foreach(IMapObjectIdentifier id in mapObjectList)
            {                
                if (id.Reference.showStratigraphy.Value == null) return;
                stratigraphyWellbore temp = id.Reference.showStratigraphy.Value;
                id.Reference.showStratigraphy.Value = null;
                temp.Display = (stratigraphyWellbore.Visualization)index;
                id.Reference.showStratigraphy.Value = temp;
            }
        }
        /// <summary>
        /// Same null-then-reassign pattern as ChangeVisualization, applied to DisplayFilterRange
        /// with the radio group index.
        /// </summary>
        private void ChangeVisualizationZones(int index)
        {
            foreach (IMapObjectIdentifier id in mapObjectList)
            {
                if (id.Reference.showStratigraphy.Value == null) return;
                stratigraphyWellbore temp = id.Reference.showStratigraphy.Value;
                id.Reference.showStratigraphy.Value = null;
                temp.DisplayFilterRange = (stratigraphyWellbore.VisualizationZones)index;
                id.Reference.showStratigraphy.Value = temp;
            }
        }

        /// <summary>
        /// Searches for BELNEZA well metadata of all three stratigraphy types. A well is kept only if
        /// it has litho, chrono and sequence records; wells with fewer are dropped.
        /// </summary>
        private void DeserializeObjects()
        {
            // ContentType and Source are joined with "and", and the three Type conditions with
            // "or". The query thus targets wellbore metadata from this source of any of the three
            // stratigraphy types.
            QueryParameterDto queryParam1 = new QueryParameterDto(logicalOperator: "and", propertyName: "ContentType", comparisonOperator: "=", value: Dorvorio.Shared.Models.Internal.ContentTypeConstants.WellboreMetaData);
            QueryParameterDto queryParam2 = new QueryParameterDto(logicalOperator: "and", propertyName: "Source", comparisonOperator: "=", value: "BELNEZA");
            QueryParameterDto queryParam3 = new QueryParameterDto(logicalOperator: "and", propertyName: "Type", comparisonOperator: "=", value: "Lithostratigraphy");
            QueryParameterDto queryParam4 = new QueryParameterDto(logicalOperator: "or", propertyName: "Type", comparisonOperator: "=", value: "Chronostratigraphy");
            QueryParameterDto queryParam5 = new QueryParameterDto(logicalOperator: "or", propertyName: "Type", comparisonOperator: "=", value: "Sequencestratigraphy");

            QueryParameterDto[] queryParams = new QueryParameterDto[] { queryParam1, queryParam2, queryParam3, queryParam4, queryParam5 };
            // Limits the returned fields to ReferenceContentId, Type and Values.
            SearchFilterDto dto = new SearchFilterDto(new List<string>() { "ReferenceContentId", "Type", "Values" }, queryParams);

            // The callback runs when the response arrives. A missing or failed response returns
            // silently, which leaves stratigraphyList empty and the dropdowns without stratigraphy
            // options.
            SessionManager.Instance.WebClient.Search(dto, (req, res) =>
            {
                if (res == null) return;
                if (!res.IsSuccess) return;

                // The response body carries the items in result. It is parsed once as a plain
                // array to detect an empty result, then again as WellMetadata records.
                var model = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText);

                if (model.success == false)
                {
                    Debug.LogError("model not success?");
                    return;
                }

                var dataarray = JsonConvert.DeserializeObject<object[]>(model.result.ToString());

                if (dataarray.Length == 0)
                {
                    Debug.Log("GetWellMetadataFromCloud: data-array is empty");
                    return;
                }

                // Replaces any earlier metadata with this response.
                metadata = JsonConvert.DeserializeObject<List<WellMetadata>>(model.result.ToString());

                // Records are split by TryGetType; any record that is none of Litho, Chrono or
                // Sequence is skipped.
                List<stratigraphyWellbore> tempLito = new List<stratigraphyWellbore>();
                List<stratigraphyWellbore> tempChrono = new List<stratigraphyWellbore>();
                List<stratigraphyWellbore> tempSequence = new List<stratigraphyWellbore>();
                foreach (var item in metadata)
                {
                    if (item.TryGetType() == PlotItemType.Litho)
                    {
                        LithoStratigraphies temp = new LithoStratigraphies();
                        temp.SetData(item);
                        tempLito.Add(new stratigraphyWellbore(item.ReferenceContentId.ToString(), LithoStratigraphy: temp));
                    }
                    else if (item.TryGetType() == PlotItemType.Chrono)
                    {
                        ChronoStratigraphies temp = new ChronoStratigraphies();
                        temp.SetData(item);
                        tempChrono.Add(new stratigraphyWellbore(item.ReferenceContentId.ToString(), ChronoStratigraphy: temp));
                    }
                    else if (item.TryGetType() == PlotItemType.Sequence)
                    {
                        SequenceStratigraphies temp = new SequenceStratigraphies();
                        temp.SetData(item);
                        tempSequence.Add(new stratigraphyWellbore(item.ReferenceContentId.ToString(), SequenceStratigraphy: temp));
                    }
                }
                // Joins the three lists on reference id. For each litho record, chrono records
                // with the same id are tried in order until one also has a sequence record with
                // that id, and that triple is added. Example: litho for wells A and B, chrono for
                // A and B, and sequence only for A give one combined entry, for A.
                foreach (stratigraphyWellbore item in tempLito)
                {
                    bool breakout = false;
                    foreach (stratigraphyWellbore etem in tempChrono)
                    {
                        if (item.referenceContentId.Equals(etem.referenceContentId))
                        {
                            foreach (stratigraphyWellbore rtem in tempSequence)
                            {
                                if (rtem.referenceContentId.Equals(etem.referenceContentId))
                                {
                                    // Depths keep their default 0 here; HighlightMapObjects sets
                                    // them once a filter matches.
                                    stratigraphyList.Add(new stratigraphyWellbore(rtem.referenceContentId, item.lithoStratigraphy, etem.chronoStratigraphy, rtem.sequenceStratigraphy));
                                    breakout = true;
                                    break;
                                }
                            }
                        }
                        if (breakout) break;
                    }
                }
                // Runs inside the callback, after stratigraphyList is complete.
                SetDropdownOptions();
            });
        }

        /// <summary>
        /// Fills all eight dropdowns with every unit name found in stratigraphyList. Each list is
        /// sorted, then an "Any ..." entry is inserted at index 0, then duplicates are removed.
        /// Index 0 is therefore the no-selection option that the Update and filter methods test for
        /// with value == 0.
        /// </summary>
        private void SetDropdownOptions()
        {
            List<string> lithoStratigraphyFormation = new List<string>();
            List<string> lithoStratigraphyGroup = new List<string>();
            List<string> chronoStratigraphySystem = new List<string>();
            List<string> chronoStratigraphySeries = new List<string>();
            List<string> chronoStratigraphyStages = new List<string>();
            List<string> sequenceStratigraphySecOrder = new List<string>();
            List<string> sequenceStratigraphyThirdOrder = new List<string>();
            List<string> sequenceStratigraphyFourthOrder = new List<string>();

            foreach (stratigraphyWellbore wellItem in stratigraphyList)
            {
                foreach (LithoStratigraphy lithoItem in wellItem.lithoStratigraphy.Groups)
                {
                    lithoStratigraphyGroup.Add(lithoItem.FormationName);
                }
                foreach (LithoStratigraphy lithoItem in wellItem.lithoStratigraphy.Formations)
                {
                    lithoStratigraphyFormation.Add(lithoItem.FormationName);
                }

                foreach (ChronoStratigraphy chronoItem in wellItem.chronoStratigraphy.System)
                {
                    chronoStratigraphySystem.Add(chronoItem.StageName);
                }
                foreach (ChronoStratigraphy chronoItem in wellItem.chronoStratigraphy.Series)
                {
                    chronoStratigraphySeries.Add(chronoItem.StageName);
                }
                foreach (ChronoStratigraphy chronoItem in wellItem.chronoStratigraphy.Stage)
                {
                    chronoStratigraphyStages.Add(chronoItem.StageName);
                }

                foreach (SequenceStratigraphy sequenceItem in wellItem.sequenceStratigraphy.SecondOrder)
                {
                    sequenceStratigraphySecOrder.Add(sequenceItem.SequenceName);
                }
                foreach (SequenceStratigraphy sequenceItem in wellItem.sequenceStratigraphy.ThirdOrder)
                {
                    sequenceStratigraphyThirdOrder.Add(sequenceItem.SequenceName);
                }
                foreach (SequenceStratigraphy sequenceItem in wellItem.sequenceStratigraphy.FourthOrder)
                {
                    sequenceStratigraphyFourthOrder.Add(sequenceItem.SequenceName);
                }
            }
            // Sorting happens before the Any entry is inserted, so that entry stays first.
            lithoStratigraphyFormation.Sort();
            lithoStratigraphyGroup.Sort();
            chronoStratigraphySystem.Sort();
            chronoStratigraphySeries.Sort();
            chronoStratigraphyStages.Sort();
            sequenceStratigraphySecOrder.Sort();
            sequenceStratigraphyThirdOrder.Sort();
            sequenceStratigraphyFourthOrder.Sort();

            lithoStratigraphyFormation.Insert(0, "Any formation");
            lithoStratigraphyGroup.Insert(0, "Any group");
            chronoStratigraphySystem.Insert(0, "Any system");
            chronoStratigraphySeries.Insert(0, "Any series");
            chronoStratigraphyStages.Insert(0, "Any stage");
            sequenceStratigraphySecOrder.Insert(0, "Any 2nd Order");
            sequenceStratigraphyThirdOrder.Insert(0, "Any 3rd Order");
            sequenceStratigraphyFourthOrder.Insert(0, "Any 4th Order");

            // Distinct keeps the first occurrence of each name in order, so the sorted order
            // survives. For example, Any formation, Alpha, Alpha, Beta becomes Any formation,
            // Alpha, Beta.
            _content.DropdownFormation.SetOptions(lithoStratigraphyFormation.Distinct());
            _content.DropdownGroup.SetOptions(lithoStratigraphyGroup.Distinct());
            _content.DropdownChronoSystem.SetOptions(chronoStratigraphySystem.Distinct());
            _content.DropdownChronoSeries.SetOptions(chronoStratigraphySeries.Distinct());
            _content.DropdownChronoStages.SetOptions(chronoStratigraphyStages.Distinct());
            _content.Dropdown2ndOrder.SetOptions(sequenceStratigraphySecOrder.Distinct());
            _content.Dropdown3rdOrder.SetOptions(sequenceStratigraphyThirdOrder.Distinct());
            _content.Dropdown4thOrder.SetOptions(sequenceStratigraphyFourthOrder.Distinct());

            // Adds the matching wellbores to the list, then refreshes the list UI to show them.
            FillMapObjectList();
            _content.MapObjectList.TryRefresh();
        }

        /// <summary>
        /// Returns the panel to the unfiltered state. The filter entry for filterID is reset on the
        /// wellbore group, every wellbore's stratigraphy display is cleared, and mapObjectList is
        /// rebuilt from wellbores that have a combined record. HighlightMapObjects calls this when
        /// all eight dropdowns are at index 0.
        /// </summary>
        private void ResetFilters()
        {
            lithostratigraphyIDs.Clear();
            chronostratigraphyIDs.Clear();
            sequencesIDs.Clear();
            // Cleared first so the loop below rebuilds it without duplicates.
            mapObjectList.Clear();
            // The lookup result is ignored; only a non-null group is used.
            contentManager.TryGetDataTypeContent(Dorvorio.Shared.Models.Internal.DataManagement.DataType.Wellbore, out var wellboreProjectionGroup);
            if (wellboreProjectionGroup != null)
            {
                FilterManager.Instance.ResetBelnezaFilter(Dorvorio.Shared.Models.Internal.DataManagement.DataType.Wellbore, filterID);
                foreach (MapObject map in wellboreProjectionGroup.MapObjects)
                {
                    map.showStratigraphy.Value = null;
                    foreach (stratigraphyWellbore item in stratigraphyList)
                    {
                        if (map.ContentId.ToString().Equals(item.referenceContentId))
                        {
                            mapObjectList.Add(map);
                            break;
                        }
                    }
                }
            }
            // Re-checks the overlay only when at least one wellbore was listed.
            if (mapObjectList.Count != 0)
            {
                CheckLoadedWellbore();
            }
            // Restores the full option lists that UpdateDropdownsOptions may have shortened.
            SetDropdownOptions();
            // Assigning value on a TMP_Dropdown raises onValueChanged when the index actually
            // changes. These assignments can therefore call the Update handlers, which reach
            // HighlightMapObjects and, once all dropdowns are at 0, ResetFilters again.
            _content.DropdownFormation.value = 0;
            _content.DropdownGroup.value = 0;
            _content.DropdownChronoSystem.value = 0;
            _content.DropdownChronoSeries.value = 0;
            _content.DropdownChronoStages.value = 0;
            _content.Dropdown2ndOrder.value = 0;
            _content.Dropdown3rdOrder.value = 0;
            _content.Dropdown4thOrder.value = 0;
            _content.MapObjectList.TryRefresh();
        }

        /// <summary>
        /// Adds each wellbore map object whose ContentId text equals the reference id of a combined
        /// stratigraphy record. The method is skipped entirely when the list component already
        /// shows items. Ids are compared as strings, so both sides depend on the same ToString
        /// formatting used when the records were built.
        /// </summary>
        private void FillMapObjectList()
        {
            if (_content.MapObjectList.ListItemCount == 0)
            {
                contentManager.TryGetDataTypeContent(Dorvorio.Shared.Models.Internal.DataManagement.DataType.Wellbore, out var wellboreProjectionGroup);
                if (wellboreProjectionGroup != null)
                {
                    foreach (MapObject map in wellboreProjectionGroup.MapObjects)
                    {
                        foreach (stratigraphyWellbore item in stratigraphyList)
                        {
                            // The break stops at the first record with this id, so each wellbore
                            // is added once.
                            if (map.ContentId.ToString().Equals(item.referenceContentId))
                            {
                                mapObjectList.Add(map);
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Handles the group dropdown. If it is back at Any, the litho list is rebuilt from the
        /// formation dropdown instead. If that is also at Any, FormationFilter looks for a
        /// formation named "Any formation", finds none and leaves the list empty, which
        /// HighlightMapObjects then treats as no litho limit.
        /// </summary>
        private void UpdateGroupFilter(int i)
        {
            // Remembered so UpdateDropdownsOptions keeps this dropdown's options.
            _dropdownActivated = dropdownActivated.group;
            if (_content.DropdownGroup.value == 0)
            {
                FormationFilter(_content.DropdownFormation.options[_content.DropdownFormation.value].text);
            }
            else GroupFilter(_content.DropdownGroup.options[i].text);                
            // Recombines all three lists and updates the map and the other dropdowns.
            HighlightMapObjects();
        }
        /// <summary>
        /// Mirror of UpdateGroupFilter: with the formation at Any, the group dropdown decides the
        /// litho list.
        /// </summary>
        private void UpdateFormationFilter(int i)
        {
            _dropdownActivated = dropdownActivated.formation;
            if (_content.DropdownFormation.value == 0)
            {
                GroupFilter(_content.DropdownGroup.options[_content.DropdownGroup.value].text);
            }
            else FormationFilter(_content.DropdownFormation.options[i].text);
            HighlightMapObjects();
        }
        /// <summary>
        /// Handles the chrono system dropdown. When it returns to Any, the chrono list is rebuilt
        /// from series if set, otherwise from stages. If stages is also at Any, StagesFilter
        /// searches for a stage named "Any stage", finds none, and the empty list means no chrono
        /// limit.
        /// </summary>
        private void UpdateSystemFilter(int i)
        {
           _dropdownActivated = dropdownActivated.system;
            if (_content.DropdownChronoSystem.value == 0)
            {
                if (_content.DropdownChronoSeries.value != 0)
                {
                    SeriesFilter(_content.DropdownChronoSeries.options[_content.DropdownChronoSeries.value].text);
                }
                else StagesFilter(_content.DropdownChronoStages.options[_content.DropdownChronoStages.value].text);
            }
            else SystemFilter(_content.DropdownChronoSystem.options[i].text);
            HighlightMapObjects();
        }
        /// <summary>
        /// With series back at Any, the fallback order is stages, then system.
        /// </summary>
        private void UpdateSeriesFilter(int i)
        {
            _dropdownActivated = dropdownActivated.series;
            if (_content.DropdownChronoSeries.value == 0)
            {
                if (_content.DropdownChronoStages.value != 0)
                {
                    StagesFilter(_content.DropdownChronoStages.options[_content.DropdownChronoStages.value].text);
                }
                else SystemFilter(_content.DropdownChronoSystem.options[_content.DropdownChronoSystem.value].text);
            }
            else SeriesFilter(_content.DropdownChronoSeries.options[i].text);
            HighlightMapObjects();
        }
        /// <summary>
        /// With stages back at Any, the fallback order is system, then series.
        /// </summary>
        private void UpdateStagesFilter(int i)
        {
            _dropdownActivated = dropdownActivated.stages;
            if (_content.DropdownChronoStages.value == 0)
            {
                if (_content.DropdownChronoSystem.value != 0)
                {
                    SystemFilter(_content.DropdownChronoSystem.options[_content.DropdownChronoSystem.value].text);
                }
                else SeriesFilter(_content.DropdownChronoSeries.options[_content.DropdownChronoSeries.value].text);
            }
            else StagesFilter(_content.DropdownChronoStages.options[i].text);
            HighlightMapObjects();
        }
        /// <summary>
        /// Handles the 2nd order dropdown with the same fallback pattern as the chrono handlers:
        /// 3rd order if set, otherwise 4th order.
        /// </summary>
        private void UpdateSecondOrderFilter(int i)
        {
            _dropdownActivated = dropdownActivated.secondOrder;
            if (_content.Dropdown2ndOrder.value == 0)
            {
                if (_content.Dropdown3rdOrder.value != 0)
                {
                    ThirdOrderFilter(_content.Dropdown3rdOrder.options[_content.Dropdown3rdOrder.value].text);
                }
                else FourthOrderFilter(_content.Dropdown4thOrder.options[_content.Dropdown4thOrder.value].text);
            }
            else SecondOrderFilter(_content.Dropdown2ndOrder.options[i].text);
            HighlightMapObjects();
        }
        /// <summary>
        /// With 3rd order at Any, this falls back to 4th order, then 2nd order.
        /// </summary>
        private void UpdateThirdOrderFilter(int i)
        {
            _dropdownActivated = dropdownActivated.thirdOrder;
            if (_content.Dropdown3rdOrder.value == 0)
            {
                if (_content.Dropdown4thOrder.value != 0)
                {
                    FourthOrderFilter(_content.Dropdown4thOrder.options[_content.Dropdown4thOrder.value].text);
                }
                else SecondOrderFilter(_content.Dropdown2ndOrder.options[_content.Dropdown2ndOrder.value].text);
            }
            else ThirdOrderFilter(_content.Dropdown3rdOrder.options[i].text);
            HighlightMapObjects();
        }
        /// <summary>
        /// With 4th order at Any, this falls back to 2nd order, then 3rd order.
        /// </summary>
        private void UpdateFourthOrderFilter(int i)
        {
            _dropdownActivated = dropdownActivated.fourthOrder;
            if (_content.Dropdown4thOrder.value == 0)
            {
                if (_content.Dropdown2ndOrder.value != 0)
                {
                    SecondOrderFilter(_content.Dropdown2ndOrder.options[_content.Dropdown2ndOrder.value].text);
                }
                else ThirdOrderFilter(_content.Dropdown3rdOrder.options[_content.Dropdown3rdOrder.value].text);
            }
            else FourthOrderFilter(_content.Dropdown4thOrder.options[i].text);
            HighlightMapObjects();
        }

        /// <summary>
        /// Rebuilds lithostratigraphyIDs for a chosen group name, taking the first group with that
        /// name in each wellbore. With the formation dropdown at Any, the group's full depth range
        /// is stored. Otherwise the wellbore is kept only if a formation with the selected name
        /// overlaps the group after ReduceOuters trims the formation, and the intersection is
        /// stored. Example: group 1000 to 1500 and formation 1500 to 1700 give a trimmed formation
        /// starting at 1500.1, so a shared boundary alone does not match.
        /// </summary>
        private void GroupFilter(string value)
        {
            int index = _content.DropdownFormation.value;
            string temp = _content.DropdownFormation.options[index].text;

            lithostratigraphyIDs.Clear();
            foreach (var item in stratigraphyList)
            {
                LithoStratigraphy selected = null;
                foreach (var etem in item.lithoStratigraphy.Groups)
                {
                    if (etem.FormationName.Equals(value))
                    {
                        if (index == 0)
                        {
                            // The group itself is stored as the litho unit, with no formation
                            // limit.
                            lithostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, etem.DepthRange, etem));
                            break;
                        }
                        selected = etem;
                        break;
                    }
                }
                if (selected != null && index != 0)
                {
                    foreach (var etem in item.lithoStratigraphy.Formations)
                    {
                        if (etem.FormationName.Equals(temp))
                        {
                            // Trimming before both the overlap test and the intersection keeps
                            // range edges that merely touch from counting.
                            if (selected.DepthRange.Overlaps(ReduceOuters(etem.DepthRange)))
                            {
                                FloatRange join = selected.DepthRange.Intersection(ReduceOuters(etem.DepthRange));
                                // Stores the group as the matched unit, with the narrowed range as
                                // its depth limit.
                                lithostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, join, selected));
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Counterpart of GroupFilter for a chosen formation. The formation's range is trimmed and
        /// intersected with a group named in the group dropdown, and the formation is stored as the
        /// matched unit.
        /// </summary>
        private void FormationFilter(string value)
        {
            int formIndex = _content.DropdownGroup.value;
            string temp = _content.DropdownGroup.options[formIndex].text;
            lithostratigraphyIDs.Clear();
            foreach (var item in stratigraphyList)
            {
                LithoStratigraphy selected = null;
                foreach (var etem in item.lithoStratigraphy.Formations)
                {
                    if (etem.FormationName.Equals(value))
                    {
                        if (formIndex == 0)
                        {
                            lithostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, etem.DepthRange, etem));
                            break;
                        }
                        selected = etem;
                        break;
                    }
                }
                if (selected != null && formIndex != 0)
                {
                    foreach (var etem in item.lithoStratigraphy.Groups)
                    {
                        if (etem.FormationName.Equals(temp))
                        {
                            if (etem.DepthRange.Overlaps(ReduceOuters(selected.DepthRange)))
                            {
                                FloatRange join = etem.DepthRange.Intersection(ReduceOuters(selected.DepthRange));
                                lithostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, join, selected));
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds chronostratigraphyIDs for a chosen system, narrowed by series and stage when
        /// those dropdowns are set. The system range is intersected with a trimmed series range,
        /// then with a trimmed stage range. If both series and stage are set and no stage of that
        /// name overlaps, the wellbore gets no entry. Example: series 1200 to 1600 is trimmed to
        /// 1200.1 to 1599.9 before being compared with the system range.
        /// </summary>
        private void SystemFilter(string value)
        {
            int serIndex = _content.DropdownChronoSeries.value;
            int staIndex = _content.DropdownChronoStages.value;
            string tempSe = _content.DropdownChronoSeries.options[serIndex].text;
            string tempSt = _content.DropdownChronoStages.options[staIndex].text;
            chronostratigraphyIDs.Clear();
            foreach (var item in stratigraphyList)
            {
                ChronoStratigraphy selected = null;
                foreach (var etem in item.chronoStratigraphy.System)
                {
                    if (etem.StageName.Equals(value))
                    {
                        // With series and stage both at Any, the system's full range is stored at
                        // once.
                        if (serIndex == 0 && staIndex == 0)
                        {
                            chronostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, etem.DepthRange, null, etem));
                            break;
                        }
                        
                        selected = etem;
                        break;
                    }
                }
                if (selected != null)
                {
                    if (serIndex != 0)
                    {
                        foreach (var etem in item.chronoStratigraphy.Series)
                        {
                            if (etem.StageName.Equals(tempSe))
                            {
                                if (selected.DepthRange.Overlaps(ReduceOuters(etem.DepthRange)))
                                {
                                    FloatRange join = selected.DepthRange.Intersection(ReduceOuters(etem.DepthRange));
                                    // Stage is also set: only a stage overlapping the already
                                    // narrowed range completes the match.
                                    if (staIndex != 0)
                                    {
                                        foreach (var rtem in item.chronoStratigraphy.Stage)
                                        {
                                            if (rtem.StageName.Equals(tempSt) && join.Overlaps(ReduceOuters(rtem.DepthRange)))
                                            {
                                                FloatRange join2 = join.Intersection(ReduceOuters(rtem.DepthRange));
                                                chronostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, join2, null, selected));
                                                break;
                                            }
                                        }
                                        // This break ends the series loop whether or not a stage
                                        // matched, so a later series of the same name is not
                                        // tried.
                                        break;
                                    }
                                    // Series set but stage at Any: the system and series range is
                                    // stored.
                                    chronostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, join, null, selected));
                                    break;
                                }
                            }
                        }
                    }
                    else if (staIndex != 0)
                    {
                        // Only the stage is set: the system range is intersected with the trimmed
                        // stage range.
                        foreach (var etem in item.chronoStratigraphy.Stage)
                        {
                            if (etem.StageName.Equals(tempSt))
                            {
                                if (selected.DepthRange.Overlaps(ReduceOuters(etem.DepthRange)))
                                {
                                    FloatRange join = selected.DepthRange.Intersection(ReduceOuters(etem.DepthRange));
                                    chronostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, join, null, selected));
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern as SystemFilter for a chosen series, narrowed by system and then stage.
        /// Here the system range is the untrimmed side, and the series range is trimmed before the
        /// overlap test.
        /// </summary>
        private void SeriesFilter(string value)
        {
            int sysIndex = _content.DropdownChronoSystem.value;
            int staIndex = _content.DropdownChronoStages.value;
            string tempSy = _content.DropdownChronoSystem.options[sysIndex].text;
            string tempSt = _content.DropdownChronoStages.options[staIndex].text;

            chronostratigraphyIDs.Clear();
            foreach (var item in stratigraphyList)
            {
                ChronoStratigraphy selected = null;
                foreach (var etem in item.chronoStratigraphy.Series)
                {
                    if (etem.StageName.Equals(value))
                    {
                        if (sysIndex == 0 && staIndex == 0)
                        {
                            chronostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, etem.DepthRange, null, etem));
                            break;
                        }
                        selected = etem;
                        break;
                    }
                }
                if (selected != null)
                {
                    if (sysIndex != 0)
                    {
                        foreach (var etem in item.chronoStratigraphy.System)
                        {
                            if (etem.StageName.Equals(tempSy))
                            {
                                if (etem.DepthRange.Overlaps(ReduceOuters(selected.DepthRange)))
                                {
                                    FloatRange join = etem.DepthRange.Intersection(ReduceOuters(selected.DepthRange));
                                    if (staIndex != 0)
                                    {
                                        foreach (var rtem in item.chronoStratigraphy.Stage)
                                        {
                                            if (rtem.StageName.Equals(tempSt) && join.Overlaps(ReduceOuters(rtem.DepthRange)))
                                            {
                                                FloatRange join2 = join.Intersection(ReduceOuters(rtem.DepthRange));
                                                chronostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, join2, null, selected));
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                    chronostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, join, null, selected));
                                    break;
                                }
                            }
                        }
                    }
                    else if (staIndex != 0)
                    {
                        foreach (var etem in item.chronoStratigraphy.Stage)
                        {
                            if (etem.StageName.Equals(tempSt))
                            {
                                if (etem.DepthRange.Overlaps(ReduceOuters(selected.DepthRange)))
                                {
                                    FloatRange join = etem.DepthRange.Intersection(ReduceOuters(selected.DepthRange));
                                    chronostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, join, null, selected));
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern for a chosen stage, narrowed by system and then series. When both are set,
        /// the series range is tested against the trimmed system and stage range rather than
        /// trimming the series.
        /// </summary>
        private void StagesFilter(string value)
        {
            int sysIndex = _content.DropdownChronoSystem.value;
            int serIndex = _content.DropdownChronoSeries.value;
            string tempSy = _content.DropdownChronoSystem.options[sysIndex].text;
            string tempSe = _content.DropdownChronoSeries.options[serIndex].text;

            chronostratigraphyIDs.Clear();
            foreach (var item in stratigraphyList)
            {
                ChronoStratigraphy selected = null;
                foreach (var etem in item.chronoStratigraphy.Stage)
                {
                    if (etem.StageName.Equals(value))
                    {
                        if (sysIndex == 0 && serIndex == 0)
                        {
                            chronostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, etem.DepthRange, null, etem));
                            break;
                        }
                        selected = etem;
                        break;
                    }
                }
                if (selected != null)
                {
                    if (sysIndex != 0)
                    {
                        foreach (var etem in item.chronoStratigraphy.System)
                        {
                            if (etem.StageName.Equals(tempSy))
                            {
                                if (etem.DepthRange.Overlaps(ReduceOuters(selected.DepthRange)))
                                {
                                    FloatRange join = etem.DepthRange.Intersection(ReduceOuters(selected.DepthRange));
                                    if (serIndex != 0)
                                    {
                                        foreach (var rtem in item.chronoStratigraphy.Series)
                                        {
                                            if (rtem.StageName.Equals(tempSe))
                                            {
                                                // Here the already narrowed range is trimmed again
                                                // instead of the series range.
                                                if (rtem.DepthRange.Overlaps(ReduceOuters(join)))
                                                {
                                                    FloatRange join2 = rtem.DepthRange.Intersection(ReduceOuters(join));
                                                    chronostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, join2, null, selected));
                                                    break;
                                                }
                                            }
                                        }
                                        break;
                                    }
                                    chronostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, join, null, selected));
                                    break;
                                }
                            }
                        }
                    }
                    else if (serIndex != 0)
                    {
                        foreach (var etem in item.chronoStratigraphy.Series)
                        {
                            if (etem.StageName.Equals(tempSe))
                            {
                                if (etem.DepthRange.Overlaps(ReduceOuters(selected.DepthRange)))
                                {
                                    FloatRange join = etem.DepthRange.Intersection(ReduceOuters(selected.DepthRange));
                                    chronostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, join, null, selected));
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Rebuilds sequencesIDs for a chosen 2nd order sequence, narrowed by 3rd and then 4th
        /// order when set. It uses the same trimming and stop rules as SystemFilter, and each
        /// stored entry carries the 2nd order sequence as its matched unit.
        /// </summary>
        private void SecondOrderFilter(string value)
        {
            int thirdIndex = _content.Dropdown3rdOrder.value;
            int fourthIndex = _content.Dropdown4thOrder.value;
            string tempThird = _content.Dropdown3rdOrder.options[thirdIndex].text;
            string tempFourt = _content.Dropdown4thOrder.options[fourthIndex].text;

            sequencesIDs.Clear();
            foreach (var item in stratigraphyList)
            {
                SequenceStratigraphy selected = null;
                foreach (var etem in item.sequenceStratigraphy.SecondOrder)
                {
                    if (etem.SequenceName.Equals(value))
                    {
                        if (thirdIndex == 0 && fourthIndex == 0)
                        {
                            // Both other orders at Any: the sequence's full range is stored.
                            sequencesIDs.Add(new GenericStatrigraphy(item.referenceContentId, etem.DepthRange, null, null, etem));
                            break;
                        }
                        selected = etem;
                        break;
                    }
                }
                if (selected != null)
                {
                    if (thirdIndex != 0)
                    {
                        foreach (var etem in item.sequenceStratigraphy.ThirdOrder)
                        {
                            if (etem.SequenceName.Equals(tempThird))
                            {
                                if (selected.DepthRange.Overlaps(ReduceOuters(etem.DepthRange)))
                                {
                                    FloatRange join = selected.DepthRange.Intersection(ReduceOuters(etem.DepthRange));
                                    if (fourthIndex != 0)
                                    {
                                        foreach (var rtem in item.sequenceStratigraphy.FourthOrder)
                                        {
                                            if (rtem.SequenceName.Equals(tempFourt) && join.Overlaps(ReduceOuters(rtem.DepthRange)))
                                            {
                                                FloatRange join2 = join.Intersection(ReduceOuters(rtem.DepthRange));
                                                sequencesIDs.Add(new GenericStatrigraphy(item.referenceContentId, join2, null, null, selected));
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                    sequencesIDs.Add(new GenericStatrigraphy(item.referenceContentId, join, null, null, selected));
                                    break;
                                }
                            }
                        }
                    }
                    else if (fourthIndex != 0)
                    {
                        foreach (var etem in item.sequenceStratigraphy.FourthOrder)
                        {
                            if (etem.SequenceName.Equals(tempFourt))
                            {
                                if (selected.DepthRange.Overlaps(ReduceOuters(etem.DepthRange)))
                                {
                                    FloatRange join = selected.DepthRange.Intersection(ReduceOuters(etem.DepthRange));
                                    sequencesIDs.Add(new GenericStatrigraphy(item.referenceContentId, join, null, null, selected));
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same for a chosen 3rd order sequence, narrowed by 2nd and then 4th order.
        /// </summary>
        private void ThirdOrderFilter(string value)
        {
            int secIndex = _content.Dropdown2ndOrder.value;
            int fourthIndex = _content.Dropdown4thOrder.value;
            string tempSec = _content.Dropdown2ndOrder.options[secIndex].text;
            string tempFourt = _content.Dropdown4thOrder.options[fourthIndex].text;

            sequencesIDs.Clear();
            foreach (var item in stratigraphyList)
            {
                SequenceStratigraphy selected = null;
                foreach (var etem in item.sequenceStratigraphy.ThirdOrder)
                {
                    if (etem.SequenceName.Equals(value))
                    {
                        if (secIndex == 0 && fourthIndex == 0)
                        {
                            sequencesIDs.Add(new GenericStatrigraphy(item.referenceContentId, etem.DepthRange, null, null, etem));
                            break;
                        }
                        selected = etem;
                        break;
                    }
                }
                if (selected != null)
                {
                    if (secIndex != 0)
                    {
                        foreach (var etem in item.sequenceStratigraphy.SecondOrder)
                        {
                            if (etem.SequenceName.Equals(tempSec))
                            {
                                if (selected.DepthRange.Overlaps(ReduceOuters(etem.DepthRange)))
                                {
                                    FloatRange join = selected.DepthRange.Intersection(ReduceOuters(etem.DepthRange));
                                    if (fourthIndex != 0)
                                    {
                                        foreach (var rtem in item.sequenceStratigraphy.FourthOrder)
                                        {
                                            if (rtem.SequenceName.Equals(tempFourt) && join.Overlaps(ReduceOuters(rtem.DepthRange)))
                                            {
                                                FloatRange join2 = join.Intersection(ReduceOuters(rtem.DepthRange));
                                                sequencesIDs.Add(new GenericStatrigraphy(item.referenceContentId, join2, null, null, selected));
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                    sequencesIDs.Add(new GenericStatrigraphy(item.referenceContentId, join, null, null, selected));
                                    break;
                                }
                            }
                        }
                    }
                    else if (fourthIndex != 0)
                    {
                        foreach (var etem in item.sequenceStratigraphy.FourthOrder)
                        {
                            if (etem.SequenceName.Equals(tempFourt))
                            {
                                if (selected.DepthRange.Overlaps(ReduceOuters(etem.DepthRange)))
                                {
                                    FloatRange join = selected.DepthRange.Intersection(ReduceOuters(etem.DepthRange));
                                    sequencesIDs.Add(new GenericStatrigraphy(item.referenceContentId, join, null, null, selected));
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same for a chosen 4th order sequence, narrowed by 2nd and then 3rd order.
        /// </summary>
        private void FourthOrderFilter(string value)
        {
            int secIndex = _content.Dropdown2ndOrder.value;
            int thirdIndex = _content.Dropdown3rdOrder.value;
            string tempSec = _content.Dropdown2ndOrder.options[secIndex].text;
            string tempThird = _content.Dropdown3rdOrder.options[thirdIndex].text;

            sequencesIDs.Clear();
            foreach (var item in stratigraphyList)
            {
                SequenceStratigraphy selected = null;
                foreach (var etem in item.sequenceStratigraphy.FourthOrder)
                {
                    if (etem.SequenceName.Equals(value))
                    {
                        if (secIndex == 0 && thirdIndex == 0)
                        {
                            sequencesIDs.Add(new GenericStatrigraphy(item.referenceContentId, etem.DepthRange, null, null, etem));
                            break;
                        }
                        selected = etem;
                        break;
                    }
                }
                if (selected != null)
                {
                    if (secIndex != 0)
                    {
                        foreach (var etem in item.sequenceStratigraphy.SecondOrder)
                        {
                            if (etem.SequenceName.Equals(tempSec))
                            {
                                if (selected.DepthRange.Overlaps(ReduceOuters(etem.DepthRange)))
                                {
                                    FloatRange join = selected.DepthRange.Intersection(ReduceOuters(etem.DepthRange));
                                    if (thirdIndex != 0)
                                    {
                                        foreach (var rtem in item.sequenceStratigraphy.ThirdOrder)
                                        {
                                            if (rtem.SequenceName.Equals(tempThird) && join.Overlaps(ReduceOuters(rtem.DepthRange)))
                                            {
                                                FloatRange join2 = join.Intersection(ReduceOuters(rtem.DepthRange));
                                                sequencesIDs.Add(new GenericStatrigraphy(item.referenceContentId, join2, null, null, selected));
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                    sequencesIDs.Add(new GenericStatrigraphy(item.referenceContentId, join, null, null, selected));
                                    break;
                                }
                            }
                        }
                    }
                    else if (thirdIndex != 0)
                    {
                        foreach (var etem in item.sequenceStratigraphy.ThirdOrder)
                        {
                            if (etem.SequenceName.Equals(tempThird))
                            {
                                if (selected.DepthRange.Overlaps(ReduceOuters(etem.DepthRange)))
                                {
                                    FloatRange join = selected.DepthRange.Intersection(ReduceOuters(etem.DepthRange));
                                    sequencesIDs.Add(new GenericStatrigraphy(item.referenceContentId, join, null, null, selected));
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Combines the three ID lists into the final set of matching wellbores and applies it to
        /// the map; if every dropdown is at index 0, it hands over to ResetFilters instead.
        /// Otherwise each sequence entry is paired with the first chrono and litho entries of the
        /// same wellbore, and their depth limits are intersected into one window. A wellbore passes
        /// only if the windows keep overlapping, and passing wellbores get the chosen visualization
        /// and window depths. The remaining dropdowns are then narrowed, and every wellbore map
        /// object is marked matched or not under filterID.
        /// </summary>
        private void HighlightMapObjects()
        {
            mapObjectList.Clear();
            List<stratigraphyWellbore> finalList = new List<stratigraphyWellbore>();

            // Any non-zero index means at least one filter is active.
            if (_content.DropdownGroup.value != 0 || _content.DropdownFormation.value != 0 || _content.DropdownChronoSystem.value != 0 ||
                _content.DropdownChronoSeries.value != 0 || _content.DropdownChronoStages.value != 0 || _content.Dropdown2ndOrder.value != 0 ||
                _content.Dropdown3rdOrder.value != 0 || _content.Dropdown4thOrder.value != 0)
            {
                // A list that is empty because its dropdowns are all at Any is filled with
                // FloatRange.Zero entries for every wellbore, so that kind sets no limit. A list
                // that is empty while one of its dropdowns is set stays empty, and then no
                // wellbore can pass: an empty sequence list gives nothing to iterate, and an empty
                // chrono or litho list gives no partner.
                if (lithostratigraphyIDs.Count == 0 && _content.DropdownGroup.value == 0 && _content.DropdownFormation.value == 0)
                {
                    foreach (stratigraphyWellbore item in stratigraphyList)
                    {
                        lithostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, FloatRange.Zero));
                    }
                }
                if (chronostratigraphyIDs.Count == 0 && _content.DropdownChronoSystem.value == 0 && _content.DropdownChronoSeries.value == 0 && _content.DropdownChronoStages.value == 0)
                {
                    foreach (stratigraphyWellbore item in stratigraphyList)
                    {
                        chronostratigraphyIDs.Add(new GenericStatrigraphy(item.referenceContentId, FloatRange.Zero));
                    }
                }
                if (sequencesIDs.Count == 0 && _content.Dropdown2ndOrder.value == 0 && _content.Dropdown3rdOrder.value == 0 && _content.Dropdown4thOrder.value == 0)
                {
                    foreach (stratigraphyWellbore item in stratigraphyList)
                    {
                        sequencesIDs.Add(new GenericStatrigraphy(item.referenceContentId, FloatRange.Zero));
                    }
                }

                // Sequence entries drive the loop, and each one is a candidate wellbore.
                foreach (GenericStatrigraphy item in sequencesIDs)
                {
                    bool availableCheck = false;
                    // minDepth and maxDepth are overwritten from depthConstraint whenever
                    // availableCheck becomes true.
                    float minDepth = 0;
                    float maxDepth = float.PositiveInfinity;
                    FloatRange depthConstraint = FloatRange.Zero;
                    foreach (GenericStatrigraphy etem in chronostratigraphyIDs)
                    {
                        if (etem.referenceContentId.Equals(item.referenceContentId))
                        {
                            // A sequence limit, if any, seeds the window.
                            if (item.depthRangeToCheck != FloatRange.Zero)
                            {
                                depthConstraint = item.depthRangeToCheck;
                            }
                            // Both sequence and chrono carry limits but the chrono range misses
                            // the trimmed sequence range, so the wellbore is rejected.
                            if (item.depthRangeToCheck != FloatRange.Zero && etem.depthRangeToCheck != FloatRange.Zero &&
                                !etem.depthRangeToCheck.Overlaps(ReduceOuters(depthConstraint)))
                            {
                                break;
                            }
                            foreach (GenericStatrigraphy rtem in lithostratigraphyIDs)
                            {
                                if (rtem.referenceContentId.Equals(etem.referenceContentId))
                                {
                                    // Folds the chrono limit into the window. It is taken as is
                                    // when there is no sequence limit, and intersected with the
                                    // trimmed chrono range when there is one.
                                    if (etem.depthRangeToCheck != FloatRange.Zero && depthConstraint == FloatRange.Zero)
                                    {
                                        depthConstraint = etem.depthRangeToCheck;
                                    }
                                    else if (etem.depthRangeToCheck != FloatRange.Zero && depthConstraint != FloatRange.Zero)
                                    {
                                        depthConstraint = item.depthRangeToCheck.Intersection(ReduceOuters(etem.depthRangeToCheck));
                                    }

                                    // The litho entry passes if it sets no limit, or if chrono has
                                    // a limit and the litho range overlaps the trimmed window. The
                                    // window is then narrowed by the litho range. Example: with
                                    // chrono 1200 to 1800, the window is compared against the
                                    // chrono range trimmed to 1200.1 to 1799.9, and a litho range
                                    // of 1300 to 1350 overlapping that window passes.
                                    if (rtem.depthRangeToCheck == FloatRange.Zero || (etem.depthRangeToCheck != FloatRange.Zero &&
                                        rtem.depthRangeToCheck.Overlaps(ReduceOuters(depthConstraint))))
                                    {
                                        availableCheck = true;
                                        if (item.depthRangeToCheck != FloatRange.Zero && rtem.depthRangeToCheck != FloatRange.Zero)
                                        {
                                            depthConstraint = rtem.depthRangeToCheck.Intersection(ReduceOuters(depthConstraint));
                                        }
                                        else if (etem.depthRangeToCheck != FloatRange.Zero && rtem.depthRangeToCheck != FloatRange.Zero)
                                        {
                                            depthConstraint = rtem.depthRangeToCheck.Intersection(ReduceOuters(depthConstraint));
                                        }
                                        else if (rtem.depthRangeToCheck != FloatRange.Zero)
                                        {
                                            depthConstraint = rtem.depthRangeToCheck;
                                        }
                                        minDepth = depthConstraint.From;
                                        maxDepth = depthConstraint.To;
                                        break;
                                    }
                                    // Chrono had a limit and litho failed the overlap test, so the
                                    // wellbore is rejected.
                                    if (etem.depthRangeToCheck != FloatRange.Zero)
                                    {
                                        break;
                                    }
                                    // From here chrono sets no limit and litho does. If a sequence
                                    // limit exists and the litho range misses it once trimmed, the
                                    // wellbore is rejected; otherwise the window is narrowed by,
                                    // or taken from, the litho range.
                                    if (item.depthRangeToCheck != FloatRange.Zero && !rtem.depthRangeToCheck.Overlaps(ReduceOuters(item.depthRangeToCheck)))
                                    {
                                        break;
                                    }
                                    availableCheck = true;
                                    if (item.depthRangeToCheck != FloatRange.Zero && rtem.depthRangeToCheck != FloatRange.Zero)
                                    {
                                        depthConstraint = rtem.depthRangeToCheck.Intersection(ReduceOuters(depthConstraint));
                                    }
                                    else if (etem.depthRangeToCheck != FloatRange.Zero && rtem.depthRangeToCheck != FloatRange.Zero)
                                    {
                                        depthConstraint = rtem.depthRangeToCheck.Intersection(ReduceOuters(depthConstraint));
                                    }
                                    else if (rtem.depthRangeToCheck != FloatRange.Zero)
                                    {
                                        depthConstraint = rtem.depthRangeToCheck;
                                    }
                                    minDepth = depthConstraint.From;
                                    maxDepth = depthConstraint.To;
                                    break;
                                }
                            }
                            // Only the first chrono entry for this wellbore is considered.
                            break;
                        }
                    }
                    
                    if (availableCheck)
                    {
                        // The dropdown index is cast to Visualization, matching the option order
                        // built in InitPanel.
                        stratigraphyWellbore.Visualization visual = (stratigraphyWellbore.Visualization)_content.DropdownVisualization.value;
                        foreach (stratigraphyWellbore wellItem in stratigraphyList)
                        {
                            if (item.referenceContentId.Equals(wellItem.referenceContentId))
                            {
                                // The record from stratigraphyList itself is changed and added
                                // rather than a copy. Display, TopDepth and BaseDepth therefore
                                // stay on the shared record that map objects later receive.
                                wellItem.Display = visual;
                                finalList.Add(wellItem);
                                finalList[finalList.Count - 1].TopDepth = minDepth;
                                finalList[finalList.Count - 1].BaseDepth = maxDepth;
                                break;
                            }
                        }
                    }
                }
                // Narrows the other dropdowns to units inside the matched windows; this also
                // rebuilds the ID lists from what the dropdowns then show.
                UpdateDropdownsOptions(finalList);
            }
            else { ResetFilters(); return; }

            // Every wellbore map object is visited. Matching ones get a positive filter match
            // under filterID and their combined record; all others are cleared and get a negative
            // match.
            Singleton<ContentManager>.Instance.TryGetDataTypeContent(Dorvorio.Shared.Models.Internal.DataManagement.DataType.Wellbore, out DataTypeContent wellboreProjectionGroup);
            foreach (MapObject item in wellboreProjectionGroup.MapObjects)
            {
                bool availableCheck = false;
                foreach (var etem in finalList)
                {
                    // Matches by ContentId text, the same string comparison used by
                    // FillMapObjectList.
                    if (item.ContentId.ToString().Equals(etem.referenceContentId))
                    {
                        item.SetFilterMatch(filterID, true);
                        item.showStratigraphy.Value = etem;
                        mapObjectList.Add(item);
                        availableCheck = true;
                        break;
                    }
                }
                if (!availableCheck)
                {
                    item.showStratigraphy.Value = null;
                    item.SetFilterMatch(filterID, false);
                }
            }
            // Re-applies the visualization to the listed wellbores through ChangeVisualization's
            // null-then-reassign step.
            ChangeVisualization(_content.DropdownVisualization.value);
            _content.MapObjectList.TryRefresh();
        }

        /// <summary>
        /// Shrinks a range by 0.1 at each end so that ranges touching only at a boundary are not
        /// treated as overlapping. Example: 1000 to 1500 becomes 1000.1 to 1499.9. A range narrower
        /// than 0.2 comes out with From above To; for example, 100 to 100.1 becomes about 100.1 to
        /// 100.0.
        /// </summary>
        private FloatRange ReduceOuters(FloatRange floatRange)
        {
            return new FloatRange(floatRange.From+0.1f, floatRange.To-0.1f);
        }
        
        /// <summary>
        /// Narrows the eight dropdowns to units found in the matched wellbores. Listeners are
        /// removed first because assigning value raises onValueChanged, which would re-enter the
        /// Update handlers mid-rebuild; they are re-added at the end. The dropdown named by
        /// _dropdownActivated is left untouched unless it is at Any, so the one just changed keeps
        /// its full choices.
        /// </summary>
        private void UpdateDropdownsOptions(List<stratigraphyWellbore> list)
        {
            List<string> lithoStratigraphyFormation = new List<string>();
            List<string> lithoStratigraphyGroup = new List<string>();
            List<string> chronoStratigraphySystem = new List<string>();
            List<string> chronoStratigraphySeries = new List<string>();
            List<string> chronoStratigraphyStages = new List<string>();
            List<string> sequenceStratigraphySecOrder = new List<string>();
            List<string> sequenceStratigraphyThirdOrder = new List<string>();
            List<string> sequenceStratigraphyFourthOrder = new List<string>();

            _content.DropdownGroup.onValueChanged.RemoveListener(UpdateGroupFilter);
            _content.DropdownFormation.onValueChanged.RemoveListener(UpdateFormationFilter);
            _content.DropdownChronoSystem.onValueChanged.RemoveListener(UpdateSystemFilter);
            _content.DropdownChronoSeries.onValueChanged.RemoveListener(UpdateSeriesFilter);
            _content.DropdownChronoStages.onValueChanged.RemoveListener(UpdateStagesFilter);
            _content.Dropdown2ndOrder.onValueChanged.RemoveListener(UpdateSecondOrderFilter);
            _content.Dropdown3rdOrder.onValueChanged.RemoveListener(UpdateThirdOrderFilter);
            _content.Dropdown4thOrder.onValueChanged.RemoveListener(UpdateFourthOrderFilter);

            foreach (stratigraphyWellbore wellItem in list)
            {
                // isZero holds this wellbore's trimmed window, or FloatRange.Zero when it has
                // none, in which case every unit of the wellbore is offered.
                FloatRange isZero = FloatRange.Zero;

                // A window is used only when both depths are non-zero. Example: top 1200 and base
                // 1400 give 1200.1 to 1399.9, so a formation spanning 1400 to 1600 is not offered.
                if (wellItem.TopDepth != 0 && wellItem.BaseDepth != 0)
                {
                    isZero = ReduceOuters(new FloatRange(wellItem.TopDepth, wellItem.BaseDepth));
                }
                // Skipped for the dropdown that just fired, unless it was set back to Any.
                if (_dropdownActivated != dropdownActivated.group || _content.DropdownGroup.value == 0)
                {
                    foreach (LithoStratigraphy lithoItem in wellItem.lithoStratigraphy.Groups)
                    {
                        if (isZero.Equals(FloatRange.Zero) || isZero.Overlaps(lithoItem.DepthRange))
                        {
                            lithoStratigraphyGroup.Add(lithoItem.FormationName);
                        }
                    }
                }
                if (_dropdownActivated != dropdownActivated.formation || _content.DropdownFormation.value == 0)
                {
                    foreach (LithoStratigraphy lithoItem in wellItem.lithoStratigraphy.Formations)
                    {
                        if (isZero.Equals(FloatRange.Zero) || isZero.Overlaps(lithoItem.DepthRange))
                        {
                            lithoStratigraphyFormation.Add(lithoItem.FormationName);
                        }
                    }
                }
                if (_dropdownActivated != dropdownActivated.system || _content.DropdownChronoSystem.value == 0)
                {
                    foreach (ChronoStratigraphy chronoItem in wellItem.chronoStratigraphy.System)
                    {
                        if (isZero.Equals(FloatRange.Zero) || isZero.Overlaps(chronoItem.DepthRange))
                        {
                            chronoStratigraphySystem.Add(chronoItem.StageName);
                        }
                    }
                }
                if (_dropdownActivated != dropdownActivated.series || _content.DropdownChronoSeries.value == 0)
                {
                    foreach (ChronoStratigraphy chronoItem in wellItem.chronoStratigraphy.Series)
                    {
                        if (isZero.Equals(FloatRange.Zero) || isZero.Overlaps(chronoItem.DepthRange))
                        {
                            chronoStratigraphySeries.Add(chronoItem.StageName);
                        }
                    }
                }
                if (_dropdownActivated != dropdownActivated.stages || _content.DropdownChronoStages.value == 0)
                {
                    foreach (ChronoStratigraphy chronoItem in wellItem.chronoStratigraphy.Stage)
                    {
                        if (isZero.Equals(FloatRange.Zero) || isZero.Overlaps(chronoItem.DepthRange))
                        {
                            chronoStratigraphyStages.Add(chronoItem.StageName);
                        }
                    }
                }
                if (_dropdownActivated != dropdownActivated.secondOrder || _content.Dropdown2ndOrder.value == 0)
                {
                    foreach (SequenceStratigraphy sequenceItem in wellItem.sequenceStratigraphy.SecondOrder)
                    {
                        if (isZero.Equals(FloatRange.Zero) || isZero.Overlaps(sequenceItem.DepthRange))
                        {
                            sequenceStratigraphySecOrder.Add(sequenceItem.SequenceName);
                        }
                    }
                }
                if (_dropdownActivated != dropdownActivated.thirdOrder || _content.Dropdown3rdOrder.value == 0)
                {
                    foreach (SequenceStratigraphy sequenceItem in wellItem.sequenceStratigraphy.ThirdOrder)
                    {
                        if (isZero.Equals(FloatRange.Zero) || isZero.Overlaps(sequenceItem.DepthRange))
                        {
                            sequenceStratigraphyThirdOrder.Add(sequenceItem.SequenceName);
                        }
                    }
                }
                if (_dropdownActivated != dropdownActivated.fourthOrder || _content.Dropdown4thOrder.value == 0)
                {
                    foreach (SequenceStratigraphy sequenceItem in wellItem.sequenceStratigraphy.FourthOrder)
                    {
                        if (isZero.Equals(FloatRange.Zero) || isZero.Overlaps(sequenceItem.DepthRange))
                        {
                            sequenceStratigraphyFourthOrder.Add(sequenceItem.SequenceName);
                        }
                    }
                }
            }
            // Uses the same condition as the gathering step, so only dropdowns whose lists were
            // gathered are rebuilt.
            if (_dropdownActivated != dropdownActivated.group || _content.DropdownGroup.value == 0)
            {
                // The shown caption is read before SetOptions so the same unit can be reselected
                // by name. If it is no longer offered, NewIndexDropdown returns 0 and the dropdown
                // falls back to Any.
                string temp = _content.DropdownGroup.captionText.text;
                lithoStratigraphyGroup.Sort();
                lithoStratigraphyGroup.Insert(0, "Any group");
                _content.DropdownGroup.SetOptions(lithoStratigraphyGroup.Distinct());
                _content.DropdownGroup.value = NewIndexDropdown(_content.DropdownGroup, temp);
            }
            if (_dropdownActivated != dropdownActivated.formation || _content.DropdownFormation.value == 0)
            {
                string temp = _content.DropdownFormation.captionText.text;
                lithoStratigraphyFormation.Sort();
                lithoStratigraphyFormation.Insert(0, "Any formation");
                _content.DropdownFormation.SetOptions(lithoStratigraphyFormation.Distinct());
                _content.DropdownFormation.value = NewIndexDropdown(_content.DropdownFormation, temp);
            }
            if (_dropdownActivated != dropdownActivated.system || _content.DropdownChronoSystem.value == 0)
            {
                string temp = _content.DropdownChronoSystem.captionText.text;
                chronoStratigraphySystem.Sort();
                chronoStratigraphySystem.Insert(0, "Any system");
                _content.DropdownChronoSystem.SetOptions(chronoStratigraphySystem.Distinct());
                _content.DropdownChronoSystem.value = NewIndexDropdown(_content.DropdownChronoSystem, temp);
            }
            if (_dropdownActivated != dropdownActivated.series || _content.DropdownChronoSeries.value == 0)
            {
                string temp = _content.DropdownChronoSeries.captionText.text;
                chronoStratigraphySeries.Sort();
                chronoStratigraphySeries.Insert(0, "Any series");
                _content.DropdownChronoSeries.SetOptions(chronoStratigraphySeries.Distinct());
                _content.DropdownChronoSeries.value = NewIndexDropdown(_content.DropdownChronoSeries, temp);
            }
            if (_dropdownActivated != dropdownActivated.stages || _content.DropdownChronoStages.value == 0)
            {
                string temp = _content.DropdownChronoStages.captionText.text;
                chronoStratigraphyStages.Sort();
                chronoStratigraphyStages.Insert(0, "Any stage");
                _content.DropdownChronoStages.SetOptions(chronoStratigraphyStages.Distinct());
                _content.DropdownChronoStages.value = NewIndexDropdown(_content.DropdownChronoStages, temp);
            }
            if (_dropdownActivated != dropdownActivated.secondOrder || _content.Dropdown2ndOrder.value == 0)
            {
                string temp = _content.Dropdown2ndOrder.captionText.text;
                sequenceStratigraphySecOrder.Sort();
                sequenceStratigraphySecOrder.Insert(0, "Any 2nd Order");
                _content.Dropdown2ndOrder.SetOptions(sequenceStratigraphySecOrder.Distinct());
                _content.Dropdown2ndOrder.value = NewIndexDropdown(_content.Dropdown2ndOrder, temp);
            }
            if (_dropdownActivated != dropdownActivated.thirdOrder || _content.Dropdown3rdOrder.value == 0)
            {
                string temp = _content.Dropdown3rdOrder.captionText.text;
                sequenceStratigraphyThirdOrder.Sort();
                sequenceStratigraphyThirdOrder.Insert(0, "Any 3rd Order");
                _content.Dropdown3rdOrder.SetOptions(sequenceStratigraphyThirdOrder.Distinct());
                _content.Dropdown3rdOrder.value = NewIndexDropdown(_content.Dropdown3rdOrder, temp);
            }
            if (_dropdownActivated != dropdownActivated.fourthOrder || _content.Dropdown4thOrder.value == 0)
            {
                string temp = _content.Dropdown4thOrder.captionText.text;
                sequenceStratigraphyFourthOrder.Sort();
                sequenceStratigraphyFourthOrder.Insert(0, "Any 4th Order");
                _content.Dropdown4thOrder.SetOptions(sequenceStratigraphyFourthOrder.Distinct());
                _content.Dropdown4thOrder.value = NewIndexDropdown(_content.Dropdown4thOrder, temp);
            }

            // Cleared so the next rebuild starts with no dropdown held back.
            _dropdownActivated = dropdownActivated.none;
            // Reselected values may have fallen back to Any, so the ID lists are rebuilt to match
            // what the dropdowns now show, before the listeners return.
            RefreshFilterIDs();

            // Same method groups as in InitPanel, so a later RemoveListener finds them again.
            _content.DropdownGroup.onValueChanged.AddListener(UpdateGroupFilter);
            _content.DropdownFormation.onValueChanged.AddListener(UpdateFormationFilter);
            _content.DropdownChronoSystem.onValueChanged.AddListener(UpdateSystemFilter);
            _content.DropdownChronoSeries.onValueChanged.AddListener(UpdateSeriesFilter);
            _content.DropdownChronoStages.onValueChanged.AddListener(UpdateStagesFilter);
            _content.Dropdown2ndOrder.onValueChanged.AddListener(UpdateSecondOrderFilter);
            _content.Dropdown3rdOrder.onValueChanged.AddListener(UpdateThirdOrderFilter);
            _content.Dropdown4thOrder.onValueChanged.AddListener(UpdateFourthOrderFilter);
        }

        /// <summary>
        /// Rebuilds the three ID lists from the values the dropdowns now show.
        /// </summary>
        private void RefreshFilterIDs()
        {
            // Within each kind the broader level wins: group over formation, system over series
            // over stages, and 2nd over 3rd over 4th order. The chosen filter itself reads the
            // other dropdowns of its kind to narrow the range.
            if (_content.DropdownGroup.value != 0) GroupFilter(_content.DropdownGroup.options[_content.DropdownGroup.value].text);
            else if (_content.DropdownFormation.value != 0) FormationFilter(_content.DropdownFormation.options[_content.DropdownFormation.value].text);
            else lithostratigraphyIDs.Clear();

            if (_content.DropdownChronoSystem.value != 0) SystemFilter(_content.DropdownChronoSystem.options[_content.DropdownChronoSystem.value].text);
            else if (_content.DropdownChronoSeries.value != 0) SeriesFilter(_content.DropdownChronoSeries.options[_content.DropdownChronoSeries.value].text);
            else if (_content.DropdownChronoStages.value != 0) StagesFilter(_content.DropdownChronoStages.options[_content.DropdownChronoStages.value].text);
            else chronostratigraphyIDs.Clear();

            if (_content.Dropdown2ndOrder.value != 0) SecondOrderFilter(_content.Dropdown2ndOrder.options[_content.Dropdown2ndOrder.value].text);
            else if (_content.Dropdown3rdOrder.value != 0) ThirdOrderFilter(_content.Dropdown3rdOrder.options[_content.Dropdown3rdOrder.value].text);
            else if (_content.Dropdown4thOrder.value != 0) FourthOrderFilter(_content.Dropdown4thOrder.options[_content.Dropdown4thOrder.value].text);
            else sequencesIDs.Clear();
        }

        /// <summary>
        /// Returns the index of the first option whose text equals txt, or 0, the Any option, when
        /// none matches. Example: with options Any group, Alpha and Beta, txt Beta gives 2 and txt
        /// Gamma gives 0.
        /// </summary>
        private int NewIndexDropdown(TMP_Dropdown dropdown, string txt)
        {
            int i = 0;
            foreach (TMP_Dropdown.OptionData option in dropdown.options)
            {
                if (option.text.Equals(txt))
                {
                    return i;
                }
                i++;
            }
            return 0;
        }
    }
}
