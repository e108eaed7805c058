using System;
using System.Linq;

namespace Dorvorio.Core.Utils
{
    /// <summary>
    /// Checks for dates read from text.
    /// </summary>
    public static class DateExtensions
    {
        /// <summary>
        /// A cheap test before parsing: the text has digits and a date separator ('-', '/' or '.')
        /// between them, and is not just a decimal number.
        /// </summary>
        public static bool MightBeDate(this string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return false;
            var trimmed = text.Trim();
            if (trimmed.Length < 6 || trimmed.Length > 40) return false;
            if (!trimmed.Any(char.IsDigit)) return false;
            if (double.TryParse(trimmed, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _)) return false;
            return trimmed.IndexOfAny(new[] { '-', '/', '.' }) > 0;
        }

        /// <summary>
        /// False for the placeholder extremes (DateTime.MinValue and MaxValue); other dates are
        /// valid.
        /// </summary>
        public static bool IsValid(this DateTime dateTime)
        {
            return dateTime != DateTime.MinValue && dateTime != DateTime.MaxValue;
        }

        /// <summary>
        /// The date alone, in the current culture's short form.
        /// </summary>
        public static string FormatDate(this DateTime dateTime)
        {
            return dateTime.ToShortDateString();
        }
    }
}
