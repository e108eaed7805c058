/*
 * Turns an array of JSON-backed records for one field into one or two QuanorenFieldModel instances
 * that hold production, cash-flow and emission graphs. ParseModel sorts each record into one of
 * four static lists. The list depends on whether the record's Type names production or cash flow,
 * and oil or gas. Each record becomes one GraphValues built from its dated points. Each list is
 * then deduplicated, put in display order and trimmed of years where no graph has a nonzero value.
 * If both oil and gas lists of one kind are filled, it returns separate OIL and GAS models;
 * otherwise it returns a single model. The static lists are reused as scratch space and cleared at
 * the start of each call.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.JALLATOR;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.QuanorenData
{
    public class QuanorenFieldModel
    {
        /// <summary>
        /// Scratch lists refilled on every ParseModel call. GetCache picks one per record, and
        /// GetDistinctAndOrdered copies them into new arrays, so models never hold these lists.
        /// </summary>
        private static readonly List<GraphValues> _hcOilGraphsCache = new();
        private static readonly List<GraphValues> _hcGasGraphsCache = new();
        private static readonly List<GraphValues> _cfOilGraphsCache = new();
        private static readonly List<GraphValues> _cfGasGraphsCache = new();
        /// <summary>
        /// Reused for each graph: filled with one record's points, then copied with ToArray before
        /// the next record clears them.
        /// </summary>
        private static readonly List<int> _yearsCache = new();
        private static readonly List<float> _valueCache = new();

        /// <summary>
        /// Substrings looked for in a record's Type. A Type without HcRef is treated as cash flow,
        /// and one without OilRef is treated as gas.
        /// </summary>
        private const string HcRef = "Production Profile";
        private const string CfRef = "Cash Flow";
        private const string OilRef = "OIL";
        private const string GasRef = "GAS";
        
        /// <summary>
        /// Production records keep the Summary subtype, but ParseModel skips cash-flow records with
        /// this subtype.
        /// </summary>
        public const string Summary = "Summary";
        
        public const string HcOil = "Oil";
        public const string HcGas = "Gas";
        public const string HcCond = "Cond";
        public const string HcNgl = "NGL";
        
        public const string CfRevenue = "Revenue";
        public const string CfTaxPayable = "Tax payable";
        public const string CfCapex = "Capex";
        public const string CfOpex = "Opex";
        public const string CfPostTax = "Post tax cash flow";
        
        /// <summary>
        /// The labels carry TextMeshPro rich-text tags, so the 2 and the x render as smaller
        /// subscripts.
        /// </summary>
        public const string EmCo2 = "CO<sub><size=16>2</size></sub> Discharge (total)";
        public const string EmNox = "NO<sub><size=16>x</size></sub> Discharge (total)";

        /// <summary>
        /// Display order used by GetDistinctAndOrdered: graphs whose Type matches an entry come
        /// first in this order, and any other types follow after them.
        /// </summary>
        public static readonly string[] HcOrdered = { HcOil, HcNgl, HcCond, HcGas, Summary };
        public static readonly string[] CfOrdered = { CfCapex, CfOpex, CfTaxPayable, CfRevenue, CfPostTax };

        public string Field;
        public JallatorOwnership[] Licencees;
        public GraphValues[] ProductionGraphs { get; private set; }
        public GraphValues[] CashFlowGraphs { get; private set; }
        public GraphValues[] EmissionGraphs { get; private set; }
        
        public bool HasProductionData => ProductionGraphs.HasContent();
        public bool HasCashFlowData => CashFlowGraphs.HasContent();
        public bool HasEmissionData => EmissionGraphs.HasContent();

        /// <summary>
        /// Emission graphs do not count here, so a model with only emission data reports no data.
        /// </summary>
        public bool HasData => HasProductionData || HasCashFlowData;

        /// <summary>
        /// Returns null rather than an empty sequence when graphs is null.
        /// </summary>
        public IEnumerable<GraphValues> GetNonNullValues(GraphValues[] graphs) => graphs?.Where(hc => hc != null);
        
        /// <summary>
        /// Set in ParseModel from every parsed point date, before TrimEmpty narrows the graphs.
        /// </summary>
        public int FromYear { get; private set; }
        public int ToYear { get; private set; }

        /// <summary>
        /// Example: a Type of "Cash Flow GAS" lacks HcRef and has no OIL, so it maps to
        /// _cfGasGraphsCache. Any production Type without OIL lands in the gas list.
        /// </summary>
        private static List<GraphValues> GetCache(string type) =>
            type.Contains(HcRef) ?
                type.Contains(OilRef) ? _hcOilGraphsCache : _hcGasGraphsCache :
                type.Contains(OilRef) ? _cfOilGraphsCache : _cfGasGraphsCache;

        /// <summary>
        /// Each entry of datas needs a "Type" and a "Values" JSON string that holds HcType or
        /// CashFlowType and a nested "Values" array of Date/Value points. A missing key throws
        /// KeyNotFoundException. dataName names the resulting models and appears in the duplicate
        /// log.
        /// </summary>
        public static QuanorenFieldModel[] ParseModel(Dictionary<string, object>[] datas, string dataName)
        {
            JallatorOwnership[] owners = null;
            _hcOilGraphsCache.Clear();
            _hcGasGraphsCache.Clear();
            _cfOilGraphsCache.Clear();
            _cfGasGraphsCache.Clear();

            // Production dates feed the historic bounds and cash-flow dates feed the forecast
            // bounds. The infinities let the first point set each bound, and Mathf.Min with an
            // unset bound returns the other one.
            var minHistoricDate = float.PositiveInfinity;
            var maxHistoricDate = float.NegativeInfinity;
            var minForecastDate = float.PositiveInfinity;
            var maxForecastDate = float.NegativeInfinity;

            foreach (var data in datas)
            {
                var type = data["Type"].ToString();
                var isHc = type.Contains(HcRef);
                var cache = GetCache(type);
                
                var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(data["Values"].ToString());
                // Only the first record that carries Licensees sets the owners, and every returned
                // model shares them.
                if (owners == null && values.TryGetValue("Licensees", out var o))
                {
                    owners = JsonConvert.DeserializeObject<JallatorOwnership[]>(o.ToString());
                }
                
                var subType = values[isHc ? "HcType" : "CashFlowType"].ToString();

                if (isHc || subType != Summary)
                {
                    var graphValues = new GraphValues(subType);
                    var graphPoints = JsonConvert.DeserializeObject<Dictionary<string, object>[]>(values["Values"].ToString());

                    _yearsCache.Clear();
                    _valueCache.Clear();

                    var hasValidValue = false;

                    for (var j = 0; j < graphPoints.Length; j++)
                    {
                        var d = graphPoints[j];
                        var date = ParseInt(d["Date"]);
                        var value = ParseFloat(d["Value"]);

                        _yearsCache.Add(date);
                        _valueCache.Add(value);

                        if (isHc)
                        {
                            minHistoricDate = Mathf.Min(minHistoricDate, date);
                            maxHistoricDate = Mathf.Max(maxHistoricDate, date);
                        }
                        else
                        {
                            minForecastDate = Mathf.Min(minForecastDate, date);
                            maxForecastDate = Mathf.Max(maxForecastDate, date);
                        }

                        // A graph is kept only if at least one point is a valid nonzero value. A
                        // graph with only zero or invalid values is added as null and filtered out
                        // later.
                        if (value.IsValidValue() && value != 0) 
                        {
                            hasValidValue = true;
                        }
                    }

                    if (!hasValidValue)
                    {
                        graphValues = null;
                    }
                    else
                    {
                        graphValues.SetValues(_yearsCache.ToArray(), _valueCache.ToArray());
                    }
                    
                    cache.Add(graphValues);
                    continue;

                    // int.Parse and float.Parse throw for a null or non-numeric Date or Value, so
                    // every point must carry parseable numbers.
                    int ParseInt(object data) => int.Parse(data?.ToString());
                    float ParseFloat(object data) => float.Parse(data?.ToString());
                }
            }

            GraphValues[] GetDistinctAndOrdered(List<GraphValues> graphCache, string[] orderedTypes)
            {
                // DistinctBy keeps the first graph of each Type, in list order.
                var distinct = graphCache.Where(ay => ay != null).DistinctBy(hc => hc.Type).ToArray();
                if (distinct.Length != graphCache.Count)
                {
                    Debug.LogError($"Cleaned up duplicates. {graphCache.Count-distinct.Length} duplicates found for {dataName}");
                }
                
                // Example: types Capex, Revenue and Royalty give ordered [Capex, Revenue]. Except
                // leaves [Royalty], which Union appends at the end.
                var ordered = orderedTypes
                    .Select(type => distinct.FirstOrDefault(g => g.Type == type))
                    .Where(g => g != null)
                    .ToArray();
                var unordered = distinct.Except(ordered);

                return ordered.Union(unordered).ToArray();
            }
        
            // Narrows every graph to the span of years where at least one graph in the set has a
            // valid nonzero value, so leading and trailing empty years are dropped together.
            // years.Min throws on an empty sequence, so the graphs must hold at least one year.
            static void TrimEmpty(GraphValues[] graphs)
            {
                var years = graphs.SelectMany(dc => dc.YearValues).Distinct().ToArray();
                var min = years.Min();
                var max = years.Max();

                var firstWithValue = min;
                var lastWithValue = max;
                // Scans upward for the first year with a value in any graph. If none is found,
                // firstWithValue stays at min and nothing is trimmed from that side.
                for (var i = min; i <= max; i++)
                {
                    var found = false;
                    foreach (var graph in graphs)
                    {
                        if (graph.YearRange.Includes(i) &&
                            Validate(graph.Values[graph.YearValues.IndexOf(i)]))
                        {
                            found = true;
                        }
                    }

                    if (found)
                    {
                        firstWithValue = i;
                        break;
                    }
                }

                for (var i = max; i >= min; i--)
                {
                    var found = false;
                    foreach (var graph in graphs)
                    {
                        if (graph.YearRange.Includes(i) &&
                            Validate(graph.Values[graph.YearValues.IndexOf(i)]))
                        {
                            found = true;
                        }
                    }

                    if (found)
                    {
                        lastWithValue = i;
                        break;
                    }
                }

                // Example: graphs spanning 2010 to 2030 with values only from 2015 to 2025 give
                // neededLen 11. A graph that starts at 2010 has start index 5: TakeLast(16) keeps
                // 2015 to 2030, and Take(11) keeps 2015 to 2025.
                if (firstWithValue > min || lastWithValue < max)
                {
                    var neededLen = lastWithValue - firstWithValue + 1;
                    foreach (var graph in graphs)
                    {
                        var graphLen = graph.YearValues.Length;
                        var graphFirstYear = graph.YearValues.GetFirst();
                        // The year offset is used as an array index, which matches only when
                        // YearValues holds consecutive ascending years. A graph that starts after
                        // firstWithValue keeps its own start.
                        var graphStartIndex = graphFirstYear > firstWithValue ? 0 : firstWithValue - graphFirstYear;
                        
                        graph.SetValues(graph.YearValues
                            .TakeLast(graphLen - graphStartIndex).Take(neededLen).ToArray(),
                            graph.Values
                                .TakeLast(graphLen - graphStartIndex).Take(neededLen).ToArray());
                    }
                }
            }

            static bool Validate(float x) => x.IsValidValue() && x != 0;
        
            // Both oil and gas lists of one kind holding graphs means the field reports the two
            // products separately, so one model is built per product.
            if (_hcOilGraphsCache.HasContent() && _hcGasGraphsCache.HasContent() ||
                _cfOilGraphsCache.HasContent() && _cfGasGraphsCache.HasContent())
            {
                var oilModel = new QuanorenFieldModel
                {
                    Field = dataName + " OIL",
                    ProductionGraphs = GetDistinctAndOrdered(_hcOilGraphsCache, HcOrdered),
                    CashFlowGraphs = GetDistinctAndOrdered(_cfOilGraphsCache, CfOrdered),
                    Licencees = owners,
                    FromYear = Mathf.RoundToInt(Mathf.Min(minHistoricDate, minForecastDate)),
                    ToYear = Mathf.RoundToInt(Mathf.Min(maxHistoricDate, maxForecastDate)),
                };
                TrimEmpty(oilModel.ProductionGraphs);
                TrimEmpty(oilModel.CashFlowGraphs);
                
                var gasModel = new QuanorenFieldModel()
                {
                    Field = dataName + " GAS",
                    ProductionGraphs = GetDistinctAndOrdered(_hcGasGraphsCache, HcOrdered),
                    CashFlowGraphs = GetDistinctAndOrdered(_cfGasGraphsCache, CfOrdered),
                    Licencees = owners,
                    FromYear = Mathf.RoundToInt(Mathf.Min(minHistoricDate, minForecastDate)),
                    ToYear = Mathf.RoundToInt(Mathf.Min(maxHistoricDate, maxForecastDate)),
                };
                TrimEmpty(gasModel.ProductionGraphs);
                TrimEmpty(gasModel.CashFlowGraphs);

                return
                    new[] { oilModel, gasModel
                };
            }

            // Otherwise one model is built from whichever oil list has graphs, falling back to the
            // gas list.
            var hcCache = _hcOilGraphsCache.HasContent() ? _hcOilGraphsCache : _hcGasGraphsCache;
            var cfCache = _cfOilGraphsCache.HasContent() ? _cfOilGraphsCache : _cfGasGraphsCache;
            {
                // Only this single-model path fills EmissionGraphs, with CO2 and NOx series of
                // random values.
                var model = new QuanorenFieldModel
                {
                    Field = dataName,
                    ProductionGraphs = GetDistinctAndOrdered(hcCache, HcOrdered),
                    CashFlowGraphs = GetDistinctAndOrdered(cfCache, CfOrdered),
                    EmissionGraphs = new [] { GetDummyValues(EmCo2), GetDummyValues(EmNox) },
                    Licencees = owners,
                    FromYear = Mathf.RoundToInt(Mathf.Min(minHistoricDate, minForecastDate)),
                    ToYear = Mathf.RoundToInt(Mathf.Min(maxHistoricDate, maxForecastDate)),
                };

                // TrimEmpty runs only on non-empty arrays, because years.Min throws on an empty
                // sequence.
                if (model.ProductionGraphs.HasContent())
                {
                    TrimEmpty(model.ProductionGraphs);
                }
                if (model.CashFlowGraphs.HasContent())
                {
                    TrimEmpty(model.CashFlowGraphs);
                }
                if (model.EmissionGraphs.HasContent())
                {
                    TrimEmpty(model.EmissionGraphs);
                }

                return new [] { model };
            }
        }
        
        /// <summary>
        /// Builds a series for the years 2023 to 2030 with eight random values. The int overload of
        /// Random.Range gives whole numbers from 50 up to 999.
        /// </summary>
        private static GraphValues GetDummyValues(string type)
        {
            float V() => Random.Range(50, 1000);
            
            var v = new GraphValues(type);
            v.SetValues(new[] { 2023, 2024, 2025, 2026, 2027, 2028, 2029, 2030 }, new[] { V(), V(), V(), V(), V(), V(), V(), V() });

            return v;
        }

        public override string ToString()
        {
            return $"{Field}: has prod: {ProductionGraphs.HasContent()}, has cf: {CashFlowGraphs.HasContent()}, has licencees: {Licencees.HasContent()}";
        }
    }
}
