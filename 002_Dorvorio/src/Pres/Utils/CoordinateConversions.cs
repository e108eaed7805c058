/*
 * Converts latitude and longitude values between doubles and text in decimal degrees (DD), degrees
 * and decimal minutes (DDM) or degrees, minutes and seconds (DMS). Format writes the magnitude
 * with a hemisphere letter and hands DDM and DMS output to SexagesimalAngle. Parse uppercases the
 * input, reads it with a per-format regex or number parse, and lets ApplyOrientation turn S or W
 * into a negative value. Orientation is shared by the formatter and SexagesimalAngle.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Dorvorio.Core.Utils;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    public static class CoordinateConversions
    {
        /// <summary>
        /// useUserOverride is false, so user regional settings cannot change the separators of this
        /// en-US format.
        /// </summary>
        public static readonly NumberFormatInfo NFI = new CultureInfo("en-US", false).NumberFormat;

        /// <summary>
        /// In DD the sign moves into the letter. Example: latitude -3.5 gives "3.500000°S".
        /// </summary>
        public static string Format(this double angle, GlobeAxis axis, CoordinateFormatting format, NumberFormatInfo nfi)
        {
            switch (format)
            {
                case CoordinateFormatting.DD:
                {
                    var o = Orientation(axis, angle);
                    return $"{Math.Abs(angle).ToString("F6", nfi)}°{o}";
                }
                case CoordinateFormatting.DDM:
                    return new SexagesimalAngle(angle, axis).ToStringDDM(nfi);
                case CoordinateFormatting.DMS:
                    return new SexagesimalAngle(angle, axis).ToStringDMS(nfi);
                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, null);
            }
        }
        
        /// <summary>
        /// Zero counts as positive and gives N or E. Any other axis value throws.
        /// </summary>
        public static char Orientation(GlobeAxis axis, double value)
        {
            var neg = value < 0;
            switch (axis)
            {
                case GlobeAxis.Latitude:
                    return neg ? 'S' : 'N';
                case GlobeAxis.Longitude:
                    return neg ? 'W' : 'E';
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// DD takes a signed number with the degree sign removed. DDM and DMS take the sign only
        /// from a trailing hemisphere letter, because their degree group holds digits alone.
        /// </summary>
        public static double Parse(string input, GlobeAxis axis, CoordinateFormatting format)
        {
            input = input.Trim().ToUpperInvariant();

            switch (format)
            {
                case CoordinateFormatting.DD:
                    if (double.TryParse(input.Replace("°", ""), NumberStyles.Float | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out double dd))
                        return dd;
                    break;
                case CoordinateFormatting.DDM:
                {
                    // Example: "40° 26.767' N" gives 40 + 26.767 / 60 = 40.44612.
                    var m = Regex.Match(input, @"(?<deg>\d+)°\s*(?<min>[\d\.]+)'?\s*(?<ori>[NSEW])?");
                    if (m.Success)
                    {
                        var deg = double.Parse(m.Groups["deg"].Value, CultureInfo.InvariantCulture);
                        var min = double.Parse(m.Groups["min"].Value, CultureInfo.InvariantCulture);
                        return ApplyOrientation(deg + min / 60.0, axis, m.Groups["ori"].Value);
                    }
                    break;
                }
                case CoordinateFormatting.DMS:
                {
                    // Example: "40° 26' 46.02\" N" gives 40 + 26/60 + 46.02/3600 ≈ 40.446117.
                    var m = Regex.Match(input, @"(?<deg>\d+)°\s*(?<min>\d+)'?\s*(?<sec>[\d\.]+)""?\s*(?<ori>[NSEW])?");
                    if (m.Success)
                    {
                        var deg = double.Parse(m.Groups["deg"].Value, CultureInfo.InvariantCulture);
                        var min = double.Parse(m.Groups["min"].Value, CultureInfo.InvariantCulture);
                        var sec = double.Parse(m.Groups["sec"].Value, CultureInfo.InvariantCulture);
                        return ApplyOrientation(deg + min / 60.0 + sec / 3600.0, axis, m.Groups["ori"].Value);
                    }
                    break;
                }
            }

            // Reached when the chosen pattern or number parse fails, for instance a DD string with
            // a letter such as "3.5°S".
            throw new FormatException($"Invalid coordinate format: {input}");
        }

        /// <summary>
        /// Only S on latitude or W on longitude negates the value. An empty letter or any other
        /// letter leaves it as it is.
        /// </summary>
        private static double ApplyOrientation(double value, GlobeAxis axis, string orientation)
        {
            if (string.IsNullOrEmpty(orientation)) return value;

            orientation = orientation.Trim().ToUpperInvariant();

            if (axis == GlobeAxis.Latitude && orientation == "S" ||
                axis == GlobeAxis.Longitude && orientation == "W")
            {
                return -value;
            }
            return value;
        }
    }
}
