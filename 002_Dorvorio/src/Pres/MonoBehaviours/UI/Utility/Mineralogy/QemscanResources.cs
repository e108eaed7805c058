using System;
using System.Linq;
using Dorvorio.Models.WellLogs;
using Newtonsoft.Json;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy
{
    /// <summary>
    /// The QEMSCAN mineral reference data (formula, group, group description, paragenesis), read
    /// once from the text resource <see cref="ResourcePath"/>: a JSON array of
    /// <see cref="MineralQemscanInfo"/> objects. Without the resource there is no data, and the
    /// lookups return null.
    /// </summary>
    public static class QemscanResources
    {
        public const string ResourcePath = "QemscanMineralData";

        public static MineralQemscanInfo[] QemscanMineralData { get; private set; } = Array.Empty<MineralQemscanInfo>();

        public static bool HasData => QemscanMineralData.Length > 0;

        public static void LoadResources()
        {
            if (HasData) return;
            var asset = Resources.Load<TextAsset>(ResourcePath);
            if (asset == null)
            {
                Debug.LogWarning("QEMSCAN mineral data not found in resources: " + ResourcePath);
                return;
            }

            try
            {
                QemscanMineralData = JsonConvert.DeserializeObject<MineralQemscanInfo[]>(asset.text)?
                    .Where(d => d != null && !string.IsNullOrEmpty(d.MineralName)).ToArray() ?? Array.Empty<MineralQemscanInfo>();
            }
            catch (JsonException e)
            {
                Debug.LogError("Can't read QEMSCAN mineral data: " + e.Message);
            }
        }

        public static string GetFormula(Mineral mineral) => Find(mineral)?.Formula;

        public static string GetGroupDescription(Mineral mineral) => Find(mineral)?.GroupDescription;

        public static string GetParagenesis(Mineral mineral) => Find(mineral)?.Paragenesis;

        /// <summary>
        /// The entry of a mineral: its display name is turned into the file column name through
        /// the raw log's mapping, and names are compared without the "_main" suffix.
        /// </summary>
        private static MineralQemscanInfo Find(Mineral mineral)
        {
            if (mineral == null || !HasData) return null;
            var columnName = CuttingsQemscanRawLog.LogMapping.TryGetValue(mineral.Name, out var mapped) ? mapped : mineral.Name;
            var key = CuttingsQemscanLogSet.TryRemoveMainPrefix(columnName);
            return QemscanMineralData.FirstOrDefault(d => CuttingsQemscanLogSet.TryRemoveMainPrefix(d.MineralName) == key);
        }
    }
}
