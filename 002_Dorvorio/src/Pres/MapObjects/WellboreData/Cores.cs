/*
 * Parses core sample intervals for a wellbore from metadata JSON into Core objects and converts
 * depths to meters when the source gives feet. Cores.SetData picks a DTO shape by source name. NPD
 * and Diskos sources try a bare array, then an object keyed "Cores", and drop rows with no
 * positive depth. BELNEZA reads only the keyed shape and keeps every row. Unlike the casing
 * parser, SetData has no outer catch, so a failed fallback or a bad BELNEZA payload throws to the
 * caller. On success it raises OnCoresUpdated once, clears its handlers and logs the parse time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Utils;
using Newtonsoft.Json;
using Debug = UnityEngine.Debug;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    public class Cores : IWellMetadataObject
    {
        public PlotItemType Type => PlotItemType.Core;
        public Core[] Collection = Array.Empty<Core>();

        /// <summary>
        /// Handlers run at most once, because SetData clears the event after a successful parse;
        /// listeners must subscribe again for the next load.
        /// </summary>
        public event Action OnCoresUpdated;

        public bool HasData => Collection.HasContent();
        public string Source { get; private set; }

        public Cores()
        {
        }

        /// <summary>
        /// An empty list does nothing. With several entries only the first is parsed, and its true
        /// or false result is dropped.
        /// </summary>
        public void SetData(List<WellMetadata> data)
        {
            if (data.Count == 0)
            {
                return;
            }

            SetData(data.First());
        }

        public bool SetData(WellMetadata source)
        {
            // Drops rows where both ends are zero or negative, which don't hold an interval; BELNEZA
            // rows skip this filter.
            bool IsValid(Core core)
            {
                return core.CoreIntervalTop > 0 || core.CoreIntervalBottom > 0;
            }

            // Times the parse; the elapsed time is logged only when parsing succeeds.
            var sw = Stopwatch.StartNew();
            Source = source.Source;
            var rawJson = source.Values.ToString();

            // Exact, case-sensitive names; an unknown source leaves Collection untouched, so the
            // result reflects earlier data, and a null Source throws uncaught.
            if (Source.Equals("Norwegian Petroleum Directorate")
                || Source.Equals("NPD")
                || Source.Equals("Diskos"))
            {
                try
                {
                    var values = JsonConvert.DeserializeObject<NpdCoreDto[]>(rawJson);
                    Collection = values
                        .Select(x => new Core(x))
                        .Where(IsValid).ToArray();
                }
                catch (Exception e)
                {
                    Debug.LogError(
                        $"Failed parsing cores to direct array. Trying again with the other other structure.\n{e}");
                    // If this keyed fallback also fails or lacks the "Cores" key, the exception
                    // leaves SetData.
                    var values = JsonConvert.DeserializeObject<Dictionary<string, NpdCoreDto[]>>(rawJson)["Cores"];
                    Collection = values
                        .Select(x => new Core(x))
                        .Where(IsValid).ToArray();
                }
            }
            else if (Source.Equals("BELNEZA"))
            {
                // A parse error or a missing "Cores" key here also leaves SetData as an exception.
                var values = JsonConvert.DeserializeObject<Dictionary<string, BelnezaCoreDto[]>>(rawJson)["Cores"];
                Collection = values
                    .Select(x => new Core(x))
                    .ToArray();
            }

            // Returning false skips both the event and the timing log.
            if (!HasData)
            {
                return false;
            }

            OnCoresUpdated?.Invoke();
            OnCoresUpdated = null;
            sw.Stop();
            Debug.Log($"Parsed cores: ms: {sw.ElapsedMilliseconds}");
            return true;
        }
    }

    public class Core
    {
        public int CoreNumber { get; }

        public float CoreIntervalTop { get; }

        public float CoreIntervalBottom { get; }

        public string CoreIntervalUnitOfMeasurement { get; }

        public bool CoreSampleAvailable { get; }

        public DateTime CoreDate { get; }

        public Core(int coreNumber, float coreIntervalTop, float coreIntervalBottom, string coreIntervalUnitOfMeasurement, string coreSampleAvailable, DateTime coreDate)
        {
            CoreNumber = coreNumber;
            // Only the exact text "YES" counts as available; a null value throws here.
            CoreSampleAvailable = coreSampleAvailable.Equals("YES");
            CoreDate = coreDate;

            CoreIntervalUnitOfMeasurement = coreIntervalUnitOfMeasurement;
            // Depths are stored in meters: values in feet are converted once here, while the raw
            // unit text is kept as given.
            var isImperial = ParseUoM(coreIntervalUnitOfMeasurement) == UnitSystem.Imperial;
            CoreIntervalTop = isImperial ? GeoConversions.FeetToMeters(coreIntervalTop) : coreIntervalTop;
            CoreIntervalBottom =
                isImperial ? GeoConversions.FeetToMeters(coreIntervalBottom) : coreIntervalBottom;
        }

        public Core(NpdCoreDto dto) : this(dto.CoreNumber, 
            dto.CoreIntervalTop, 
            dto.CoreIntervalBottom, 
            dto.CoreIntervalUnitOfMeasurement, 
            dto.CoreSampleAvailable, 
            dto.CoreDate)
        {
            
        }

        /// <summary>
        /// BELNEZA cores have no unit, sample flag or date, so depths are used as given and the date is
        /// set to MinValue.
        /// </summary>
        public Core(BelnezaCoreDto dto)
        {
            CoreNumber = BelnezaCoreNameToCoreNumber(dto.CoreName);
            CoreIntervalTop = dto.TopDepth;
            CoreIntervalBottom = dto.BaseDepth;
            CoreDate = DateTime.MinValue;
        }

        /// <summary>
        /// Strips the "Core " prefix and parses the rest, e.g. "Core 3" gives 3; text that won't
        /// parse, such as "Core A", leaves 0, and a null name throws.
        /// </summary>
        int BelnezaCoreNameToCoreNumber(string coreName)
        {
            var number = 0;
            int.TryParse(coreName.Replace("Core ", ""), out number);
            return number;
        }

        /// <summary>
        /// Case-sensitive substring test: "m" or "meters" give Metric, while "ft", "FEET" or "M"
        /// give Imperial; a null title throws.
        /// </summary>
        UnitSystem ParseUoM(string title)
        {
            if (title.Contains("m"))
            {
                return UnitSystem.Metric;
            }

            return UnitSystem.Imperial;
        }
    }
    
    /// <summary>
    /// Json.NET fills this through its constructor, matching parameter names to the JSON keys.
    /// </summary>
    public class NpdCoreDto
    {
        public string WellboreName { get; set; }

        public int CoreNumber { get; set; }

        public float CoreIntervalTop { get; set; }

        public float CoreIntervalBottom { get; set; }

        public string CoreIntervalUnitOfMeasurement { get; set; }

        public float CoreTotalLength { get; set; }

        public int NumberOfCores { get; set; }

        public string CoreSampleAvailable { get; set; }

        public int WellboreNpdId { get; set; }

        public DateTime CoreDate { get; set; }

        public DateTime DateUpdated { get; set; }

        public NpdCoreDto(string wellboreName, int coreNumber, float coreIntervalTop, float coreIntervalBottom,
            string coreIntervalUnitOfMeasurement, float coreTotalLength, int numberOfCores, string coreSampleAvailable,
            int wellboreNpdId, DateTime coreDate, DateTime dateUpdated)
        {
            WellboreName = wellboreName;
            CoreNumber = coreNumber;
            CoreIntervalTop = coreIntervalTop;
            CoreIntervalBottom = coreIntervalBottom;
            CoreIntervalUnitOfMeasurement = coreIntervalUnitOfMeasurement;
            CoreTotalLength = coreTotalLength;
            NumberOfCores = numberOfCores;
            CoreSampleAvailable = coreSampleAvailable;
            WellboreNpdId = wellboreNpdId;
            CoreDate = coreDate;
            DateUpdated = dateUpdated;
        }
    }
    
    /// <summary>
    /// Keys containing spaces map through JsonProperty; the core number is later parsed out of Core
    /// Name.
    /// </summary>
    public class BelnezaCoreDto
    {
        [JsonProperty("Wellbore Name")]
        public string WellboreName { get; set; }
        
        [JsonProperty("Top Depth")]
        public float TopDepth { get; set; }
        
        [JsonProperty("Base Depth")]
        public float BaseDepth { get; set; }

        [JsonProperty("Core Name")]
        public string CoreName { get; set; }

        public BelnezaCoreDto(
            string wellboreName,
            float topDepth,
            float baseDepth,
            string coreName)
        {
            WellboreName = wellboreName;
            TopDepth = topDepth;
            BaseDepth = baseDepth;
            CoreName = coreName;
        }
    }
}
