using System;
using System.Globalization;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Number and text formatting for labels and inputs. Numbers are written with the culture the
    /// machine is installed with (its decimal and group separators).
    /// </summary>
    public static class FormattingExtensions
    {
        /// <summary>
        /// Number format of the culture the operating system is installed with.
        /// </summary>
        public static IFormatProvider InstalledCultureFormat => CultureInfo.InstalledUICulture.NumberFormat;

        /// <summary>
        /// False for NaN and infinities.
        /// </summary>
        public static bool IsValidValue(this float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        /// <summary>
        /// False for NaN and infinities.
        /// </summary>
        public static bool IsValidValue(this double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>
        /// The value rounded to at most the given decimals, with group separators and without
        /// trailing zeros, e.g. 12345.678 with 2 decimals gives "12,345.68" in English.
        /// </summary>
        public static string FormatComma(this double value, int decimals = 2)
        {
            if (!value.IsValidValue()) return value.ToString(InstalledCultureFormat);
            decimals = Math.Max(0, Math.Min(15, decimals));
            var format = decimals == 0 ? "#,0" : "#,0." + new string('#', decimals);
            return Math.Round(value, decimals).ToString(format, InstalledCultureFormat);
        }

        /// <summary>
        /// See the double overload.
        /// </summary>
        public static string FormatComma(this float value, int decimals = 2)
        {
            return ((double)value).FormatComma(decimals);
        }

        /// <summary>
        /// Decimals chosen by size: none from 1000 up, one from 100, two from 1, and three
        /// significant digits below 1.
        /// </summary>
        public static string AutoFormatValue(this double value)
        {
            if (!value.IsValidValue()) return value.ToString(InstalledCultureFormat);
            var abs = Math.Abs(value);
            int decimals;
            if (abs >= 1000) decimals = 0;
            else if (abs >= 100) decimals = 1;
            else if (abs >= 1 || abs == 0) decimals = 2;
            else decimals = Math.Min(15, 2 - (int)Math.Floor(Math.Log10(abs)));
            return value.FormatComma(decimals);
        }

        /// <summary>
        /// See the double overload.
        /// </summary>
        public static string AutoFormatValue(this float value)
        {
            return ((double)value).AutoFormatValue();
        }

        /// <summary>
        /// The value with group separators and at most two decimals.
        /// </summary>
        public static string FormatValue(this double value)
        {
            return value.FormatComma(2);
        }

        /// <summary>
        /// See the double overload.
        /// </summary>
        public static string FormatValue(this float value)
        {
            return ((double)value).FormatValue();
        }

        /// <summary>
        /// The value written with the invariant culture.
        /// </summary>
        public static string ToStringInvariant<T>(this T value) where T : IFormattable
        {
            return value.ToString(null, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The text with its first letter in upper case; null or empty stays as it is.
        /// </summary>
        public static string Capitalize(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return char.ToUpper(text[0], CultureInfo.CurrentCulture) + text.Substring(1);
        }
    }
}
