using System;
using Dorvorio.Models.NPD.Wells;
using Dorvorio.Models.WellLogs;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Models.NOD.Wells
{
    /// <summary>
    /// One wellbore data record from the cloud: the wellbore it belongs to, where the data comes
    /// from, what kind it is (Type) and the data itself as raw JSON (Values).
    /// </summary>
    public class WellMetadata : IWellMetadata
    {
        public string ReferenceContentType { get; set; }
        public Guid ReferenceContentId { get; set; }
        public DataType ReferenceDataType { get; set; }
        public string ReferenceContentName { get; set; }
        public string Source { get; set; }
        public object Values { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// The plot item kind that Type names: the enum name itself (case ignored), a plural such
        /// as "Welltops", or a name ending in "Stratigraphy" such as "LithoStratigraphy". Any other
        /// Type gives PlotItemType.None.
        /// </summary>
        public PlotItemType TryGetType()
        {
            if (string.IsNullOrWhiteSpace(Type))
            {
                return PlotItemType.None;
            }
            var name = Type.Trim();
            if (TryParse(name, out var type))
            {
                return type;
            }
            if (name.EndsWith("s", StringComparison.OrdinalIgnoreCase) && TryParse(name.Substring(0, name.Length - 1), out type))
            {
                return type;
            }
            const string stratigraphy = "Stratigraphy";
            if (name.EndsWith(stratigraphy, StringComparison.OrdinalIgnoreCase)
                && TryParse(name.Substring(0, name.Length - stratigraphy.Length), out type))
            {
                return type;
            }
            return PlotItemType.None;
        }

        private static bool TryParse(string name, out PlotItemType type)
        {
            return Enum.TryParse(name, true, out type) && Enum.IsDefined(typeof(PlotItemType), type);
        }
    }
}
