/*
 * Builds a stacked bar chart of stratigraphic intervals for one wellbore. CreateWellboreBar clears
 * the old bars and uses the Display mode to pick one interval list. Each interval that overlaps
 * the wellbore's depth span is clipped to that span and gets a bar with its label and colour. The
 * bars are then sized by their share of the total thickness, stacked, trimmed to the first or last
 * entry when a filter zone asks for it, and given the theme's label colour. dictGraphs maps each
 * bar to its thickness in metres and is the state shared by sizing, stacking, trimming and
 * theming.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.BelnezaPanel;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content.WellboreBar
{
    public class BarVisualizer : MonoBehaviour
    {
        [SerializeField] private Transform _barStratigraphy = null;
        [SerializeField] private GameObject _barImage = null;

        /// <summary>
        /// Rebuilt on every CreateWellboreBar call. SortBars and CheckDisplayFilterRange walk its
        /// entries by position.
        /// </summary>
        private Dictionary<BarVisualization, float> dictGraphs = new Dictionary<BarVisualization, float>();

        public void CreateWellboreBar(BelnezaPanel.stratigraphyWellbore str)
        {
            // Clears the map and destroys the previous bar objects. Unity destroys them at the end
            // of the frame, so they stay children until then.
            dictGraphs.Clear();

            foreach (Transform transform in _barStratigraphy)
            {
                Destroy(transform.gameObject);
            }

            // A null input leaves the bar area empty, with no "No data" bar.
            if (str == null)
            {
                return;
            }

            // Shrinks the span by 0.9 at each end, so intervals that only touch an end are left
            // out. With top 1000 and base 2000 the test range is 1000.9–1999.1, which an interval
            // of 900–1000.5 does not reach.
            FloatRange depthValidation = new FloatRange(str.TopDepth + 0.9f, str.BaseDepth - 0.9f);

            // Every case follows the same pattern and differs only in the source list and its name
            // field. A Display value with no case adds no bars, so NoData runs.
            switch (str.Display)
            {
                case BelnezaPanel.stratigraphyWellbore.Visualization._Group:
                    foreach (var group in str.lithoStratigraphy.Groups)
                    {
                        if (depthValidation.Overlaps(group.DepthRange))
                        {
                            var formationName = group.FormationName;
                            // Thickness comes from clipping the interval to the unshrunk span. An
                            // interval of 1500–2500 in a span of 1000–2000 gives 1500–2000, which
                            // is 500 m.
                            FloatRange displayRange = new FloatRange(str.TopDepth, str.BaseDepth);
                            var range = displayRange.Intersection(group.DepthRange);
                            CreateAndSetupBar(formationName, range, group.Color);
                        }
                    }

                    break;
                case BelnezaPanel.stratigraphyWellbore.Visualization._Formation:
                    foreach (var formation in str.lithoStratigraphy.Formations)
                    {
                        if (depthValidation.Overlaps(formation.DepthRange))
                        {
                            var formationName = formation.FormationName;
                            FloatRange displayRange = new FloatRange(str.TopDepth, str.BaseDepth);
                            var range = displayRange.Intersection(formation.DepthRange);
                            CreateAndSetupBar(formationName, range, formation.Color);
                        }
                    }

                    break;
                case BelnezaPanel.stratigraphyWellbore.Visualization._System:
                    foreach (var system in str.chronoStratigraphy.System)
                    {
                        if (depthValidation.Overlaps(system.DepthRange))
                        {
                            var systemName = system.StageName;
                            FloatRange displayRange = new FloatRange(str.TopDepth, str.BaseDepth);
                            var range = displayRange.Intersection(system.DepthRange);
                            CreateAndSetupBar(systemName, range, system.Color);
                        }
                    }

                    break;
                case BelnezaPanel.stratigraphyWellbore.Visualization._Serie:
                    foreach (var serie in str.chronoStratigraphy.Series)
                    {
                        if (depthValidation.Overlaps(serie.DepthRange))
                        {
                            var serieName = serie.StageName;
                            FloatRange displayRange = new FloatRange(str.TopDepth, str.BaseDepth);
                            var range = displayRange.Intersection(serie.DepthRange);
                            CreateAndSetupBar(serieName, range, serie.Color);
                        }
                    }

                    break;
                case BelnezaPanel.stratigraphyWellbore.Visualization._Stage:
                    foreach (var stage in str.chronoStratigraphy.Stage)
                    {
                        if (depthValidation.Overlaps(stage.DepthRange))
                        {
                            var stageName = stage.StageName;
                            FloatRange displayRange = new FloatRange(str.TopDepth, str.BaseDepth);
                            var range = displayRange.Intersection(stage.DepthRange);
                            CreateAndSetupBar(stageName, range, stage.Color);
                        }
                    }

                    break;
                case BelnezaPanel.stratigraphyWellbore.Visualization._2ndOrder:
                    foreach (var second in str.sequenceStratigraphy.SecondOrder)
                    {
                        if (depthValidation.Overlaps(second.DepthRange))
                        {
                            var secondName = second.SequenceName;
                            FloatRange displayRange = new FloatRange(str.TopDepth, str.BaseDepth);
                            var range = displayRange.Intersection(second.DepthRange);
                            CreateAndSetupBar(secondName, range, second.Color);
                        }
                    }

                    break;
                case BelnezaPanel.stratigraphyWellbore.Visualization._3rdOrder:
                    foreach (var third in str.sequenceStratigraphy.ThirdOrder)
                    {
                        if (depthValidation.Overlaps(third.DepthRange))
                        {
                            var thirdName = third.SequenceName;
                            FloatRange displayRange = new FloatRange(str.TopDepth, str.BaseDepth);
                            var range = displayRange.Intersection(third.DepthRange);
                            CreateAndSetupBar(thirdName, range, third.Color);
                        }
                    }

                    break;
                case BelnezaPanel.stratigraphyWellbore.Visualization._4thOrder:
                    foreach (var fourth in str.sequenceStratigraphy.FourthOrder)
                    {
                        if (depthValidation.Overlaps(fourth.DepthRange))
                        {
                            var fourthName = fourth.SequenceName;
                            FloatRange displayRange = new FloatRange(str.TopDepth, str.BaseDepth);
                            var range = displayRange.Intersection(fourth.DepthRange);
                            CreateAndSetupBar(fourthName, range, fourth.Color);
                        }
                    }

                    break;
            }

            // When no interval qualifies, a single grey "No data" bar takes the place of the
            // chart.
            if (dictGraphs.Count == 0)
            {
                NoData();
            }

            // Stacking runs before the filter trims bars, so the remaining bars keep positions
            // computed with all bars present. The theme runs last and colours the labels.
            SortBars();
            CheckDisplayFilterRange(str);
            SetTheme(ApplicationSettings.Theme);
        }

        /// <summary>
        /// Each new bar triggers a full resize. The last call therefore sizes every bar against the
        /// complete set.
        /// </summary>
        private void CreateAndSetupBar(string name, FloatRange depthRange, Color color)
        {
            var bar = Instantiate(_barImage, _barStratigraphy).GetComponent<BarVisualization>();

            float meters = depthRange.Range();

            dictGraphs.Add(bar, meters);
            SetLabelAndColor(bar, name, meters, color);
            CalculateBarSize();
        }
        
        /// <summary>
        /// The label shows the thickness rounded to whole metres. The colour goes through a
        /// MaterialPropertyBlock, which sets _Color on this renderer only and does not create a
        /// material instance.
        /// </summary>
        private void SetLabelAndColor(BarVisualization barVisualization, string formationName, float meters, Color color)
        {
            barVisualization.Label.text = $"{formationName} | {meters:F0}m";
            var mpb = new MaterialPropertyBlock();
            barVisualization.Bar.GetPropertyBlock(mpb);
            mpb.SetColor("_Color", color);
            barVisualization.Bar.SetPropertyBlock(mpb);
        }

        /// <summary>
        /// Walks the keys from last to first, so the last entry sits lowest. Each bar's parent is
        /// placed at prevY plus a half height of 2.465 × scaleZ, and prevY then advances by the
        /// full height plus a 0.05 gap. With scaleZ 0.2 the first parent sits at y 0.493 and prevY
        /// becomes 1.036. A next bar with scaleZ 0.5 then sits at y 2.2685.
        /// </summary>
        public void SortBars()
        {
            var list = new List<GameObject>();

            for (int i = dictGraphs.Keys.Count - 1; i >= 0; i--)
            {
                var element = dictGraphs.Keys.ElementAt(i);
                if (element == null)
                {
                    continue;
                }

                list.Add(element.Bar.gameObject);
            }

            float prevY = 0;
            float space = 0.05f;

            foreach (GameObject right in list)
            {
                if (right == null)
                {
                    continue;
                }

                float scaleZ = right.transform.localScale.z;

                float rightY = 2.465f * scaleZ;

                if (right.transform.parent != null)
                {
                    var parentObject = right.transform.parent;
                    parentObject.localPosition = new Vector3(parentObject.localPosition.x, prevY + rightY,
                        parentObject.localPosition.z);
                }

                prevY += rightY * 2f + space;
            }
        }

        /// <summary>
        /// Floors each thickness at 0.2 m and sums them. Because the cap tests totalMeters, any
        /// total above 1.1 m gives a totalScale of 1.1. Each bar's z scale is that share of 1.1,
        /// floored at 0.2. For 300 m and 700 m, the z scales are 0.33 and 0.77. For 10 m and 990 m
        /// they are 0.2 (from 0.011) and 1.089. The y scale is copied from the BarVisualization's
        /// own transform.
        /// </summary>
        public void CalculateBarSize()
        {
            float totalMeters = 0;

            var rescaledDict = new Dictionary<BarVisualization, float>();
            foreach (var keyValuePair in dictGraphs)
            {
                var meters = keyValuePair.Value;
                if (meters < 0.2f)
                {
                    meters = 0.2f;
                }

                totalMeters += meters;

                rescaledDict.Add(keyValuePair.Key, meters);
            }

            var totalScale = totalMeters * 0.0001f;
            if (totalMeters > 1.1f)
            {
                totalScale = 1.1f;
            }

            var totalResult = 0f;

            foreach (var keyValuePair in rescaledDict)
            {
                var resultScale = totalScale * (keyValuePair.Value / totalMeters);
                if (resultScale < 0.2f)
                {
                    resultScale = 0.2f;
                }

                totalResult += resultScale;
                var scale = keyValuePair.Key.transform.localScale;
                keyValuePair.Key.Bar.gameObject.transform.localScale = new Vector3(0.2f, scale.y, resultScale);
            }
        }

        /// <summary>
        /// The bar is stored as 50 m so that it sizes as a full bar (z scale 1.1), while its label
        /// shows 0m.
        /// </summary>
        private void NoData()
        {
            var bar = Instantiate(_barImage, _barStratigraphy).GetComponent<BarVisualization>();

            dictGraphs.Add(bar, 50);
            SetLabelAndColor(bar, "No data", 0f, Color.gray);
            CalculateBarSize();
        }

        /// <summary>
        /// "upper" keeps only the first entry and "lower" keeps only the last. With four bars,
        /// "upper" destroys entries 1 to 3. The destroyed bars stay in dictGraphs, and "allZones"
        /// leaves every bar.
        /// </summary>
        private void CheckDisplayFilterRange(BelnezaPanel.stratigraphyWellbore stratigraphy)
        {
            BelnezaPanel.stratigraphyWellbore.VisualizationZones zone = stratigraphy.DisplayFilterRange;

            switch (zone)
            {
                case BelnezaPanel.stratigraphyWellbore.VisualizationZones.upper:
                    int i = 0;
                    foreach (var item in dictGraphs)
                    {
                        if (i > 0)
                        {
                            Destroy(item.Key.gameObject);
                        }

                        i++;
                    }

                    break;
                case BelnezaPanel.stratigraphyWellbore.VisualizationZones.lower:
                    int j = 0;
                    foreach (var item in dictGraphs)
                    {
                        if (j < dictGraphs.Count - 1)
                        {
                            Destroy(item.Key.gameObject);
                        }

                        j++;
                    }

                    break;
                case BelnezaPanel.stratigraphyWellbore.VisualizationZones.allZones:
                    break;
            }
        }

        /// <summary>
        /// Only the label colours change. The null check skips bars that Unity has already
        /// destroyed.
        /// </summary>
        public void SetTheme(ITheme style)
        {
            foreach (var item in dictGraphs)
            {
                if (item.Key == null)
                {
                    continue;
                }

                item.Key.Label.color = style.MapStyle.LabelColor;
            }
        }
    }
}
