/*
 * Loads chronostratigraphic intervals from a metadata JSON array and groups them into system,
 * series and stage levels for plotting. SetData deserializes every row into All. For each level it
 * keeps one row per stage name. It then records which of the three levels came out non-empty, in
 * the fixed SubTypes order. GetData returns the whole set or a single level by plot item type.
 * Each interval works out its color from its name once and caches it.
 */
using System;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    public class ChronoStratigraphies : IWellMetadataObject
    {
        public ChronoStratigraphy[] All { get; private set; } = Array.Empty<ChronoStratigraphy>();
        /// <summary>
        /// This property hides the System namespace inside the class, which is why
        /// GetAvailableLevels has to write global::System.
        /// </summary>
        public ChronoStratigraphy[] System { get; private set;} = Array.Empty<ChronoStratigraphy>();
        public ChronoStratigraphy[] Series { get; private set; } = Array.Empty<ChronoStratigraphy>();
        public ChronoStratigraphy[] Stage { get; private set; }= Array.Empty<ChronoStratigraphy>();
        public PlotItemType Type => PlotItemType.Chrono;
        /// <summary>
        /// A new array on each read; its order fixes the order of AvailableLevels.
        /// </summary>
        public static PlotItemType[] SubTypes => new[] {PlotItemType.ChronoSystem, PlotItemType.ChronoSeries, PlotItemType.ChronoStage};
        public PlotItemType[] AvailableLevels { get; private set; } = Array.Empty<PlotItemType>();

        public string Source { get; private set; }
        public bool HasData => All.HasContent();

        public bool SetData(WellMetadata source)
        {
            try
            {
                Source = source.Source;
                var rawJson = source.Values.ToString();
                // A JSON null gives a null array, which makes the Where calls below throw, so the
                // method logs and returns false.
                All = JsonConvert.DeserializeObject<ChronoStratigraphy[]>(rawJson);
                // Level names must match exactly, and DistinctBy leaves one row per stage name, so
                // two "Jurassic" rows at different depths collapse into one.
                System = All.Where(s => s.LevelName == "System").DistinctBy(s => s.StageName).ToArray();
                Series = All.Where(s => s.LevelName == "Series").DistinctBy(s => s.StageName).ToArray();
                Stage = All.Where(s => s.LevelName == "Stage").DistinctBy(s => s.StageName).ToArray();
                AvailableLevels = GetAvailableLevels().ToArray();
                // True when any row parsed, even if none of them has one of the three level names.
                return HasData;
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed parsing Chronostratigraphy.\n{e}");
                return false;
            }
        }

        /// <summary>
        /// Chrono returns every parsed row, neither filtered nor deduplicated; any type outside the
        /// four listed throws.
        /// </summary>
        public ChronoStratigraphy[] GetData(PlotItemType itemType)
        {
            switch (itemType)
            {
                case PlotItemType.Chrono:
                    return All;
                case PlotItemType.ChronoSystem:
                    return System;
                case PlotItemType.ChronoSeries:
                    return Series;
                case PlotItemType.ChronoStage:
                    return Stage;
                default:
                    throw new NotSupportedException(itemType.ToString());
            }
        }

        /// <summary>
        /// Yields levels lazily in SubTypes order; SetData turns the result into an array once, so
        /// later reads don't run it again.
        /// </summary>
        global::System.Collections.Generic.IEnumerable<PlotItemType> GetAvailableLevels()
        {
            foreach (var subType in SubTypes)
            {
                switch (subType)
                {
                    case PlotItemType.ChronoSystem:
                        if (System.HasContent()) yield return PlotItemType.ChronoSystem;
                        continue;
                    case PlotItemType.ChronoSeries:
                        if (Series.HasContent()) yield return PlotItemType.ChronoSeries;
                        continue;
                    case PlotItemType.ChronoStage:
                        if (Stage.HasContent()) yield return PlotItemType.ChronoStage;
                        continue;
                }
            }
        }
    }

    public class ChronoStratigraphy : IWelltop
    {
        [JsonProperty("Stage Name")] public string StageName { get; set; }
        [JsonProperty("Level")] public string LevelName { get; set; }
        [JsonProperty("Base Depth")] public double BaseDepth { get; set; }
        [JsonProperty("Top Depth")] public double TopDepth { get; set; }
        public string Name => StageName;
        /// <summary>
        /// Worked out from the stage name on the first read and kept in _color.
        /// </summary>
        public Color Color => (_color ??= StratigraphyExtensions.GetStratigraphyColor(Name));
        /// <summary>
        /// Top and base come straight from the JSON with no sign change, unlike casing depth
        /// ranges.
        /// </summary>
        public FloatRange DepthRange => new FloatRange((float)TopDepth, (float)BaseDepth);

        Color? _color;
    }
}
