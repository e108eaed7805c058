/*
 * Turns a wellbore's cuttings colour rows into depth-tagged colours. SetData takes each JSON row
 * from the metadata values and passes it to ToRgb. ToRgb finds the depth property by substring and
 * the R/G/B (or Red/Green/Blue) properties by exact, case-insensitive name. Rows missing any of
 * these are dropped, so the result is true only when at least one row survives, and any exception
 * is logged and gives false.
 */
using System;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Models.WellLogs;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    /// <summary>
    /// The mean colour of the cuttings at one true depth (metres).
    /// </summary>
    public class CuttingsRgb
    {
        public double TrueDepthM { get; }
        public Color Color { get; }

        public CuttingsRgb(double trueDepthM, Color color)
        {
            TrueDepthM = trueDepthM;
            Color = color;
        }
    }

    /// <summary>
    /// The cuttings colours of a wellbore from one source. Each row holds a depth column (a name
    /// with "depth") and the colour as R, G, B columns (0-255).
    /// </summary>
    public class CuttingsRgbCollection : IWellMetadataObject
    {
        public CuttingsRgb[] Collection { get; private set; } = Array.Empty<CuttingsRgb>();
        public PlotItemType Type => PlotItemType.Rgb;
        public string Source { get; private set; }
        public bool HasData => Collection.HasContent();

        public bool SetData(WellMetadata source)
        {
            // Source is set before the try, so it is kept even when parsing fails.
            Source = source.Source;
            try
            {
                Collection = WelltopBase.ParseRows<JObject>(source.Values, "Rgb")
                    .Select(ToRgb)
                    .Where(x => x != null)
                    .ToArray();
                return HasData;
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed parsing cuttings rgb.\n{e}");
                return false;
            }
        }

        private static CuttingsRgb ToRgb(JObject row)
        {
            // Read returns the first property whose name matches any given name and whose value is
            // not JSON null, so a row with "R": null and then "Red": 120 still reads 120.
            double? Read(params string[] names)
            {
                foreach (JProperty p in row.Properties())
                {
                    if (names.Any(n => p.Name.Equals(n, StringComparison.OrdinalIgnoreCase)) && p.Value.Type != JTokenType.Null)
                    {
                        return p.Value.Value<double>();
                    }
                }
                return null;
            }

            // The first property whose name contains "depth" anywhere wins, so "DepthMD" or "TVD
            // depth" both count, and with several such columns the one earliest in the row is
            // used.
            JProperty depth = row.Properties().FirstOrDefault(p => p.Name.IndexOf("depth", StringComparison.OrdinalIgnoreCase) >= 0);
            double? r = Read("R", "Red");
            double? g = Read("G", "Green");
            double? b = Read("B", "Blue");
            // A row lacking any of the four values is returned as null and filtered out in
            // SetData, not treated as an error.
            if (depth == null || r == null || g == null || b == null)
            {
                return null;
            }
            // Channels are scaled from 0-255 to Unity's 0-1 with full opacity, e.g. R 255, G 128,
            // B 0 gives (1, about 0.502, 0, 1).
            return new CuttingsRgb(depth.Value.Value<double>(), new Color((float)r / 255f, (float)g / 255f, (float)b / 255f, 1f));
        }
    }
}
