/*
 * Supplies a fixed date pattern and en-US number formats. Each number format getter builds a new
 * CultureInfo with user overrides off on every access.
 */
using System.Globalization;

namespace Dorvorio.IO.Config
{
    public static class ConfigDataFormats
    {
        public static string NPD_DATE_PATTERN => "dd.MM.yyyy";

        public static NumberFormatInfo NPD_numberformat => new CultureInfo("en-US", false).NumberFormat;
        public static NumberFormatInfo NPD_dot_decimalseparator => new CultureInfo("en-US", false).NumberFormat;
    }
}
