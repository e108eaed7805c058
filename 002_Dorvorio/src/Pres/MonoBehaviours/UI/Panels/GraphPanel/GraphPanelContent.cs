using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DG.Tweening;
using E2C.ChartBuilder;
using static E2C.E2Chart;
using static E2C.E2ChartData;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.ProspectPlotPanel;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Plotting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.GraphPanel
{
    /// <summary>
    /// Holds the chart components of a graph panel and keeps GraphList and AttributesAndGraphTypes
    /// index-aligned, so entry i of each describes the same chart.
    /// </summary>
    public class GraphPanelContent : MonoBehaviour
    {
        public TMP_Text DefaultText;
        public ChartComponent chartComponentPrefab;
        public Transform GraphsParent;
        public ScrollRect GraphsScrollRect;
        public Transform GraphsFullSizeParent;
        public Transform GraphsNormalSizeParent;
        public CreateNewGraph CreateNewGraph;
        public TMP_Text[] MenusText;
        public List<ChartComponent> GraphList {get; private set;} = new List<ChartComponent>();
        public List<(string[], string[], ChartType)> AttributesAndGraphTypes {get; private set;} = new List<(string[], string[], ChartType)>();
        public GameObject ZoneCaseLoadingBar;

        /// <summary>
        /// Called when the graphs are resized
        /// </summary>
        public Action OnGraphsResized;

        /// <summary>
        /// Called to show the popup listing multiple attributes of a graph axis.
        /// </summary>
        public Action OnShowMultipleAttributesPopup;

        public void CreateGraph(ChartType chartType, List<string> categories, List<Series> series, 
            string title, List<IPlottableAttributeValue> possibleAttributes, BaseGraphPanel graphPanel, 
            string[] xAttributes = null, string[] yAttributes = null, List<E2ChartCustomLabels.CustomLabelInfo> listCustomLabelInfo = null)
        {
            // Instantiates under GraphsParent, then moves the chart to the sibling slot of the
            // CreateNewGraph button, which pushes that button one place later so it stays after
            // the charts.
            var g =Instantiate(chartComponentPrefab, GraphsParent);

            var indexChild = CreateNewGraph.RectTr().GetSiblingIndex();
            g.RectTr().SetSiblingIndex(indexChild);

            g.GraphPanelContent = this;
            g.Init(graphPanel, title, possibleAttributes, chartType);

            // The last argument is true only when the owning panel is a ProspectPlotPanel.
            g.LoadDataIntoChart(chartType, categories, series, title, xAttributes, yAttributes, listCustomLabelInfo, 
                graphPanel is ProspectPlotPanel.ProspectPlotPanel);

            // Appended last so GraphList order matches the order of AttributesAndGraphTypes when
            // called from AddGraph or RefreshGraphs.
            GraphList.Add(g);
        }

        /// <summary>
        /// Check all wanted graphs and generate them if possible
        /// </summary>
        /// <param name="getWellzoneGraphData"></param>
        /// <param name="possibleAttributes"></param>
        /// <param name="graphPanel"></param>
        public void RefreshGraphs(Func<(string[], string[], ChartType), ZonesGraphData> getWellzoneGraphData, 
            List<IPlottableAttributeValue> possibleAttributes, BaseGraphPanel graphPanel)
        {
            // Iterates a copy, so changes to AttributesAndGraphTypes during creation do not
            // disturb this loop. Charts are only created here, so callers clear old ones first
            // with DestroyGraphs to avoid duplicates.
            var graphTuples = new List<(string[] xAttribute, string[] yAttribute, ChartType chartType)>(AttributesAndGraphTypes);

            foreach (var chartTuple in graphTuples)
            {
                CreateANewGraph(chartTuple, getWellzoneGraphData, possibleAttributes, graphPanel);
            }
            
            // Set the rules bars on the charts if the threshold inputs have text within
            UpdateThresholdLines(graphPanel.RightPanel.TopReservoirInputField.text, 
                graphPanel.RightPanel.BaseReservoirInputField.text);
        }

        public void CreateANewGraph((string[] xAttribute, string[] yAttribute, ChartType chartType) chartTuple,
            Func<(string[] xAttribute, string[] yAttribute, ChartType chartType), ZonesGraphData> getWellzoneGraphData,
            List<IPlottableAttributeValue> possibleAttributes, BaseGraphPanel graphPanel)
        {
            // A null result from the data callback is replaced by an empty ZonesGraphData, so the
            // chart is still created with no data.
            var zonesGraphData = getWellzoneGraphData(chartTuple);
            
            zonesGraphData ??= new ZonesGraphData();

            // Title falls back to "No title" when the y attribute array is null or empty;
            // otherwise the first y attribute is used.
            var title = "No title";
            if (chartTuple.yAttribute != null && chartTuple.yAttribute.Length > 0)
            {
                title = chartTuple.yAttribute[0];
            }

            // Bar charts read Series; every other chart type reads ScatterSeries.
            CreateGraph(chartTuple.chartType, zonesGraphData.Categories, 
                chartTuple.chartType == ChartType.BarChart ? zonesGraphData.Series : zonesGraphData.ScatterSeries, 
                title, possibleAttributes, graphPanel, chartTuple.xAttribute, chartTuple.yAttribute, 
                zonesGraphData.CustomLabels);
        }
        
        /// <summary>
        /// Create a new graph and register its attributes and chart type
        /// </summary>
        /// <param name="chartTuple"></param>
        /// <param name="getWellzoneGraphData"></param>
        /// <param name="possibleAttributes"></param>
        /// <param name="graphPanel"></param>
        public void AddGraph((string[] xAttribute, string[] yAttribute, ChartType chartType) chartTuple,
            Func<(string[] xAttribute, string[] yAttribute, ChartType chartType), ZonesGraphData> getWellzoneGraphData,
            List<IPlottableAttributeValue> possibleAttributes, BaseGraphPanel graphPanel)
        {
            // The chart is created before its tuple is added, so both lists grow together and keep
            // the same index.
            CreateANewGraph(chartTuple, getWellzoneGraphData, possibleAttributes, graphPanel);

            AttributesAndGraphTypes.Add(chartTuple);
            
            // Set the rules bars on the charts if the threshold inputs have text within
            UpdateThresholdLines(graphPanel.RightPanel.TopReservoirInputField.text, 
                graphPanel.RightPanel.BaseReservoirInputField.text);
        }

        public void ModifyGraph(ChartComponent chartComponent, (string[], string[], ChartType) chartTuple)
        {
            // The index comes from GraphList and is used directly in AttributesAndGraphTypes; a
            // component not in GraphList gives -1 and the assignment throws.
            int index = GraphList.IndexOf(chartComponent);

            AttributesAndGraphTypes[index] = chartTuple;
        }

        public void ShowUncertainty(bool show)
        {
            foreach (ChartComponent chartComponent in GraphList)
            {
                chartComponent.ShowUncertaintyLines(show);
                // Lines are readjusted after each visibility change.
                chartComponent.AdjustUncertaintyLines();
            }
        }
        
        public void ShowMode(bool show)
        {
            foreach (ChartComponent chartComponent in GraphList)
            {
                chartComponent.ShowModeValue(show);
                chartComponent.AdjustUncertaintyLines();
            }
        }

        /// <summary>
        /// Only GraphList is cleared; AttributesAndGraphTypes is kept so RefreshGraphs can rebuild
        /// the same charts. Destroy is deferred to the end of the frame.
        /// </summary>
        public void DestroyGraphs()
        {
            foreach (var child in GraphList.Select(x => x.transform))
            {
                Destroy(child.gameObject);
            }

            GraphList.Clear();
        }

        public void RemoveGraph(ChartComponent graph)
        {
            // The index must be read before Remove, since it is what finds the matching tuple to
            // drop.
            int index = GraphList.IndexOf(graph);
            AttributesAndGraphTypes.RemoveAt(index);
            GraphList.Remove(graph);
            Destroy(graph.gameObject);
        }

        private void UpdateThresholdLines(string topReservoir, string baseReservoir)
        {
            foreach (var chartComponent in GraphList)
            {
                // Index 0 is the top reservoir line and 1 the base one.
                chartComponent.SetReservoirInputFieldEndEdit(topReservoir, 0);
                chartComponent.SetReservoirInputFieldEndEdit(baseReservoir, 1);
            }
        }

        public void AdjustGraphsSize(bool isEditing, GridLayoutGroup gridLayoutGroup, int graphsPerRow, Vector2 minCellSize, float graphsAspectRatio)
        {
            //When editing a graph, set the width to scroll view's width. Remove all padding to fit all chart's buttons.
            if (isEditing)
            {
                // Edit mode needs a chart under GraphsFullSizeParent; with none the method returns
                // before OnGraphsResized fires.
                if (GraphsFullSizeParent.childCount <= 0) return;
                
                var graph = GraphsFullSizeParent.GetChild(0).GetComponent<ChartComponent>();

                ExpandRectTransform(graph.gameObject.RectTr());
                ExpandRectTransform(graph.CurrentGraph.gameObject.RectTr());
                
                ExpandRectTransform(graph.ChartCombiner.gameObject.RectTr());
                // Assumes the combiner holds at least two charts.
                ExpandRectTransform(graph.ChartCombiner.charts[0].RectTr());
                ExpandRectTransform(graph.ChartCombiner.charts[1].RectTr());

            }
            //When not editing, size graphs to fit the screen depending on the number of displayed graphs 
            else
            {
                RectTransform contentRectTransform = gridLayoutGroup.GetComponent<RectTransform>();

               
                // Stretch horizontally and pin to the top, so the grid grows downward from the top
                // edge of the scroll view.
                contentRectTransform.anchorMin = new Vector2(0, 1);
                contentRectTransform.anchorMax = new Vector2(1, 1);
                contentRectTransform.pivot = new Vector2(0, 1);
                contentRectTransform.offsetMin = new Vector2(0, 0);
                contentRectTransform.offsetMax = new Vector2(0, 0);
                
                //Padding to remove potential scrollbar offset
                var padding = 20f;
                //Spacing between graphs
                var gridSpacing = gridLayoutGroup.spacing.x;

                //Total width and height of the grid layout group space available
                float totalWidthAvailable = GraphsScrollRect.GetComponent<RectTransform>().rect.width;
                // Example: width 1000, padding 20 each side leaves availableWidth 960.
                float totalHeightAvailable = GraphsScrollRect.GetComponent<RectTransform>().rect.height ;
                
                float availableWidth = totalWidthAvailable - padding * 2; 
                float availableHeight = totalHeightAvailable - gridLayoutGroup.padding.top - gridLayoutGroup.padding.bottom;
                
                //Number of graphs in total
                int totalGraphs = GraphList.Count;
                
                // Ensure graphsPerRow is at least 1 to avoid division by zero
                graphsPerRow = Mathf.Max(graphsPerRow, 1); 

                // Calculate number of rows needed based on graphsPerRow
                int neededRows = Mathf.CeilToInt((float) totalGraphs / graphsPerRow);
                
                // Ensure neededRows is at least 1 to avoid division by zero
                neededRows = Mathf.Max(neededRows, 1); 

                // Account for padding between columns when calculating the total used width
                float totalUsedWidth = Mathf.Max(0, (graphsPerRow - 1) * gridSpacing); 
                // Account for padding between rows when calculating the total used height
                float totalUsedHeight = Mathf.Max(0, (neededRows - 1) * gridLayoutGroup.spacing.y); 

                //Calculate dividers to calculate actual width and height of a single graph
                float cellWidth = (availableWidth - totalUsedWidth) / graphsPerRow;
                // Height per row is multiplied by the aspect ratio, which makes it a width limit
                // comparable to cellWidth. Example: available height 600, 2 rows, spacing 0, ratio
                // 1.5 gives 300 * 1.5 = 450.
                float cellHeight =  ((availableHeight - totalUsedHeight) / neededRows) * graphsAspectRatio;

                //Find the smallest of the dimensions to restrict the cell size as little as possible
                float finalCellWidth = Mathf.Min(cellWidth, cellHeight);
                // Width 450 with ratio 1.5 gives height 300.
                float finalCellHeight = finalCellWidth / graphsAspectRatio;
                
                //If the shape is too small, set a minimum width
                float minWidth = Mathf.Max(minCellSize.x, minCellSize.y * graphsAspectRatio);
                float minHeight = minWidth / graphsAspectRatio;
                
                // The minimum keeps the aspect ratio: minWidth covers both minCellSize.x and the
                // width implied by minCellSize.y.
                if (finalCellWidth < minWidth || finalCellHeight < minHeight)
                {
                    finalCellWidth = minWidth;
                    finalCellHeight = minHeight;
                    
                    // If the minimum doesn't fit in the available width, don't use it
                    if (finalCellWidth * graphsPerRow + totalUsedWidth > availableWidth)
                    {
                        // When the minimum overflows the row, the fitted size is kept even though
                        // it is under the minimum.
                        finalCellWidth = Mathf.Min(cellWidth, cellHeight);
                        finalCellHeight = finalCellWidth / graphsAspectRatio;
                    }
                }

                gridLayoutGroup.cellSize= new Vector2(finalCellWidth, finalCellHeight);

                //Set padding left and right if there are remaining space 
                float usedWidth = finalCellWidth * graphsPerRow + totalUsedWidth;
                float remainingWidth = totalWidthAvailable - usedWidth;
                // Leftover width is split evenly on both sides, but never below 20. Example: 1000
                // - 900 leaves 100, so 50 per side.
                float sidePadding = Mathf.Max(padding, remainingWidth / 2);

                // Padding is truncated to int because RectOffset holds integers.
                gridLayoutGroup.padding = new RectOffset((int) sidePadding, (int) sidePadding, gridLayoutGroup.padding.top,  gridLayoutGroup.padding.bottom);
                gridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                gridLayoutGroup.constraintCount = graphsPerRow;
                
                contentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,totalWidthAvailable);
                contentRectTransform.offsetMin = new Vector2(0, 0);
                contentRectTransform.offsetMax = new Vector2(0, 0);

                //Update all charts to update axis display
                GraphList.ForEach(graph =>
                {
                    // Each chart redraws so its axes follow the new cell size.
                    graph.UpdateChart();
                });
            }

            OnGraphsResized?.Invoke();
        }

        /// <summary>
        /// Modify the size of a single graph, either in the large or the small graph list panel
        /// </summary>
        /// <param name="newChartComponent"></param>
        /// <param name="maxSize"></param>
        /// <param name="childIndex"></param>
        public void SetGraphSize(ChartComponent newChartComponent, bool maxSize, int childIndex)
        {
            if (maxSize)
            {
                GraphsFullSizeParent.gameObject.SetActive(true);
                
                newChartComponent.RectTr().SetParent(GraphsFullSizeParent);
                newChartComponent.ButtonMinimizeSize.gameObject.SetActive(true);
                newChartComponent.ButtonMaximizeSize.gameObject.SetActive(false);
                
                // Runs on InputHandler, so it still runs after this object's parent is set
                // inactive on the next line.
                InputHandler.Instance.StartCoroutine(AdjustGraphRectTr(maxSize, newChartComponent));
                
                GraphsNormalSizeParent.gameObject.SetActive(false);

            }
            else
            {
                GraphsNormalSizeParent.gameObject.SetActive(true);

                newChartComponent.RectTr().SetParent(GraphsParent);
                // childIndex restores the chart's earlier place among GraphsParent's children.
                newChartComponent.RectTr().SetSiblingIndex(childIndex);
                newChartComponent.ButtonMinimizeSize.gameObject.SetActive(false);
                newChartComponent.ButtonMaximizeSize.gameObject.SetActive(true);

                InputHandler.Instance.StartCoroutine(AdjustGraphRectTr(maxSize, newChartComponent));

                GraphsFullSizeParent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Expand the rect transforms of the chart components so that they take the most space possible
        /// instead of keeping their ratio
        /// </summary>
        /// <param name="rectTransform"></param>
        public void ExpandRectTransform(RectTransform rectTransform)
        {
            rectTransform.anchorMin = new Vector2(0, 0); // Anchor to bottom-left
            rectTransform.anchorMax = new Vector2(1, 1); // Anchor to top-right
            rectTransform.offsetMin = Vector2.zero; // Remove left and bottom offsets
            rectTransform.offsetMax = Vector2.zero;  // Remove right and top offsets 
        }

        /// <summary>
        /// Adjust the graph's transforms when changing their size
        /// </summary>
        /// <param name="maxSize"></param>
        /// <param name="newChartComponent"></param>
        private IEnumerator AdjustGraphRectTr(bool maxSize, ChartComponent newChartComponent)
        {
            // Only the full-size view stretches to fill; the normal view keeps the cell size from
            // the grid.
            if (maxSize)
            {
                ExpandRectTransform(newChartComponent.gameObject.RectTr());
                ExpandRectTransform(newChartComponent.CurrentGraph.gameObject.RectTr());
                
                ExpandRectTransform(newChartComponent.ChartCombiner.gameObject.RectTr());
                ExpandRectTransform(newChartComponent.ChartCombiner.charts[0].RectTr());
                ExpandRectTransform(newChartComponent.ChartCombiner.charts[1].RectTr());
            }
            
            if (newChartComponent.ChartCombiner != null)
            {
                // The first chart's tooltip is off during the short wait while layout settles,
                // then turned back on.
                newChartComponent.ChartCombiner.charts[0].chartOptions.tooltip.enable = false;
            }

            // Waits for layout to apply the new parent and anchors before charts are redrawn.
            yield return new WaitForSeconds(0.01f);

            if (newChartComponent.ChartCombiner != null)
            {
                newChartComponent.ChartCombiner.charts[0].chartOptions.tooltip.enable = true;
            }

            if (maxSize)
            {
                newChartComponent.UpdateChart();
            }
            else
            {
                // Instead of iterating through the GraphList and having to take care of the lost parent issue when changing graph panel, 
                // we iterate through the GraphsParent children
                foreach (Transform child in GraphsParent)
                {
                    if (child.GetComponent<ChartComponent>() != null)
                    {
                        child.GetComponent<ChartComponent>().UpdateChart();
                    }
                }
            }

            OnGraphsResized?.Invoke();
        }

        public void ShowLoadingBar(bool show)
        {
            ZoneCaseLoadingBar.SetActive(show);
        }

        #region STYLE

        public void SetTheme(IUiStyle style)
        {
            //Set menu texts
            ComponentStyling.StyleText(DefaultText, TextType.Menu);
            
            ComponentStyling.StyleScrollRect(GraphsScrollRect, style);
            
            CreateNewGraph.SetTheme(style);

            foreach (var menuText in MenusText)
            {
                ComponentStyling.StyleText(menuText, TextType.Menu);
            }
            
            GraphList.ForEach(g =>
            {
                g.SetTheme(style);
            });
        }

        #endregion
    }
}
