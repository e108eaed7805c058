/*
 * Converts spreadsheet cells to string, int or double, and returns an empty string or zero when
 * the cell has no value.
 */
using FlexFramework.Excel;
using Dorvorio.Shared.Models.Internal.Utils;
using Dorvorio.Shared.Models.NOD.Prospect;
using System;
using System.Globalization;


namespace Dorvorio.IO.utils
{
    public static class FlexReaderUtils
    {
        public static string TryParseString(Cell cell)
        {
            var value = string.Empty;
            if (cell.Value == null)
                return value;

            // The type checks all run in turn, so if more than one matched, the last one's value
            // would win.
            if (cell.IsInteger)
                value = cell.Integer.ToString();

            // Invariant culture keeps the decimal point a dot whatever the machine's locale, so
            // the result is 1.5 rather than 1,5.
            if (cell.IsDouble)
                value = cell.Double.ToString(CultureInfo.InvariantCulture);

            if (cell.IsSingle)
                value = cell.Single.ToString(CultureInfo.InvariantCulture);

            if (cell.IsString)
                value = cell.String;

            return value;
        }

        public static int TryParseInt(Cell cell)
        {
            var value = 0;
            if (cell.Value == null)
                return value;

            if (cell.IsInteger)
                value = cell.Integer;

            // Convert.ToInt32 rounds to nearest with ties to even: 2.5 becomes 2 and 3.5 becomes
            // 4.
            if (cell.IsDouble)
                value = Convert.ToInt32(cell.Double);

            if (cell.IsSingle)
                value = Convert.ToInt32(cell.Single);

            if (cell.IsString)
                value = Conversions.ParseInt(cell.String, 0, (IStringNumberCleaner)null);

            return value;
        }

        public static double TryParseDouble(Cell cell)
        {
            if (cell.Value == null)
                return 0;

            // Unlike the other two methods, this one returns on the first matching type, checked
            // in the order double, single, integer, string.
            if (cell.IsDouble)
                return cell.Double;

            if (cell.IsSingle)
                return Conversions.FloatToDouble(cell.Single);

            if (cell.IsInteger)
                return cell.Integer;

            if (cell.IsString)
                return Conversions.ParseDouble(cell.String, 0d, (IStringNumberCleaner)null);

            return 0;
        }
    }
}
