/*
 * Lays several InfoPanels of one data type side by side in a horizontally scrolling row inside a
 * dockable panel. The static Create overloads build the GameObject, run InitComponents and then
 * Add the panels, which must happen in that order because Add needs the scroll content that
 * InitComponents makes. Add reparents each panel and hooks its grab, scroll and close events.
 * Remove unhooks them, and when one or no panels remain, the compare panel closes and the last
 * panel takes its place. Header buttons toggle shared graph axis ranges across panels and focus
 * the camera on every compared map object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;
using Tooltip = Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;

namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables
{
    public class ComparePanel : UiPanel
    {
        #region STATE

        /// <summary>
        /// Set once in InitComponents from the first panel's type. While it is DataType.None, Add
        /// accepts panels of any type, but the drag-hover and drop handlers compare panels against
        /// it directly. Each change redraws the header.
        /// </summary>
        public readonly SWatchable<DataType> CompareDataType = new SWatchable<DataType>(DataType.None);

        /// <summary>
        /// Kept in the order panels were added. Each added panel is also reparented as the last
        /// child of the row, so the list order matches the on-screen order.
        /// </summary>
        internal List<InfoPanel> Panels = new List<InfoPanel>();
        /// <summary>
        /// Holds the exact delegate subscribed to each panel's OnGrabbed so Remove can unsubscribe
        /// that same instance. A freshly written lambda would not match it.
        /// </summary>
        private readonly Dictionary<InfoPanel, Action> _grabActions = new Dictionary<InfoPanel, Action>();
        
        /// <summary>
        /// Whether graphs currently share axis ranges. It only changes inside
        /// SetAllRelativeGraphScale, and only when at least two panels have an axis graph.
        /// </summary>
        private bool _synchGraphs;

        /// <summary>
        /// Makes repeated InitComponents calls return early instead of adding a second set of
        /// components and listeners.
        /// </summary>
        private bool _initialized;

        #endregion

        #region COMPONENTS

        private ScrollRect _scrollRect;
        
        private Button _toggleRelativeGraphsButton;
        private Button _zoomToExtentsButton;
        
        private LoadingElement _loadingElement;

        #endregion
        
        #region INIT & THEME

        protected override string InitialPanelName => "Compare";

        public override Vector2 MinimumSize => InfoPanel.InfoPanelMinSize;

        public override UiManager.UiSectionRef SectionRef => UiManager.UiSectionRef.Compare;

        public override string[] SectionRefParams => GetSectionRefParams();

        /// <summary>
        /// Builds one entry per compared panel, in list order, by joining name ref, content id,
        /// content type and data type with commas. Two compared panels therefore give a two-element
        /// array.
        /// </summary>
        private string[] GetSectionRefParams()
        {
            var sectionRefParams = new string[Panels.Count];
            
            for (var i = 0; i < Panels.Count; i++)
            {
                var panel = Panels[i];
                var pattern = new[]
                {
                    panel.MapObject.NameRef,
                    panel.MapObject.ContentId.ToString(),
                    panel.MapObject.ContentType,
                    panel.MapObject.DataType.ToString()
                };
                var param = string.Join(",", pattern);
                sectionRefParams[i] = param;
            }
            
            return sectionRefParams;
        }

        private int PanelCount => Panels.Count;

        /// <summary>
        /// Taken from the first panel only. It is 0 when nothing is compared, so the graph loop
        /// then does nothing.
        /// </summary>
        private int TabCount => Panels.FirstOrDefault()?.TabsRect.TabCount ?? 0;
        
        private RectTransform PanelsRoot => _scrollRect.content;
        
        internal ComparePanel InitComponents(DataType dataType)
        {
            if (_initialized) return this;
            
            CompareDataType.Value = dataType;
            CompareDataType.OnValueChanged += UpdatePanelHeader;
            
            _scrollRect = UiSetupProvider.NewScrollViewObject("ScrollView", null);
            InitUiPanel(_scrollRect.RectTr());

            // Panels sit in one row, so only horizontal scrolling is used. childControlWidth is
            // off so widths set by FitInfoPanels stay, and the size fitter grows the content to
            // the panels' total width so the view scrolls once they overflow.
            _scrollRect.verticalScrollbar.interactable = false;
            PanelsRoot.Stretch();
            var horLayout = PanelsRoot.gameObject.AddComponent<HorizontalLayoutGroup>();
            horLayout.childControlWidth = false;
            horLayout.childForceExpandWidth = false;
            var sizeFitter = PanelsRoot.gameObject.AddComponent<ContentSizeFitter>();
            sizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

            // Placeholder sprite for both buttons. SetTheme swaps in the real icons straight
            // afterwards.
            var sprite = new Texture2D(2, 2).GetSprite();

            _toggleRelativeGraphsButton = UiSetupProvider.NewButtonObject("RelativeGraphs", Header.RectTransform, sprite);
            _toggleRelativeGraphsButton.onClick.AddListener(ToggleRelativeGraphs);
            var toggleTransform = _toggleRelativeGraphsButton.RectTr();
            toggleTransform.SetTooltip(Tooltip.TooltipState.PointToRectTransform("Toggle relative graphs", toggleTransform, Alignment.Top));
            _zoomToExtentsButton = UiSetupProvider.NewButtonObject("ExtentsZoom", Header.RectTransform, sprite);
            _zoomToExtentsButton.onClick.AddListener(() => CameraManager.Instance.FocusMapObjects(Panels.Select(p => p.MapObject).ToArray()));

            // Both buttons are moved to sibling index 2 in turn. Placing the zoom button second
            // pushes the graphs button to index 3, so zoom appears first.
            foreach (var button in new[] {_toggleRelativeGraphsButton, _zoomToExtentsButton})
            {
                button.transform.SetSiblingIndex(2);
                var le = button.gameObject.AddComponent<LayoutElement>();
                le.minWidth = 30f;
                (button.transform.GetChild(0) as RectTransform)?.SetOffset(5f);
            }
            
            // Panel widths are recomputed on every resize of this panel.
            OnResized += FitInfoPanels;
            SetAutoPositionAndSize();
            OnSetTheme += SetTheme;

            SetTheme(ApplicationSettings.Theme.UiStyle);
            
            _initialized = true;
            
            return this;
        }

        private void SetTheme(IUiStyle style)
        {
            _scrollRect.StyleScrollRect(style, false);
            
            ((RectTransform) _toggleRelativeGraphsButton.transform.GetChild(0)).GetComponent<Image>().sprite = style.UiIcons.Graphs;
            ((RectTransform) _zoomToExtentsButton.transform.GetChild(0)).GetComponent<Image>().sprite = style.UiIcons.ZoomToExtent;
            foreach (var button in new[] {_toggleRelativeGraphsButton, _zoomToExtentsButton})
            {
                button.SetSelectableColors();
            }
        }

        #endregion

        #region PANEL HANDLING

        private void UpdatePanelHeader()
        {
            // Gives text such as "(2) A, B" for two panels named A and B.
            PanelName.Value = $"({PanelCount}) {String.Join(", ", Panels.Select(p => p.PanelName.Value))}";
            Header.SetIcon(CompareDataType.Value == DataType.None ? null : CompareDataType.Value.Sprite());
        }

        private void FitInfoPanels()
        {
            foreach (var panel in Panels)
            {
                // Splits the content width evenly but never below the minimum. For example, 900
                // units over 3 panels gives 300 each; with a 350 minimum each panel is 350, the
                // row becomes wider than the view and scrolls.
                panel.SetLinearSize(Alignment.Left, Mathf.Max(MinimumSize.x, ContentBlock.rect.width / PanelCount));
            }
        }

        /// <summary>
        /// Applies one panel's scroll position to all compared panels, the origin included, so
        /// matching tabs stay aligned.
        /// </summary>
        private void SyncScroll(Vector2 scrollValue)
        {
            foreach (var infoPanel in Panels)
            {
                infoPanel.TabsRect.ScrollRect.horizontalNormalizedPosition = scrollValue.x;
                infoPanel.TabsRect.ScrollRect.verticalNormalizedPosition = scrollValue.y;
            }
        }

        public void Add(params InfoPanel[] panels)
        {
            // The type check covers the whole batch before anything changes, so one mismatched
            // panel means none of them are added.
            if (CompareDataType != DataType.None && panels.Any(p => p.DataType != CompareDataType))
            {
                throw new NotSupportedException("ComparePanel doesn't support InfoPanels of different datatypes");
            }
            
            foreach (var panel in panels)
            {
                // Duplicates are logged and skipped while the rest of the batch still goes in.
                if (Panels.Contains(panel))
                {
                    Debug.LogError("Trying to add the same InfoPanel in ComparePanel twice");
                    continue;
                }
                
                Panels.Add(panel);
                panel.UnDock();
                panel.SetCompared();

                panel.RectTr.SetParent(PanelsRoot);

                // Dragging a compared panel's header takes it out of the comparison, which may
                // close this panel, and then continues the drag as a free-floating panel.
                _grabActions.Add(panel, () =>
                {
                    Remove(panel, true);
                    panel.SetFreeMovingParent();
                    panel.Grab();
                });
                panel.Header.OnGrabbed += _grabActions[panel];
                panel.OnScroll.AddListener(SyncScroll);
                panel.OnClose +=() => Remove(panel);
            }
            
            FitInfoPanels();
            UpdatePanelHeader();
            RefreshRelativeGraphs();
        }

        /// <summary>
        /// Always unhooks grab and scroll. With removalTest false it stops there, which is how
        /// TestForRemoval detaches the last panel without recursing. Otherwise it clears the
        /// compared state and either closes this panel or refreshes the header and graphs.
        /// </summary>
        internal void Remove(InfoPanel panel, bool removalTest = true)
        {
            if (!Panels.Remove(panel)) return;
            
            panel.Header.OnGrabbed -= _grabActions[panel];
            _grabActions.Remove(panel);
            panel.OnScroll.RemoveListener(SyncScroll);

            if (!removalTest) return;
            
            panel.SetCompared(false);

            // When this returns true the compare panel has closed, so the header and graph refresh
            // is skipped.
            if (TestForRemoval()) return;
                
            UpdatePanelHeader();
            RefreshRelativeGraphs();
        }

        /// <summary>
        /// With zero panels it just closes. With one panel, that panel inherits this panel's spot:
        /// when docked it takes this panel's parent and anchors and the dock layout is refreshed;
        /// when floating it gets this panel's free-moving layout settings. It returns true whenever
        /// it closed the panel.
        /// </summary>
        private bool TestForRemoval()
        {
            if (PanelCount == 0)
            {
                Close();
                return true;
            }

            if (PanelCount == 1)
            {
                var lastPanel = Panels[0];
                lastPanel.SetFreeMovingParent();
                // Only the event links are undone here, so this panel stays open until the Close
                // below.
                Remove(lastPanel, false);
                lastPanel.SetCompared(false);
                
                if (IsDocked)
                {
                    lastPanel.RectTr.SetParent(RectTr.parent);
                    lastPanel.RectTr.SetAnchors(RectTr).ResetOffset();
                    lastPanel.DockParent.Refresh();
                }
                else
                {
                    var freeSettings = GetFreeMovingSetting().LayoutSettings;
                    lastPanel.SetFreeMovingParent();
                    lastPanel.SetFreeMovingSetting(freeSettings);
                }
                
                Close();
                return true;
            }

            return false;
        }
        
        #endregion
        
        #region CREATION

        /// <summary>
        /// Every public overload ends up here to get a new GameObject with an initialized
        /// ComparePanel.
        /// </summary>
        private static ComparePanel Create(DataType dataType)
        {
            var panelGo = new GameObject(nameof(ComparePanel));
            return panelGo.AddComponent<ComparePanel>().InitComponents(dataType);
        }

        public static ComparePanel Create(params MapObjectIdentifier[] mapObjects)
        {
            return Create(mapObjects.Select(InfoPanel.GetInfoPanel).ToArray());
        }

        public static ComparePanel Create(params MapObject[] mapObjects)
        {
            return Create(mapObjects.Select(InfoPanel.GetInfoPanel).ToArray());
        }

        public static ComparePanel Create(params InfoPanel[] panels)
        {
            // A null or empty array returns null. Otherwise the first panel sets the data type,
            // and Add then throws if any other panel's type differs.
            if (panels is not {Length: > 0}) return null;

            var newComparePanel = Create(panels.First().DataType);
            newComparePanel.Add(panels);
                
            return newComparePanel;
        }

        public static ComparePanel CreateAndReplace(InfoPanel target, InfoPanel dropped)
        {
            var newComparePanel =  Create(target.DataType);
            
            // Takes the target's place in its dock or floating position before Add reparents the
            // target into the row. Target comes first, dropped second.
            newComparePanel.SwitchPlaces(target, false);
            newComparePanel.RefreshFreeMovingVisuals();
            
            newComparePanel.Add(target, dropped);
            
            return newComparePanel;
        }

        #endregion
        
        #region GRAPHS

        /// <summary>
        /// Flips the current mode. If fewer than two panels have axis graphs, nothing changes and
        /// the flag stays as it was.
        /// </summary>
        public void ToggleRelativeGraphs()
        {
            SetAllRelativeGraphScale(!_synchGraphs);
        }

        public void RefreshRelativeGraphs()
        {
            SetAllRelativeGraphScale(_synchGraphs);
        }

        /// <param name="relativeOn"> If true - graphs will use relative axis scales based on all graphs currently being added. If false -- each graph will use their own min-max values. Any added graphs after this is set, will be set accordingly. </param>
        public void SetAllRelativeGraphScale(bool relativeOn)
        {
            // For each tab index it merges the axis graphs of all panels into the smallest
            // minimum, the largest maximum and the largest tick counts, then applies them to each.
            // For example, y ranges 0–50 with 5 ticks and 10–80 with 6 ticks both become 0–80 with
            // 6 ticks.
            if (PanelCount == 0) return;

            for (var tabIndex = 0; tabIndex < TabCount; tabIndex++)
            {
                // Counts panels having an axis graph on any tab, not just this tab. The return
                // leaves the whole method, not only this tab.
                var usedIndices = Panels.Count(p => p.Graphs.Any(g => g?.AxisGraph));
                if (usedIndices <= 1) return;
                
                _synchGraphs = relativeOn;
                
                if (relativeOn)
                {
                    var renderersWithAxisGraph = new List<WMG_GraphRenderer>();
                    Vector2 globalMinValue = Vector2.zero, globalMaxValue = Vector2.zero;
                    Vector2Int globalAxisTicks = Vector2Int.zero;
                    // The first graph found seeds the totals, so the zero starting values never
                    // widen the ranges.
                    bool init = false;
                    foreach (var panel in Panels)
                    {
                        var graphRenderer = panel.Graphs[tabIndex];
                        var axisGraph = graphRenderer?.AxisGraph;
                        if (!axisGraph) continue;
                        renderersWithAxisGraph.Add(graphRenderer);
                        
                        var localMinValue = graphRenderer.MinValue;
                        var localMaxValue = graphRenderer.MaxValue;
                        globalMinValue = init ? new Vector2(Mathf.Min(globalMinValue.x, localMinValue.x), Mathf.Min(globalMinValue.y, localMinValue.y)) : localMinValue;
                        globalMaxValue = init ? new Vector2(Mathf.Max(globalMaxValue.x, localMaxValue.x), Mathf.Max(globalMaxValue.y, localMaxValue.y)) : localMaxValue;
                        globalAxisTicks = init
                            ? new Vector2Int(Mathf.Max(globalAxisTicks.x, axisGraph.xAxis.AxisNumTicks),
                                Mathf.Max(globalAxisTicks.y, axisGraph.yAxis.AxisNumTicks))
                            : new Vector2Int(axisGraph.xAxis.AxisNumTicks, axisGraph.yAxis.AxisNumTicks);

                        init = true;
                    }
            
                    foreach (var graphRenderer in renderersWithAxisGraph)
                    {
                        graphRenderer.SetAxisMinMaxValue(globalMinValue, globalMaxValue, globalAxisTicks);
                        graphRenderer.FixMinMaxAxisTicksAllGraphs(false);
                    }
                }
                else
                {
                    foreach (var panel in Panels)
                    {
                        // Turning relative mode off resets each panel's graph for this tab,
                        // skipping panels with no graph there.
                        panel.Graphs[tabIndex]?.ResetGraph();
                    }
                }
            }
        }
        
        #endregion

        #region LOADING
        
        public void SetLoading(bool loading)
        {
            // The loading overlay is created only when none exists. As the first child of
            // ContentBlock it is drawn behind the later children.
            if (loading && !_loadingElement)
            {
                _loadingElement = Instantiate(UiManager.Instance.UiContainer.LoadingElementPrefab, ContentBlock);
                _loadingElement.SetTheme(ApplicationSettings.Theme.UiStyle);
                _loadingElement.RectTr().Stretch();
                _loadingElement.transform.SetAsFirstSibling();
            }
            
            if (!loading && _loadingElement)
            {
                Destroy(_loadingElement.gameObject);
            }
        }
        
        #endregion

        #region DOCKING
        
        public override DockValidation OnDragHover(UiBlock dragged)
        {
            // An InfoPanel over the header is offered as a compare target, marked valid only when
            // its data type matches. Every other case falls back to normal docking.
            if (GetHoverArea() == DragHoverSection.Header)
            {
                if (dragged is InfoPanel panel && GetHoverArea() == DragHoverSection.Header)
                {
                    var valid = panel.DataType == CompareDataType.Value;
                    return new DockValidation {IsActive = true, IsValid = valid, Alignment = CornerAlignment.None, Section = this};
                }
            }

            return GenericDockValidation(dragged);
        }

        public override void OnPanelDropped(UiBlock dropped)
        {
            // A matching InfoPanel joins the comparison and a mismatched one is ignored. Any other
            // block is docked the usual way.
            if (dropped is InfoPanel panel)
            {
                if (panel.DataType == CompareDataType.Value)
                {
                    Add(panel);
                }
            }
            else
            {
                GenericPanelDrop(dropped);
            }
        }

        #endregion
    }
}
