using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Helpers on label rows (ILabelPair).
    /// </summary>
    public static class LabelPairExtensions
    {
        /// <summary>
        /// Width of the row's text in the regular text style: label and value for a value row, the
        /// widest row for a group.
        /// </summary>
        public static float GetMaxWidth(this ILabelPair pair)
        {
            switch (pair)
            {
                case null:
                    return 0;
                case LabelGroup group:
                    return group.Items.Select(GetMaxWidth).DefaultIfEmpty(0).Max();
                case LabelContentPair contentPair:
                    return TextSizeMeasurer.MeasureWidth(TextType.Regular, $"{contentPair.Label} {contentPair.Content}");
                default:
                    return TextSizeMeasurer.MeasureWidth(TextType.Regular, pair.Label);
            }
        }

        /// <summary>
        /// Rewrites, in place, every row whose value is a number (also inside groups) in the
        /// app's number style: group separators and decimals by size, so all numbers in the rows
        /// read alike. The number itself is kept on the row.
        /// </summary>
        public static void NormalizeCommas(this ILabelPair[] rows)
        {
            if (rows == null) return;

            for (var i = 0; i < rows.Length; i++)
            {
                switch (rows[i])
                {
                    case LabelContentPair { ContentFloat: { } value } pair:
                        rows[i] = new LabelContentPair(pair.LabelPair, value.AutoFormatValue(), value);
                        break;
                    case LabelGroup group:
                        group.Items.NormalizeCommas();
                        break;
                }
            }
        }
    }
}
