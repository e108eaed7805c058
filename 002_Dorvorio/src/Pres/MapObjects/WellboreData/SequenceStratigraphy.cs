/*
 * Parses a wellbore's sequence-stratigraphic intervals from metadata JSON and sorts them into
 * second, third and fourth order for plotting. SetData deserialises the whole values array, then
 * filters it once per order by looking for a digit or word in the Level text. It records in
 * AvailableLevels which orders have entries. GetData returns the array matching a plot item type,
 * with All covering every interval, including those whose Level names no order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    /// <summary>
    /// Holds sequence-stratigraphic intervals for one wellbore, grouped by 2nd, 3rd and 4th order.
    /// </summary>
    public class SequenceStratigraphies : IWellMetadataObject
    {
        public SequenceStratigraphy[] All { get; private set; } = Array.Empty<SequenceStratigraphy>();
        public SequenceStratigraphy[] SecondOrder { get; private set; } = Array.Empty<SequenceStratigraphy>();
        public SequenceStratigraphy[] ThirdOrder { get; private set; } = Array.Empty<SequenceStratigraphy>();
        public SequenceStratigraphy[] FourthOrder { get; private set; } = Array.Empty<SequenceStratigraphy>();
        public PlotItemType Type => PlotItemType.Sequence;
        /// <summary>
        /// A new array is built on every read, so callers cannot change a shared one.
        /// </summary>
        public static PlotItemType[] SubTypes => new[] {PlotItemType.SequenceSecond, PlotItemType.SequenceThird, PlotItemType.SequenceFourth};
        public PlotItemType[] AvailableLevels { get; private set; } = Array.Empty<PlotItemType>();

        public string Source { get; private set; }
        public bool HasData => All.HasContent();

        /// <summary>
        /// Reads the intervals from the metadata values; the level name ("2nd order"/"Second
        /// order" and so on, case ignored) puts each in its order. False when nothing parsed.
        /// </summary>
        public bool SetData(WellMetadata source)
        {
            try
            {
                // Source is set before deserialising, so it survives a parse failure.
                Source = source.Source;
                // JSON "null" gives null here; the empty array keeps HasData false and the filters
                // working.
                All = JsonConvert.DeserializeObject<SequenceStratigraphy[]>(source.Values.ToString()) ?? Array.Empty<SequenceStratigraphy>();
                // Each order is filtered independently, so an interval whose Level holds both "2"
                // and "3" ends up in both SecondOrder and ThirdOrder.
                SecondOrder = All.Where(s => IsOrder(s, "2", "second")).ToArray();
                ThirdOrder = All.Where(s => IsOrder(s, "3", "third")).ToArray();
                FourthOrder = All.Where(s => IsOrder(s, "4", "fourth")).ToArray();
                // Must follow the three filters, since GetAvailableLevels reads their results.
                AvailableLevels = GetAvailableLevels().ToArray();
                return HasData;
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed parsing Sequencestratigraphy.\n{e}");
                return false;
            }
        }

        private static bool IsOrder(SequenceStratigraphy s, string digit, string word)
        {
            // Lower-casing makes the word match case-insensitive, and a null Level becomes empty,
            // which matches no order.
            string level = s.Level?.ToLowerInvariant() ?? string.Empty;
            // A substring match, e.g. "3rd Order" becomes "3rd order", contains "3" and is a
            // third-order interval; "Third order" matches through "third".
            return level.Contains(digit) || level.Contains(word);
        }

        public SequenceStratigraphy[] GetData(PlotItemType itemType)
        {
            switch (itemType)
            {
                case PlotItemType.Sequence:
                    return All;
                case PlotItemType.SequenceSecond:
                    return SecondOrder;
                case PlotItemType.SequenceThird:
                    return ThirdOrder;
                case PlotItemType.SequenceFourth:
                    return FourthOrder;
                default:
                    // Litho types and any other non-sequence type throw rather than returning an
                    // empty array.
                    throw new NotSupportedException(itemType.ToString());
            }
        }

        /// <summary>
        /// Yields the orders from second to fourth, skipping those without intervals.
        /// </summary>
        private IEnumerable<PlotItemType> GetAvailableLevels()
        {
            if (SecondOrder.HasContent()) yield return PlotItemType.SequenceSecond;
            if (ThirdOrder.HasContent()) yield return PlotItemType.SequenceThird;
            if (FourthOrder.HasContent()) yield return PlotItemType.SequenceFourth;
        }
    }

    /// <summary>
    /// One sequence-stratigraphic interval of a wellbore, drawn in the sequence colour.
    /// </summary>
    public class SequenceStratigraphy : IWelltop
    {
        [JsonProperty("Sequence Name")] public string SequenceName { get; set; }
        [JsonProperty("Level")] public string Level { get; set; }
        [JsonProperty("Base Depth")] public double BaseDepth { get; set; }
        [JsonProperty("Top Depth")] public double TopDepth { get; set; }
        public string Name => SequenceName;
        /// <summary>
        /// Every sequence interval gets the same colour, whatever its name or order.
        /// </summary>
        public Color Color => StratigraphyExtensions.SequenceColor;
        /// <summary>
        /// Top depth is the first end of the range and base the second.
        /// </summary>
        public FloatRange DepthRange => new FloatRange((float)TopDepth, (float)BaseDepth);
    }
}
