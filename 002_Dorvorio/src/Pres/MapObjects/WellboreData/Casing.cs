/*
 * Parses well casing rows from a metadata JSON payload and splits them into rows that can be drawn
 * as casing and rows that can be drawn as bit size. Casings.SetData picks a DTO shape by source
 * name: NPD and Diskos sources try a bare array first and fall back to an object holding a
 * "Casing" array, while BELNEZA uses only the keyed object. Each DTO becomes a Casing, and
 * Casing.IsValid filters All into the two arrays that GetData returns by plot item type. Any parse
 * failure is logged and reported as false.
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
    public class Casings : IWellMetadataObject
    {
        public PlotItemType Type => PlotItemType.Casing;
        /// <summary>
        /// All holds every parsed row, and the two filtered arrays are derived from it in SetData.
        /// All three start empty, so the Has* checks work before any data arrives.
        /// </summary>
        public Casing[] All { get; private set; } = Array.Empty<Casing>();
        public Casing[] CasingCollection { get; private set; } = Array.Empty<Casing>();
        public Casing[] BitSizeColleciton { get; private set; } = Array.Empty<Casing>();
        public bool HasData => All.HasContent();
        public bool HasCasing => CasingCollection.HasContent();
        public bool HasBitSizes => BitSizeColleciton.HasContent();
        private event Action OnCasingsUpdated;

        public string Source { get; private set; }

        /// <summary>
        /// Returns true when at least one row was parsed, even if none passes the casing or
        /// bit-size filter.
        /// </summary>
        public bool SetData(WellMetadata source)
        {
            try
            {
                Source = source.Source;
                // Values is turned back into JSON text so it can be deserialized into whichever
                // DTO shape the source needs.
                var rawJson = source.Values.ToString();

                // Source names are compared exactly and case-sensitively; a null Source throws
                // here and is caught below as a parse failure.
                if (Source.Equals("Norwegian Petroleum Directorate")
                    || Source.Equals("NPD")
                    || Source.Equals("Diskos"))
                {
                    // First shape: a bare JSON array of rows.
                    try
                    {
                        var values = JsonConvert.DeserializeObject<NpdDiskosCasingDto[]>(rawJson);
                        All = values.Select(x => new Casing(x)).ToArray();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(
                            $"Failed parsing casing to direct array. Trying again with the other other structure.\n{e}");
                        // Second shape: an object whose "Casing" key holds the array; if this also
                        // fails or the key is missing, the outer catch logs and returns false.
                        var values = JsonConvert
                            .DeserializeObject<Dictionary<string, NpdDiskosCasingDto[]>>(rawJson)["Casing"];
                        All = values.Select(x => new Casing(x)).ToArray();
                    }
                }
                else if (Source.Equals("BELNEZA"))
                {
                    // BELNEZA has only the keyed shape and no fallback.
                    var values = JsonConvert.DeserializeObject<Dictionary<string, BelnezaCasingDto[]>>(rawJson)["Casing"];
                    All = values.Select(x => new Casing(x)).ToArray();
                }

                // Filtering also runs for an unknown source, recomputing from whatever All already
                // held, so the result reflects that earlier data.
                CasingCollection = All.Where(c => c.IsValid(PlotItemType.Casing)).ToArray();
                BitSizeColleciton = All.Where(c => c.IsValid(PlotItemType.BitSize)).ToArray();

                if (!HasData)
                {
                    return false;
                }

                OnCasingsUpdated?.Invoke();
                OnCasingsUpdated = null;

                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed parsing casing.\n{e}");
                return false;
            }
        }

        /// <summary>
        /// Returns the prefiltered arrays, so callers see only rows that passed IsValid; any other
        /// plot item type throws NotSupportedException.
        /// </summary>
        public Casing[] GetData(PlotItemType itemType)
        {
            switch (itemType)
            {
                case PlotItemType.Casing:
                    return CasingCollection;
                case PlotItemType.BitSize:
                    return BitSizeColleciton;
                default:
                    throw new NotSupportedException(itemType.ToString());
            }
        }
    }

    /// <summary>
    /// One row shared by both sources; fields a source doesn't supply keep their defaults of null
    /// strings and zero floats.
    /// </summary>
    public class Casing
    {
        public string CasingType;

        public string CasingDiameterInchFormatted;
        public float CasingDiameterInchCalculated;

        public string BitSizeInchFormatted;
        public float BitSizeInchCalculated;

        public float CasingTopDepth;
        public float CasingBaseDepth;
        public float BitSizeTopDepth;
        public float BitSizeBaseDepth;

        public string CasingComment;

        public Casing(NpdDiskosCasingDto dto)
        {
            CasingType = dto.CasingType;
            CasingDiameterInchFormatted = dto.CasingDiameterInchFormatted;
            CasingDiameterInchCalculated = dto.CasingDiameterInchCalculated;
            BitSizeInchFormatted = dto.BitSizeInchFormatted;
            BitSizeInchCalculated = dto.BitSizeInchCalculated;
            CasingTopDepth = dto.CasingTopDepth;
            CasingBaseDepth = dto.CasingBaseDepth;
            BitSizeTopDepth = dto.BitSizeTopDepth;
            BitSizeBaseDepth = dto.BitSizeBaseDepth;
            CasingComment = dto.CasingComment;
        }

        /// <summary>
        /// Copies only the diameter and the two casing depths; CasingType stays null and the
        /// bit-size fields stay zero.
        /// </summary>
        public Casing(BelnezaCasingDto dto)
        {
            CasingDiameterInchCalculated = dto.CasingDiameters;
            CasingTopDepth = dto.TopDepth;
            CasingBaseDepth = dto.BaseDepth;
        }

        /// <summary>
        /// Depths are negated so deeper points get lower values; e.g. a casing from 100 down to 450
        /// gives FloatRange(-100, -450).
        /// </summary>
        public FloatRange GetDepthRange(PlotItemType itemType)
        {
            switch (itemType)
            {
                case PlotItemType.Casing:
                    return new FloatRange(-CasingTopDepth, -CasingBaseDepth);
                case PlotItemType.BitSize:
                    return new FloatRange(-BitSizeTopDepth, -BitSizeBaseDepth);
                default:
                    throw new NotSupportedException(itemType.ToString());
            }
        }
        
        public bool IsValid(PlotItemType itemType)
        {
            // Zero counts as valid, negatives do not, and the value must also pass IsValidValue.
            bool IsValidNumber(float number)
            {
                return number.IsValidValue() && number >= 0;
            }
            switch (itemType)
            {
                case PlotItemType.Casing:
                    // Open-hole, pilot-hole and PROD rows never plot as casing, but open-hole and
                    // PROD rows can still plot as bit size below.
                    switch (CasingType)
                    {
                        // An empty type also rules out BELNEZA rows, which never set CasingType, so
                        // they can't show as casing or bit size here.
                        case "":
                        case "OPEN HOLE":
                        case "PILOT HOLE":
                        case "PROD":
                            return false;
                    }

                    // All three numbers must pass; e.g. top 0, base 200, diameter 20 is accepted,
                    // while a diameter of -1 rejects the row.
                    return IsValidNumber(CasingTopDepth)
                           && IsValidNumber(CasingBaseDepth)
                           && IsValidNumber(CasingDiameterInchCalculated);
                case PlotItemType.BitSize:
                    // Only pilot-hole rows and rows with an empty type are kept out of the
                    // bit-size set.
                    switch (CasingType)
                    {
                        case "":
                        case "PILOT HOLE":
                            return false;
                    }

                    return IsValidNumber(BitSizeTopDepth)
                           && IsValidNumber(BitSizeBaseDepth)
                           && IsValidNumber(BitSizeInchCalculated);
                default:
                    throw new NotSupportedException(itemType.ToString());
            }
        }
    }

    /// <summary>
    /// Json.NET matches JSON keys to these property names, and the constructor parameters carry the
    /// same names, so the object can be built through the constructor.
    /// </summary>
    public class NpdDiskosCasingDto
    {
        public string WellboreName { get; set; }

        public string CasingType { get; set; }

        public string CasingDiameterInchFormatted { get; set; }

        public float CasingDiameterInchCalculated { get; set; }
        public string CasingComment { get; set; }
        public string BitSizeInchFormatted { get; set; }

        public float BitSizeInchCalculated { get; set; }
        public float CasingTopDepth { get; set; }
        public float CasingBaseDepth { get; set; }
        public float BitSizeTopDepth { get; set; }
        public float BitSizeBaseDepth { get; set; }

        public NpdDiskosCasingDto(
            string wellboreName,
            string casingType,
            string casingDiameterInchFormatted,
            float casingDiameterInchCalculated,
            string casingComment,
            string bitSizeInchFormatted,
            float bitSizeInchCalculated,
            float casingTopDepth,
            float casingBaseDepth,
            float bitSizeTopDepth,
            float bitSizeBaseDepth)
        {
            WellboreName = wellboreName;
            CasingType = casingType;
            CasingDiameterInchFormatted = casingDiameterInchFormatted;
            CasingDiameterInchCalculated = casingDiameterInchCalculated;
            CasingComment = casingComment;
            BitSizeInchFormatted = bitSizeInchFormatted;
            BitSizeInchCalculated = bitSizeInchCalculated;
            CasingTopDepth = casingTopDepth;
            CasingBaseDepth = casingBaseDepth;
            BitSizeTopDepth = bitSizeTopDepth;
            BitSizeBaseDepth = bitSizeBaseDepth;
        }
    }

    /// <summary>
    /// Keys containing spaces are mapped by the JsonProperty attributes, and the constructor
    /// parameters line up with these properties for deserialization.
    /// </summary>
    public class BelnezaCasingDto
    {
        [JsonProperty("Wellbore Name")]
        public string WellboreName { get; set; }
        
        [JsonProperty("Top Depth")]
        public float TopDepth { get; set; }
        
        [JsonProperty("Base Depth")]
        public float BaseDepth { get; set; }
        
        [JsonProperty("Casing Diameters")]
        public float CasingDiameters { get; set; }

        public BelnezaCasingDto(
            string wellboreName,
            float topDepth,
            float baseDepth,
            float casingDiameters)
        {
            WellboreName = wellboreName;
            TopDepth = topDepth;
            BaseDepth = baseDepth;
            CasingDiameters = casingDiameters;
        }
    }
}
