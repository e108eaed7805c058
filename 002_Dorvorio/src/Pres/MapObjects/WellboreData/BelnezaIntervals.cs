/*
 * Turns BELNEZA well metadata rows into coloured depth intervals. Each item class passes its row's
 * type name, top depth and base depth to WelltopBase; the three differ only in the colour set and
 * fallback colour they hand to GetDatasetColor. Each collection class parses WellMetadata.Values
 * through WelltopBase.ParseRows into one item per row, records the source, and reports through
 * SetData whether usable intervals came out.
 */
using System;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Models.WellLogs;
using Dorvorio.Shared.Models.BELNEZA;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    /// <summary>A lithology interval, coloured from the BELNEZA lithology colour set.</summary>
    public class LithologyItem : WelltopBase
    {
        /// <summary>
        /// The lithology type becomes the interval's Name, which GetColor passes as the lookup key.
        /// </summary>
        public LithologyItem(Lithology dto) : base(dto.LithologyType, dto.TopDepth, dto.BaseDepth) { }

        protected override Color GetColor() => GetDatasetColor(Name, StratigraphyExtensions.BelnezaLithologyId, StratigraphyExtensions.FallbackColor);
    }

    /// <summary>A facies interval, coloured from the BELNEZA facies colour set.</summary>
    public class FaciesItem : WelltopBase
    {
        public FaciesItem(Facies dto) : base(dto.FaciesType, dto.TopDepth, dto.BaseDepth) { }

        /// <summary>
        /// Facies pass FaciesColor as the last argument, where lithology passes FallbackColor.
        /// </summary>
        protected override Color GetColor() => GetDatasetColor(Name, StratigraphyExtensions.BelnezaFaciesId, StratigraphyExtensions.FaciesColor);
    }

    /// <summary>A depositional environment interval, coloured from the BELNEZA environments set.</summary>
    public class EnvironmentItem : WelltopBase
    {
        public EnvironmentItem(Environments dto) : base(dto.EnvironmentType, dto.TopDepth, dto.BaseDepth) { }

        protected override Color GetColor() => GetDatasetColor(Name, StratigraphyExtensions.BelnezaEnvironmentsId, StratigraphyExtensions.EnvironmentsColor);
    }

    /// <summary>The lithology intervals of one wellbore from one source.</summary>
    public class LithologyItems : IWellMetadataObject
    {
        /// <summary>
        /// Starts as an empty array, so All is never null before SetData runs.
        /// </summary>
        public LithologyItem[] All { get; private set; } = Array.Empty<LithologyItem>();
        public PlotItemType Type => PlotItemType.Lithology;
        public string Source { get; private set; }
        public bool HasData => All.HasContent();

        public bool SetData(WellMetadata source)
        {
            // Source is set before parsing, so it changes even when parsing then fails.
            Source = source.Source;
            try
            {
                All = WelltopBase.ParseRows<Lithology>(source.Values, "Lithology").Select(x => new LithologyItem(x)).ToArray();
            }
            catch (Exception e)
            {
                // On a parse error, All keeps its previous items and the method returns false.
                Debug.LogError($"Failed parsing lithology.\n{e}");
                return false;
            }
            // Returns HasData, so a parse that succeeds can still report false; only a parse error
            // is logged.
            return HasData;
        }
    }

    /// <summary>The facies intervals of one wellbore from one source.</summary>
    public class FaciesItems : IWellMetadataObject
    {
        public FaciesItem[] All { get; private set; } = Array.Empty<FaciesItem>();
        public PlotItemType Type => PlotItemType.Facies;
        public string Source { get; private set; }
        public bool HasData => All.HasContent();

        public bool SetData(WellMetadata source)
        {
            Source = source.Source;
            try
            {
                // Same steps as LithologyItems.SetData, with "Facies" as the label passed to
                // ParseRows.
                All = WelltopBase.ParseRows<Facies>(source.Values, "Facies").Select(x => new FaciesItem(x)).ToArray();
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed parsing facies.\n{e}");
                return false;
            }
            return HasData;
        }
    }

    /// <summary>The depositional environment intervals of one wellbore from one source.</summary>
    public class EnvironmentItems : IWellMetadataObject
    {
        public EnvironmentItem[] All { get; private set; } = Array.Empty<EnvironmentItem>();
        public PlotItemType Type => PlotItemType.Environments;
        public string Source { get; private set; }
        public bool HasData => All.HasContent();

        public bool SetData(WellMetadata source)
        {
            Source = source.Source;
            try
            {
                // As above, with the "Environments" label. On failure All keeps its previous
                // intervals while Source already holds the new source.
                All = WelltopBase.ParseRows<Environments>(source.Values, "Environments").Select(x => new EnvironmentItem(x)).ToArray();
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed parsing environments.\n{e}");
                return false;
            }
            return HasData;
        }
    }
}
