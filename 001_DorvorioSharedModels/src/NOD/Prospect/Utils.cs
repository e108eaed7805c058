/*
 * Lenient converters for loosely typed input: any object to text, with null as an empty string,
 * and text to int or double that falls back to a default instead of throwing. Parsing tries the
 * plain text first and then, if a cleaner is given, the result of an IStringNumberCleaner. Doubles
 * also retry with commas turned into dots.
 */
using System;
using System.Globalization;

namespace Dorvorio.Shared.Models.NOD.Prospect
{
    public static class Utils
    {
        /// <summary>
        /// Null becomes an empty string and anything else its ToString text; the JSON loader relies
        /// on the empty result to skip absent nested values.
        /// </summary>
        public static string TryParseString(object input)
        {
            if (input == null)
            {
                return "";
            }
            
            var output = "";
            if (input != null)
            {
                output = input.ToString();
            }

            return output;
        }

        /// <summary>
        /// Never assigned, so it stays null and int.TryParse uses the current culture, whereas
        /// ParseDouble always uses the invariant culture.
        /// </summary>
        private static readonly IFormatProvider _cultureFormat;

        /// <summary>
        /// Tries a plain integer parse first, then one retry on the cleaned string if a cleaner is
        /// given, and otherwise returns defaultValue. A null input never reaches CleanString.
        /// </summary>
        public static int ParseInt(string strIntVal, int defaultValue, IStringNumberCleaner cleaner = null)
        {
            int value;
            if (!int.TryParse(strIntVal, NumberStyles.Integer, _cultureFormat, out value))
            {
                if (cleaner != null && strIntVal != null)
                {
                    if (!int.TryParse(cleaner.CleanString(strIntVal), NumberStyles.Integer, _cultureFormat, out value))
                    {
                        value = defaultValue;
                    }
                }
                else
                {
                    value = defaultValue;
                }
            }

            return value;
        }

        /// <summary>
        /// With no cleaner given, failure returns 0.
        /// </summary>
        public static int ParseInt(string strIntVal)
        {
            return ParseInt(strIntVal, 0);
        }

        public static double ParseDouble(string strDoubleVal, double defaultValue, IStringNumberCleaner cleaner = null)
        {
            if (strDoubleVal == null) return defaultValue;

            double value;
            // Example: "3,5" fails the invariant parse, becomes "3.5" after the comma swap and
            // yields 3.5. When a cleaner is given, it works on the comma-swapped text.
            if (!double.TryParse(strDoubleVal, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                strDoubleVal = TryReplaceDelimiter(strDoubleVal);
                
                if (!double.TryParse(strDoubleVal, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    if (cleaner!=null)
                    {
                        if (!double.TryParse(cleaner.CleanString(strDoubleVal), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        {
                            value = defaultValue;
                        }
                    }
                    else
                    {
                        value = defaultValue;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// A default of NaN lets a caller tell unparseable text from a real 0.
        /// </summary>
        public static double ParseDouble(string strDoubleVal)
        {
            return ParseDouble(strDoubleVal, double.NaN);
        }

        private static string TryReplaceDelimiter(string input)
        {
            var output = input;
            
            // Every comma is replaced, so "1,234.5" becomes "1.234.5" and still fails to parse.
            if (input.Contains(","))
            {
                output = input.Replace(",", ".");
            }

            return output;
        }
    }
}
