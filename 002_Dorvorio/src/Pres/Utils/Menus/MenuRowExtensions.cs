using System.Collections.Generic;
using TMPro;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Measuring helpers for menu rows.
    /// </summary>
    public static class MenuRowExtensions
    {
        /// <summary>
        /// The preferred width of the widest row label, measured with the reference text's font
        /// settings. The reference keeps its own text afterwards. 0 for no rows.
        /// </summary>
        public static float GetMaxWidth<T>(this IEnumerable<T> rows, TMP_Text reference) where T : IMenuRow
        {
            if (rows == null || reference == null) return 0f;
            string original = reference.text;
            float max = 0f;
            foreach (var row in rows)
            {
                if (row == null) continue;
                reference.text = row.Label ?? string.Empty;
                if (reference.preferredWidth > max) max = reference.preferredWidth;
            }
            reference.text = original;
            return max;
        }
    }
}
