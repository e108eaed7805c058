using Dorvorio.Core.Utils;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Helpers on label rows (ILabelPair).
    /// </summary>
    public static class LabelPairExtensions
    {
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
