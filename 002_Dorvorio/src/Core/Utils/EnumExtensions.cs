using System;

namespace Dorvorio.Core.Utils
{
    /// <summary>
    /// Parsing of enum names.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The enum value named by the text (case ignored); missing or unknown text gives the
        /// default value.
        /// </summary>
        public static T ParseEnum<T>(this string value, T defaultValue) where T : struct, Enum
        {
            return TryParseEnum(value, out T result) ? result : defaultValue;
        }

        /// <summary>
        /// Parses the enum name (case ignored); false for missing or unknown text.
        /// </summary>
        public static bool TryParseEnum<T>(this string value, out T result) where T : struct, Enum
        {
            result = default;
            return !string.IsNullOrWhiteSpace(value) && Enum.TryParse(value.Trim(), true, out result) && Enum.IsDefined(typeof(T), result);
        }

        /// <summary>
        /// The text of the value's Description attribute; the value's name if it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            if (value == null) return null;
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            var attribute = field == null ? null
                : (System.ComponentModel.DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute));
            return attribute?.Description ?? name;
        }

        /// <summary>
        /// The Value of the value's EnumMember attribute; the value's name if it has none.
        /// </summary>
        public static string GetEnumMemberValue(this Enum value)
        {
            if (value == null) return null;
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            var attribute = field == null ? null
                : (System.Runtime.Serialization.EnumMemberAttribute)Attribute.GetCustomAttribute(field, typeof(System.Runtime.Serialization.EnumMemberAttribute));
            return attribute?.Value ?? name;
        }
    }
}
