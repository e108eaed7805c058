using System.Linq;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy
{
    /// <summary>
    /// The lithotypes of the QEMSCAN cuttings logs (their names are the keys of
    /// CuttingsQemscanLogMain.LithoTypeToLogKey). Every read builds new instances; they compare by
    /// name.
    /// </summary>
    public static class Lithotypes
    {
        /// <summary>Bulk first, then the single lithotypes.</summary>
        public static Lithotype[] All => new[] { Bulk, Sandstone, Siltstone, Shale, Limestone, Other };

        public static Lithotype Bulk => new("Bulk", "Bulk", Color.gray, true);
        public static Lithotype Sandstone => new("Sst", "Sandstone", ColorTools.ToUnityColor(255, 230, 128));
        public static Lithotype Siltstone => new("Slt", "Siltstone", ColorTools.ToUnityColor(204, 179, 102));
        public static Lithotype Shale => new("Sh", "Shale", ColorTools.ToUnityColor(102, 153, 77));
        public static Lithotype Limestone => new("Ls", "Limestone", ColorTools.ToUnityColor(128, 179, 255));
        public static Lithotype Other => new("Oth", "Other", ColorTools.ToUnityColor(179, 128, 179));

        /// <summary>
        /// Looks a lithotype up by name or symbol, ignoring case. Returns false, with lithotype
        /// null, when nothing matches.
        /// </summary>
        public static bool TryParse(string name, out Lithotype lithotype)
        {
            lithotype = null;
            if (string.IsNullOrWhiteSpace(name))
                return false;

            var lower = name.Trim().ToLowerInvariant();
            lithotype = All.FirstOrDefault(l => l.Name.ToLowerInvariant() == lower || l.Symbol.ToLowerInvariant() == lower);
            return lithotype != null;
        }
    }
}
