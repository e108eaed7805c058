using System;
using System.Globalization;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Turns raw attribute values (as stored in change logs) into display text.
    /// </summary>
    public static class AttributesVisualizerUtility
    {
        /// <summary>
        /// The value as display text: numbers get group separators and a sensible number of
        /// decimals, dates their short date form, booleans Yes/No, a missing value "-".
        /// Data type and attribute name choose nothing yet beyond that.
        /// </summary>
        public static string GetPrettifiedToString(DataType dataType, string attributeName, object value)
        {
            switch (value)
            {
                case null:
                    return "-";
                case string text:
                    return string.IsNullOrEmpty(text) ? "-" : text;
                case bool flag:
                    return flag ? "Yes" : "No";
                case DateTime date:
                    return date.ToString("d", CultureInfo.InstalledUICulture);
                case double number:
                    return number.AutoFormatValue();
                case float number:
                    return number.AutoFormatValue();
                case IConvertible convertible when value is int || value is long || value is decimal:
                    return convertible.ToDouble(CultureInfo.InvariantCulture).AutoFormatValue();
                default:
                    return value.ToString();
            }
        }
    }
}
