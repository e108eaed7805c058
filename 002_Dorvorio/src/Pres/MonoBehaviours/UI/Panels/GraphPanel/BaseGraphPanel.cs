/*
 * Shared base for graph panels that plot attributes of selected map objects. InitPanel builds the
 * content prefab, takes its grid layout and both side panels, applies and follows the theme, and
 * wires the controls once through InitListeners. It then shows the default text and runs the
 * subclass's OnSelectionChanged. Subclasses supply the data checks, selection handling and
 * GetMapobjectGraphData, and the panel hands that method and PossibleAttributes to Content, which
 * creates, refreshes and removes the graphs. Most control changes destroy the current graphs and
 * rebuild them, and OnDestroy removes the subscriptions made on the selection manager, the
 * settings and the editing watchable.
 */
using System;
using System.Collections.Generic;
using E2C;
using static E2C.E2Chart;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Plotting;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.UI;
using Dorvorio.Startup;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.GraphPanel
{
    public abstract class BaseGraphPanel : UiPanel
    {
        public GraphPanelContent Content;
        public GraphPanelRightSidePanel RightPanel;
        public GraphPanelLeftSidePanel LeftPanel;
        protected readonly List<IPlottableAttributeValue> PossibleAttributes = new();
        public readonly SeriesColorManager SeriesColorManager = new SeriesColorManager();
        protected List<IMapObjectIdentifier> SelectedMapObjectIdentifiers;
        public GridLayoutGroup GridLayoutGroup;
        /// <summary>
        /// Smallest grid cell size and the aspect ratio handed to Content whenever graphs are
        /// resized.
        /// </summary>
        protected readonly Vector2 MinCellSize = new(210f, 175f);
        protected const float GraphsAspectRatio = 1.2f;
        /// <summary>
        /// Matches the grid radio button's initial value 0, since its handler sets this to value +
        /// 1.
        /// </summary>
        protected int GraphsPerRow = 1;
        protected bool RightSidePanelActive = true;
        protected bool LeftSidePanelActive = true;

        /// <summary>
        /// Holds a serializer rather than settings: InitPanel creates it with camelCase property
        /// names for subclasses to use.
        /// </summary>
        protected JsonSerializer _jsonSerializerSettings;

        /// <summary>
        /// Subscribed in InitListeners, where a single x attribute is wrapped into an array before
        /// AddGraph.
        /// </summary>
        protected Action<string, string[], ChartType> OnGraphAdded;

        protected abstract void CheckData(string zoneCase, bool restartToggles = true);
        protected abstract void AddSelection();
        protected abstract void UpdateSelection();
        protected abstract void OnSelectionChanged();
        public abstract ZonesGraphData GetMapobjectGraphData((string[] xAttributes, string[] yAttributes, ChartType chartType) attributeAndGraphType);

        private readonly List<IMapObjectIdentifier> _currentSubscriptions = new();
        private bool _listenersInitialized;

        public override UiPanel InitPanel()
        {
            // Content must exist before anything else here, because the grid, both side panels,
            // the theme and the listeners are all read from it.
            Content = Instantiate(AppManagers.UiManager.Instance.UiContainer.Panels.GraphPanelContentPrefab);
            GridLayoutGroup = Content.GraphsParent.GetComponent<GridLayoutGroup>();

            var jsonSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
            _jsonSerializerSettings = JsonSerializer.Create(jsonSettings);

            InitUiPanel(Content.RectTr());

            LeftPanel = Content.GetComponent<GraphPanelLeftSidePanel>();
            RightPanel = Content.GetComponent<GraphPanelRightSidePanel>();

            ApplicationSettings.OnSetTheme += OnThemeChanged;

            SetTheme(ApplicationSettings.Theme.UiStyle);

            InitListeners();

            Content.DefaultText.gameObject.SetActive(true);
            // Runs once at open, after the listeners are in place, so the panel reflects the
            // selection that already exists.
            OnSelectionChanged();
            return this;
        }

        protected virtual void InitListeners()
        {
            // A second call returns here, so no handler is attached twice.
            if (_listenersInitialized)
                return;
            _listenersInitialized = true;
            
            RightPanel.ToggleGroup.OnIndexChanged += (index) =>
            {
                // Both toggle groups rebuild every graph on any index change, and the index itself
                // is not used.
                DestroyGraphs();
                RefreshGraphs();
            };
            LeftPanel.MapobjectsToggleGroup.OnIndexChanged += (index) =>
            {
                DestroyGraphs();
                RefreshGraphs();
            };
            LeftPanel.MapobjectsToggleGroup.OnMapObjectRemovedFromSelection += (mapObjectIdentifier) =>
            {
                // The subclass must have set SelectedMapObjectIdentifiers before a removal can
                // arrive, because this line dereferences it.
                SelectedMapObjectIdentifiers.Remove(mapObjectIdentifier);
                OnSelectionChanged();
            };
            RightPanel.TopReservoirInputField.onEndEdit.AddListener(OnTopReservoirInputFieldEndEdit);
            RightPanel.BaseReservoirInputField.onEndEdit.AddListener(OnBaseReservoirInputFieldEndEdit);
            RightPanel.ZoneCaseDropdown.onValueChanged.AddListener((index) =>
            {
                DestroyGraphs();
                // CheckData receives the chosen option's label as the zone case, with
                // restartToggles false, between destroying and rebuilding the graphs.
                CheckData(RightPanel.ZoneCaseDropdown.options[index].text, false);
                RefreshGraphs();
            });
            RightPanel.ShowUncertaintyToggle.onValueChanged.AddListener(value =>
            {
                Content.ShowUncertainty(value);
            });
            RightPanel.ShowModeToggle.onValueChanged.AddListener(value =>
            {
                Content.ShowMode(value);
            });
            // IsEditingWatchable may be null, and the same check guards the removal in OnDestroy.
            if (IsEditingWatchable != null)
                IsEditingWatchable.OnChanged += AdjustGraphsSize;
            RightPanel.GridRadioButton.Init(RightPanel.GridButtons);
            // This is set before the handler below is attached, so the initial value cannot reach
            // that handler.
            RightPanel.GridRadioButton.Value = 0;
            RightPanel.GridRadioButton.OnValueChanged += (value) =>
            {
                // Converts the button index to a column count: index 0 gives one graph per row,
                // index 2 gives three.
                GraphsPerRow = value + 1;
                AdjustGraphsSize(false);
            };

            LeftPanel.LeftSidePanelButton.onClick.AddListener(() =>
            {
                // Each click flips the flag, and both side panels start shown.
                LeftSidePanelActive = !LeftSidePanelActive;
                LeftPanel.AdjustSidePanel(LeftPanel.LeftSidePanelButton, LeftSidePanelActive, this);
            });
            RightPanel.RightSidePanelButton.onClick.AddListener(() =>
            {
                RightSidePanelActive = !RightSidePanelActive;
                RightPanel.AdjustSidePanel(RightPanel.RightSidePanelButton, RightSidePanelActive, this);
            });


            // Removed again in OnDestroy, together with the theme and editing subscriptions.
            AppManagers.SelectionManager.Instance.OnSelectionChanged += OnSelectionChanged;
            LeftPanel.SetSelectionButton.onClick.AddListener(UpdateSelection);
            LeftPanel.AddSelectionButton.onClick.AddListener(AddSelection);

            OnGraphAdded += (xAttribute, yAttribute, chartType) =>
            {
                AddGraph((new[] { xAttribute }, yAttribute, chartType));
            };
        }

        public void AdjustGraphsSize(bool isEditing)
        {
            Content.AdjustGraphsSize(isEditing, GridLayoutGroup!, GraphsPerRow, MinCellSize, GraphsAspectRatio);
        }

        public void RefreshGraphs()
        {
            // Content receives the subclass's GetMapobjectGraphData and the shared attribute list
            // to build graphs from.
            Content.RefreshGraphs(GetMapobjectGraphData, PossibleAttributes, this);
        }
        public void AddGraph((string[] xAttributes, string[] yAttributes, ChartType chartType) chartTuple)
        {
            Content.AddGraph(chartTuple, GetMapobjectGraphData, PossibleAttributes, this);
        }

        public void ModifyGraph(ChartComponent chartComponent, (string[] xAttributes, string[] yAttributes, ChartType chartType) chartTuple)
        {
            Content.ModifyGraph(chartComponent, chartTuple);
        }

        public void RemoveGraph(ChartComponent graph)
        {
            Content.RemoveGraph(graph);
        }

        public void DestroyGraphs()
        {
            Content!.DestroyGraphs();
        }

        protected virtual void ManageMapObjectsSubscription()
        {
            // Reads the dropdown's selection at call time, so a data or property change is checked
            // against whatever zone case is chosen then.
            void Check()
            {
                CheckData(RightPanel.ZoneCaseDropdown.options[RightPanel.ZoneCaseDropdown.value].text, false);
            }

            // Handlers recorded by the previous call are removed first, so calling this again for
            // the same objects does not subscribe them twice.
            foreach (var item in _currentSubscriptions)
            {
                if (item.Reference != null)
                {
                    item.Reference.OnDataChange -= Check;
                    item.Reference.OnPropertiesUpdated -= Check;
                }
            }
            _currentSubscriptions.Clear();
            
            if (SelectedMapObjectIdentifiers != null && SelectedMapObjectIdentifiers.Count > 0)
            {
                foreach (var item in SelectedMapObjectIdentifiers)
                {
                    // Identifiers without a Reference are skipped and are not tracked for later
                    // removal.
                    if (item.Reference != null)
                    {
                        item.Reference.OnDataChange += Check;
                        item.Reference.OnPropertiesUpdated += Check;
                        _currentSubscriptions.Add(item);
                    }
                }
            }
        }

        protected virtual void OnTopReservoirInputFieldEndEdit(string text)
        {
            RightPanel.OnTopReservoirInputFieldEndEdit(text, Content.GraphList);
        }
        
        protected virtual void OnBaseReservoirInputFieldEndEdit(string text)
        {
            RightPanel.OnBaseReservoirInputFieldEndEdit(text, Content.GraphList);
        }

        protected void NoZoneAttributesFoundInCloud(bool noData)
        {
            // When noData is true this hides the right panel's container and every graph and shows
            // the default text; when it is false it does the reverse.
            RightPanel.RightPanelScrollRect.transform.parent.gameObject.SetActive(!noData);
            foreach (Transform graph in Content.GraphsScrollRect.transform)
            {
                graph.gameObject.SetActive(!noData);
            }
            Content.DefaultText.gameObject.SetActive(noData);
        }

        protected virtual void SetTheme(IUiStyle style)
        {
            Content.SetTheme(style);
            RightPanel.SetTheme(style);
            LeftPanel.SetTheme(style);
        }

        private void OnThemeChanged(ITheme theme)
        {
            SetTheme(theme.UiStyle);
        }

        private void OnDestroy()
        {
            if (IsEditingWatchable != null)
                IsEditingWatchable.OnChanged -= AdjustGraphsSize;
            AppManagers.SelectionManager.Instance.OnSelectionChanged -= OnSelectionChanged;
            ApplicationSettings.OnSetTheme -= OnThemeChanged;
        }
    }
}
