/*
 * Formats dates as short nb-NO strings for display, and shows "N/A" for dates near
 * DateTime.MinValue or DateTime.MaxValue, the values the date parsers in Conversions leave behind.
 */
using System;
using System.Globalization;

namespace Dorvorio.Shared.Models.Internal.Utils
{
    public static class DateTimeUtils
    {
        private static readonly CultureInfo NorwegianCulture = new CultureInfo("nb-NO");
        private static readonly string ShortDateFormat = @"d";

        public static string ToWellFormattedDateTimeStringShort(this DateTime date)
        {
            if (IsMinOrMaxDate(date)) return "N/A";

            return date.ToString(ShortDateFormat, NorwegianCulture);
        }

        public static bool IsMinOrMaxDate(DateTime date)
        {
            // The one-year margin means that any date in year 1 or in year 9999 counts as a min or
            // max date.
            var dt_min = DateTime.MinValue.AddYears(1);
            var dt_max = DateTime.MaxValue.AddYears(-1);

            return date < dt_min || date > dt_max;
        }
    }
}
