using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Dorvorio.Shared.Models.Internal.Colors;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Small helpers on vectors, numbers, texts, colors and object lists.
    /// </summary>
    public static class SmallValueExtensions
    {
        private static readonly Regex HtmlTag = new Regex("<[^>]*>", RegexOptions.Compiled);

        /// <summary>
        /// True when any component of the vector is NaN.
        /// </summary>
        public static bool HasAnyNaNValue(this Vector3 vector)
        {
            return float.IsNaN(vector.x) || float.IsNaN(vector.y) || float.IsNaN(vector.z);
        }

        /// <summary>
        /// True for null or "".
        /// </summary>
        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// The text without its markup tags ("&lt;b&gt;Well&lt;/b&gt;" gives "Well").
        /// </summary>
        public static string TrimHtmlTags(this string text)
        {
            return string.IsNullOrEmpty(text) ? text : HtmlTag.Replace(text, string.Empty);
        }

        /// <summary>
        /// The number of digits after the decimal point in the value's shortest text form
        /// (2.50 gives 1, 3 gives 0).
        /// </summary>
        public static int GetNumberOfDecimals(this float value)
        {
            var text = value.ToString("R", CultureInfo.InvariantCulture);
            if (text.Contains("E")) text = ((decimal)value).ToString(CultureInfo.InvariantCulture);
            var point = text.IndexOf('.');
            return point < 0 ? 0 : text.Length - point - 1;
        }

        /// <summary>
        /// The engine colors of the RGB values (opaque).
        /// </summary>
        public static Color[] ToUnityColors(this IEnumerable<RGB> colors)
        {
            return colors?.Select(c => c.ToUnityColor()).ToArray() ?? new Color[0];
        }

        /// <summary>
        /// Index of the object with the same instance id in the list; -1 if none.
        /// </summary>
        public static int FindInstanceID<T>(this List<T> list, T item) where T : Object
        {
            if (list == null || item == null) return -1;
            var id = item.GetInstanceID();
            return list.FindIndex(o => o != null && o.GetInstanceID() == id);
        }
    }
}
