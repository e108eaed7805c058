/*
 * Converts log-view preferences between the runtime LogPrefs object graph and a flat, string-keyed
 * form for serialization. Each DTO constructor turns dictionaries into parallel key/value arrays
 * or string-keyed dictionaries, and turns enums and Guids into strings. Each ToNiceObject does the
 * reverse, parsing plot keys back with PlotParsingExtensions.Parse. Graph and pie chart DTOs carry
 * an IsValid flag, so a null entry is read back as null and filtered out of the rebuilt arrays.
 * After rebuilding, LogPrefsDto.ToNiceObject replaces composite-log graphs that have no selection
 * with one graph per default composite.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.IO.Serialization;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;

#endregion

namespace Dorvorio.Models.ApplicationSettings.WellView {
    /// <summary>
    /// Serializable form of LogPrefs. When it is built from a null source, every field keeps its
    /// default of null.
    /// </summary>
    public class LogPrefsDto : ISerializable<LogPrefs> {
        /// <summary>
        /// Parallel arrays: ToNiceObject pairs RelativeGraphScaleKeys[i] with
        /// RelativeGraphScaleValues[i], so it relies on both arrays having the same length and
        /// order.
        /// </summary>
        public string[] RelativeGraphScaleKeys;
        public bool[] RelativeGraphScaleValues;

        /// <summary>
        /// Nullable, so an unset preference is written and read back as null rather than false.
        /// </summary>
        public bool? RelativePorpermHelPorScale;
        public bool? RelativePorpermSumPorScale;
        public bool? RelativePorpermHorPermScale;

        /// <summary>
        /// Parallel to InputWidgetPrefValues, index for index, in the same way as the relative
        /// graph scale arrays.
        /// </summary>
        public string[] InputWidgetPrefKeys;
        public WidgetPrefsJson[] InputWidgetPrefValues;
        public string SelectedMineralgySection;

        public LogGraphModelDto[] LogGraphs;
        public PieChartModelDto[]  PieCharts;
        public ScatterPlotModelDto[]  ScatterPlots;

        public Dictionary<string, int> TargetBarPlotIndices;
        public Dictionary<string, int> TargetScatterPlotXIndices;
        public Dictionary<string, int> TargetScatterPlotYIndices;

        public LogPrefsDto(LogPrefs source) {
            if (source == null) {
                return;
            }

            // Keys are stored through ToString and restored with PlotParsingExtensions.Parse in
            // ToNiceObject. A null source dictionary leaves both arrays null.
            RelativeGraphScaleKeys    = source.RelativeGraphScales?.Keys.Select(k => k.ToString()).ToArray();
            RelativeGraphScaleValues  = source.RelativeGraphScales?.Values.ToArray();
            RelativePorpermHelPorScale = source.RelativePorpermHelPorScale;
            RelativePorpermSumPorScale = source.RelativePorpermSumPorScale;
            RelativePorpermHorPermScale = source.RelativePorpermHorPermScale;

            InputWidgetPrefKeys         = source.InputWidgetPrefs?.Keys.Select(k => k.ToString()).ToArray();
            InputWidgetPrefValues       = source.InputWidgetPrefs?.Values.Select(v => new WidgetPrefsJson(v)).ToArray();
            SelectedMineralgySection    = source.SelectedMineralgySection;

            // Each model is wrapped in its own DTO. A null entry still produces a DTO, with
            // IsValid false.
            LogGraphs         = source.LogGraphs?.Select(m => new LogGraphModelDto(m)).ToArray();
            PieCharts         = source.PieCharts?.Select(m => new PieChartModelDto(m)).ToArray();
            ScatterPlots      = source.ScatterPlots?.Select(m => new ScatterPlotModelDto(m)).ToArray();
            // Re-keyed by the string form of each key; the int values are copied unchanged.
            TargetBarPlotIndices = source.TargetBarPlotIndices?.ToDictionary(p => p.Key.ToString(), p => p.Value);
            TargetScatterPlotXIndices = source.TargetScatterPlotXIndices?.ToDictionary(p => p.Key.ToString(), p => p.Value);
            TargetScatterPlotYIndices = source.TargetScatterPlotYIndices?.ToDictionary(p => p.Key.ToString(), p => p.Value);
        }

        /// <summary>
        /// Rebuilds a LogPrefs from the stored arrays and dictionaries, then upgrades older
        /// composite-log graphs before returning.
        /// </summary>
        public LogPrefs ToNiceObject() {
            var relativeGraphScales = (Dictionary<PlotItemType, bool>)null;
            if (RelativeGraphScaleKeys != null) {
                var count = RelativeGraphScaleKeys.Length;
                relativeGraphScales = new Dictionary<PlotItemType, bool>(count);
                for (var i = 0; i < count; i++) {
                    var type = PlotParsingExtensions.Parse(RelativeGraphScaleKeys[i]);
                    // If two stored strings parse to the same PlotItemType, the later index
                    // overwrites the earlier one instead of Add throwing. For example, values
                    // [true, false] under the same parsed key leave false.
                    if (relativeGraphScales.ContainsKey(type)) {
                        relativeGraphScales[type] = RelativeGraphScaleValues[i];
                    } else {
                        relativeGraphScales.Add(type, RelativeGraphScaleValues[i]);
                    }
                }
            }

            // Same key-parsing loop as above, with each stored value converted through
            // WidgetPrefsJson.ToNiceObject.
            var widgetPrefsDict = (Dictionary<PlotItemType, IWidgetPrefs>)null;
            if (InputWidgetPrefKeys != null) {
                var count = InputWidgetPrefKeys.Length;
                widgetPrefsDict = new Dictionary<PlotItemType, IWidgetPrefs>(count);
                for (var i = 0; i < count; i++) {
                    var type = PlotParsingExtensions.Parse(InputWidgetPrefKeys[i]);
                    if (widgetPrefsDict.ContainsKey(type)) {
                        widgetPrefsDict[type] = InputWidgetPrefValues[i].ToNiceObject();
                    } else {
                        widgetPrefsDict.Add(type, InputWidgetPrefValues[i].ToNiceObject());
                    }
                }
            }

            // Unlike the loops above, ToDictionary throws an ArgumentException if two string keys
            // in a Target dictionary parse to the same PlotItemType.
            var result = new LogPrefs
                                 {
                                     RelativeGraphScales = relativeGraphScales,
                                     InputWidgetPrefs    = widgetPrefsDict,
                                     RelativePorpermHelPorScale = RelativePorpermHelPorScale,
                                     RelativePorpermSumPorScale = RelativePorpermSumPorScale,
                                     RelativePorpermHorPermScale = RelativePorpermHorPermScale,
                                     SelectedMineralgySection = SelectedMineralgySection,
                
                                     LogGraphs         = LogGraphs?.Select(m => m.ToNiceObject()).Where(m => m != null).ToArray(),
                                     PieCharts         = PieCharts?.Select(m => m.ToNiceObject()).Where(m => m != null).ToArray(),
                                     ScatterPlots      = ScatterPlots?.Select(m => m.ToNiceObject()).Where(m => m != null).ToArray(),
                                     TargetBarPlotIndices = TargetBarPlotIndices?.ToDictionary(
                                                                                               pair => PlotParsingExtensions.Parse(pair.Key), pair => pair.Value),
                                     TargetScatterPlotXIndices = TargetScatterPlotXIndices?.ToDictionary(
                                                                                                         pair => PlotParsingExtensions.Parse(pair.Key), pair => pair.Value),
                                     TargetScatterPlotYIndices = TargetScatterPlotYIndices?.ToDictionary(
                                                                                                         pair => PlotParsingExtensions.Parse(pair.Key), pair => pair.Value),
                                 };
            
            //apply backwards compability for composite logs that were stored as a single graph.
            void CheckCompositeLogBackwardsCompability() {
                // Selects the older layout: graphs whose source file is a CompositeLog but whose
                // Selection has no content.
                var compositeLogGraphs = result.LogGraphs?.Where(m => m.plotSource.FileData.Type == LogType.CompositeLog && !m.Selection.HasContent()).ToArray();
                if (compositeLogGraphs.HasContent()) {
                    // Edits happen on a list copy, so removing and inserting graphs does not
                    // disturb the filtered array being iterated.
                    var allGraphs     = result.LogGraphs.ToList();
                        
                    var defaultComposites = new[] {
                                                      CompositeLibrary.LockedCaliper,
                                                      CompositeLibrary.LockedGammaRay,
                                                      CompositeLibrary.LockedSonic
                                                  };

                    foreach (var compositeGraph in compositeLogGraphs) {
                        // IndexOf is taken from the current list, which already reflects earlier
                        // replacements. Each old graph is then swapped in place for the default
                        // composites. For example, [A, C, B] with C as the composite becomes [A,
                        // Caliper, GammaRay, Sonic, B].
                        var index = allGraphs.IndexOf(compositeGraph);
                        allGraphs.RemoveAt(index);

                        for (var i = 0; i < defaultComposites.Length; i++) {
                            var composite = defaultComposites[i];
                            // Layout and scale settings come from the composite's PlotModel, while
                            // wellbore, source and parameters are copied from the replaced graph.
                            // PositionX steps by 120 per composite, so a base of 300 gives 300,
                            // 420 and 540.
                            var newGraph  = new LogGraphModel {
                                                                  WellboreId = compositeGraph.WellboreId,
                                                                  PositionX = compositeGraph.PositionX + i * 120f,

                                                                  Alignment = composite.PlotModel.Options.Alignment,
                                                                  PlotType  = composite.PlotModel.Options.GraphPlotType,
                                                                  ScaleType = composite.PlotModel.Options.Scale,
                                                                  plotSource = compositeGraph.plotSource,
                                                                  Selection = new []{composite.Symbol},
                                                                  LockedScales = composite.PlotModel.LockedScales,
                                                                  Parameters = compositeGraph.Parameters
                                                              };
                            allGraphs.Insert(index + i, newGraph);
                        }
                    }
                    
                    // LogGraphs is written back only when at least one composite graph was found.
                    result.LogGraphs = allGraphs.ToArray();
                }
            }    
            
            // Must run after result is built, since it reads and replaces result.LogGraphs.
            CheckCompositeLogBackwardsCompability();

            return result;
        }
    }

    /// <summary>
    /// Serializable form of LogGraphModel, with enums and the wellbore Guid stored as strings.
    /// </summary>
    public class LogGraphModelDto : ISerializable<LogGraphModel> {
        public string             WellboreId;
        public float              PositionX;
        public string             Alignment;
        public string             PlotType;
        public string             ScaleType;
        public LogSourceDto       LogSource;
        public string[]           Selection;
        public FloatRangeJson[] LockedScales;
        public string             Parameters;
        /// <summary>
        /// False when built from a null model. ToNiceObject then returns null, and that null is
        /// filtered out when LogPrefs is loaded.
        /// </summary>
        public bool IsValid;

        public LogGraphModelDto(LogGraphModel source) {
            IsValid = source != null;
            if (!IsValid) {
                return;
            }
            
            // WellboreId is stored as a Guid string and parsed back with Guid.Parse, which throws
            // on null. An entry stored with IsValid false is read back as null by ToNiceObject and
            // left out of the loaded LogPrefs.
            WellboreId         = source.WellboreId.ToString();
            PositionX          = source.PositionX;
            // Enum names are stored as text and read back with ParseEnum, which is passed Left,
            // Bar and Linear as its second argument.
            Alignment          = source.Alignment.ToString();
            PlotType           = source.PlotType.ToString();
            ScaleType          = source.ScaleType.ToString();
            LogSource          = new LogSourceDto(source.plotSource);
            // The array reference is assigned directly, so the DTO and the model share the same
            // Selection array.
            Selection          = source.Selection;
            LockedScales       = source.LockedScales?.Select(s => new FloatRangeJson(s)).ToArray();
            // A null Parameters stays null; otherwise its ToString result is what gets stored.
            Parameters         = source.Parameters?.ToString();
        }

        /// <summary>
        /// Returns null for an invalid entry. Guid.Parse throws if WellboreId does not hold a Guid
        /// string.
        /// </summary>
        public LogGraphModel ToNiceObject() {
            if (!IsValid) {
                return null;
            }
            // A missing LogSource falls back to an Xrf source for trace-element selection with
            // empty strings, so plotSource is never null after loading.
            return new LogGraphModel {
                                         WellboreId         = System.Guid.Parse(WellboreId),
                                         PositionX          = PositionX,
                                         Alignment          = Alignment.ParseEnum(GraphAlignment.Left),
                                         PlotType           = PlotType.ParseEnum(GraphPlotType.Bar),
                                         ScaleType          = ScaleType.ParseEnum(GraphScaleType.Linear),
                                         plotSource         = LogSource?.ToNiceObject() ?? new PlotSource(LogType.Xrf, string.Empty, string.Empty, PlotItemType.TraceElement, PlotInputType.Selection),
                                         Selection          = Selection,
                                         LockedScales = LockedScales?.Select(s => s.ToNiceObject()).ToArray(),
                                         Parameters = Parameters
                                     };
        }
    }

    /// <summary>
    /// Serializable form of PieChartModel. It uses the same IsValid convention as LogGraphModelDto,
    /// so a null chart is read back as null.
    /// </summary>
    public class PieChartModelDto : ISerializable<PieChartModel> {
        public string             WellboreId;
        public Vector2Json        WidgetPosition;
        public LogSourceDto       WelltopLogSource;
        public string Welltop;
        public LogSourceDto LogSource;
        public bool IsValid;

        public PieChartModelDto(PieChartModel source) {
            IsValid = source != null;
            if (!IsValid) {
                return;
            }
            
            WellboreId          = source.WellboreId.ToString();
            WidgetPosition      = new Vector2Json(source.WidgetPosition);
            // The welltop source and the plotted source are stored as separate LogSourceDto
            // values.
            WelltopLogSource    = new LogSourceDto(source.WelltopSource);
            Welltop             = source.Welltop;
            LogSource           = new LogSourceDto(source.plotSource);
        }

        /// <summary>
        /// Returns null for an invalid entry. WellboreId goes through Guid.Parse, so it must hold a
        /// Guid string.
        /// </summary>
        public PieChartModel ToNiceObject() {
            if (!IsValid) {
                return null;
            }
            // A missing welltop source becomes PlotSource.Empty, and a missing LogSource becomes
            // an Xrf major-element selection source with empty strings.
            return new PieChartModel {
                                         WellboreId       = System.Guid.Parse(WellboreId),
                                         WidgetPosition   = WidgetPosition.ToNiceObject(),
                                         WelltopSource    = WelltopLogSource?.ToNiceObject() ?? PlotSource.Empty,
                                         Welltop          = Welltop,
                                         plotSource       = LogSource?.ToNiceObject() ?? new PlotSource(LogType.Xrf, string.Empty, string.Empty, PlotItemType.MajorElement, PlotInputType.Selection)
                                     };
        }
    }
}
