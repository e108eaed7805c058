/*
 * Parses a wellbore's lithostratigraphic intervals from metadata JSON and sorts them into group
 * and formation levels for plotting. SetData deserialises the whole values array into
 * LithoStratigraphy objects, filters them by their Level text and records in AvailableLevels which
 * levels have any entries. GetData then returns the array matching a plot item type. Intervals
 * whose Level is neither group nor formation appear only in All.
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
    /// Holds lithostratigraphic intervals for one wellbore, grouped by Group and Formation level.
    /// </summary>
    public class LithoStratigraphies : IWellMetadataObject
    {
        public LithoStratigraphy[] All { get; private set; } = Array.Empty<LithoStratigraphy>();
        public LithoStratigraphy[] Groups { get; private set; } = Array.Empty<LithoStratigraphy>();
        public LithoStratigraphy[] Formations { get; private set; } = Array.Empty<LithoStratigraphy>();
        public PlotItemType Type => PlotItemType.Litho;
        /// <summary>
        /// A new array is built on every read, so a caller changing it does not affect other
        /// callers.
        /// </summary>
        public static PlotItemType[] SubTypes => new[] {PlotItemType.LithoGroup, PlotItemType.LithoFormation};
        public PlotItemType[] AvailableLevels { get; private set; } = Array.Empty<PlotItemType>();

        public string Source { get; private set; }
        public bool HasData => All.HasContent();

        /// <summary>
        /// Reads the intervals from the metadata values; the level name ("Group", "Formation",
        /// case ignored) puts each in its level. False when nothing parsed.
        /// </summary>
        public bool SetData(WellMetadata source)
        {
            try
            {
                // Source is set first, so it is kept even if deserialising throws.
                Source = source.Source;
                // JSON "null" deserialises to null; the empty array keeps HasData false instead of
                // failing later in the filters.
                All = JsonConvert.DeserializeObject<LithoStratigraphy[]>(source.Values.ToString()) ?? Array.Empty<LithoStratigraphy>();
                Groups = All.Where(s => IsLevel(s, "group")).ToArray();
                Formations = All.Where(s => IsLevel(s, "formation")).ToArray();
                // AvailableLevels is computed only after Groups and Formations are set, since
                // GetAvailableLevels reads them.
                AvailableLevels = GetAvailableLevels().ToArray();
                return HasData;
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed parsing Lithostratigraphy.\n{e}");
                return false;
            }
        }

        /// <summary>
        /// The match is exact after trimming, so " Group " counts as a group but "Subgroup" does
        /// not, and a null Level matches no level.
        /// </summary>
        private static bool IsLevel(LithoStratigraphy s, string level) =>
            s.Level != null && s.Level.Trim().Equals(level, StringComparison.OrdinalIgnoreCase);

        public LithoStratigraphy[] GetData(PlotItemType itemType)
        {
            switch (itemType)
            {
                case PlotItemType.Litho:
                    return All;
                case PlotItemType.LithoGroup:
                    return Groups;
                case PlotItemType.LithoFormation:
                    return Formations;
                default:
                    // Any type other than the three litho ones, such as a sequence type, throws
                    // instead of returning an empty array.
                    throw new NotSupportedException(itemType.ToString());
            }
        }

        /// <summary>
        /// Yields group before formation, and nothing when neither level has entries.
        /// </summary>
        private IEnumerable<PlotItemType> GetAvailableLevels()
        {
            if (Groups.HasContent()) yield return PlotItemType.LithoGroup;
            if (Formations.HasContent()) yield return PlotItemType.LithoFormation;
        }
    }

    /// <summary>
    /// One lithostratigraphic interval (a group or a formation) of a wellbore.
    /// </summary>
    public class LithoStratigraphy : IWelltop
    {
        [JsonProperty("Formation Name")] public string FormationName { get; set; }
        [JsonProperty("Level")] public string Level { get; set; }
        [JsonProperty("Base Depth")] public double BaseDepth { get; set; }
        [JsonProperty("Top Depth")] public double TopDepth { get; set; }
        /// <summary>
        /// Groups and formations alike take their display name from the "Formation Name" property.
        /// </summary>
        public string Name => FormationName;
        /// <summary>
        /// The colour is looked up by name once and then cached.
        /// </summary>
        public Color Color => _color ??= StratigraphyExtensions.GetStratigraphyColor(Name);
        /// <summary>
        /// Top depth is the first end and base the second, e.g. top 1200 and base 1350 give the
        /// range (1200, 1350).
        /// </summary>
        public FloatRange DepthRange => new FloatRange((float)TopDepth, (float)BaseDepth);

        /// <summary>
        /// Stays null until Color is first read, after which the looked-up colour is reused.
        /// </summary>
        Color? _color;
    }
}
