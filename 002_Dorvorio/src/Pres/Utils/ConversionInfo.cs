/*
 * Reads a WKT coordinate-system string and produces a UTM zone, datum name and EPSG code. The text
 * is first uppercased, underscores become spaces and the word TOWGS84 is blanked, so its inner
 * "WGS84" cannot be taken as a datum name. Known projection keywords are checked first. Next the
 * datum is detected. For ED50 the zone comes from the central meridian, or else from a keyword
 * table. Blank input and anything unresolved fall back to zone 32, EPSG 23032, using the detected
 * datum or ED50.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dorvorio.Pres.Utils
{

    /// <summary>
    /// Instances come only from TryParseFromWktString because the constructor is private.
    /// </summary>
    public class ConversionInfo
    {
        public int Zone { get; }            // UTM zone; -1 = not UTM
        public string Datum { get; }        // "ED50" or "WGS84"
        public int EpsgCode { get; }        // correct EPSG code

        private ConversionInfo(int zone, string datum, int epsgCode)
        {
            Zone = zone;
            Datum = datum;
            EpsgCode = epsgCode;
        }

        // ---  Configurable keyword dictionaries ---
        private static readonly Dictionary<int, string[]> Ed50Zones = new Dictionary<int, string[]>
    {
        {30, new[]{"EPSG:23030","EPSG::23030","ED 1950 UTM Zone 30N","UTM Zone 30","ED50 30","ED50 UTM30N","P23030"}},
        {31, new[]{"EPSG:23031","EPSG::23031","ED 1950 UTM Zone 31N","UTM Zone 31","ED50 31","ED50 UTM31N","P23031"}},
        {32, new[]{"EPSG:23032","EPSG::23032","ED 1950 UTM Zone 32N","UTM Zone 32","ED50 32","ED50 UTM32N","P23032"}},
        {33, new[]{"EPSG:23033","EPSG::23033","ED 1950 UTM Zone 33N","UTM Zone 33","ED50 33","ED50 UTM33N","P23033"}},
        {34, new[]{"EPSG:23034","EPSG::23034","ED 1950 UTM Zone 34N","UTM Zone 34","ED50 34","ED50 UTM34N","P23034"}}
    };

        /// <summary>
        /// Checked in array order before any datum detection, so any text holding "WGS84" or "WGS
        /// 1984" returns 3857 here, and the later WGS84 datum branch only sees text without those
        /// keywords.
        /// </summary>
        private static readonly (int Epsg, string[] Keywords)[] KnownProjections =
        {
        (3395, new[]{"EPSG:3395","EPSG::3395"}),
        (3857, new[]{"EPSG:3857","EPSG::3857","WGS 1984","WGS_1984","WGS84"})
    };

        public static ConversionInfo TryParseFromWktString(string datumWkt)
        {
            // Null, empty or whitespace input gives the same default as an unrecognised string.
            if (string.IsNullOrWhiteSpace(datumWkt))
                return new ConversionInfo(32, "ED50", 23032);

            // Normalize: uppercase + replace underscores + drop the TOWGS84 clause keyword
            var normalized = datumWkt.ToUpperInvariant().Replace("_", " ").Replace("TOWGS84", " ");

            // 1) Check epsg / projection codes / keywords
            foreach (var (epsg, keywords) in KnownProjections)
            {
                // This is a plain substring test on the normalized text, so a keyword anywhere in
                // the WKT matches. Zone is -1 for these results.
                if (keywords.Any(p => normalized.Contains(p.ToUpperInvariant())))
                    return new ConversionInfo(-1, "WGS84", epsg);
            }

            // Stays null when neither datum name appears, which sends control straight to the
            // default.
            string datum = null;

            // 2) Datum detection
            if (normalized.Contains("ED 1950") || normalized.Contains("ED50")) datum = "ED50";
            else if (normalized.Contains("WGS 1984") || normalized.Contains("WGS84")) datum = "WGS84";

            // 3) ED50-specific handling
            if (datum == "ED50")
            {
                // Extract Central Meridian to determine UTM Zone
                var match = Regex.Match(normalized, @"PARAMETER\[""CENTRAL MERIDIAN"",\s*(-?\d+(\.\d+)?)\]");
                // The regex relies on the underscore replacement, because CENTRAL_MERIDIAN only
                // matches as "CENTRAL MERIDIAN". Example: a meridian of 9 gives floor(189 / 6) + 1
                // = 32, so EPSG is 23032. A meridian of 3 gives zone 31.
                if (match.Success && double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
                {
                    int zone = (int)Math.Floor((lon + 180) / 6) + 1;
                    zone = Math.Max(1, Math.Min(60, zone));
                    return new ConversionInfo(zone, "ED50", 23000 + zone);
                }

                // Fallback to keyword matching
                var zoneMatch = Ed50Zones.FirstOrDefault(z => z.Value.Any(p => normalized.Contains(p.ToUpperInvariant())));
                // FirstOrDefault on the dictionary yields a default pair with a null Value when no
                // keyword matches, and that case falls through to the default result.
                if (zoneMatch.Value != null)
                {
                    int z = zoneMatch.Key;
                    return new ConversionInfo(z, "ED50", 23000 + z);
                }
            }

            // 4) Fallback to default if unknown
            return new ConversionInfo(32, datum ?? "ED50", 23032);
        }
    }

}
