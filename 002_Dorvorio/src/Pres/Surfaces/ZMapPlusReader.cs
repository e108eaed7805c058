/*
 * Parses a ZMap Plus text grid. ReadZMapPlusFile reads the whole file, treats the first two lines
 * containing '@' as the start of the header and the start of the data, and hands those slices to
 * ParseHeader and ParseData. ParseData appends every parsed value to DepthValue, turns null
 * markers into NaN and writes the minimum and maximum depth back onto the header. Init is the
 * entry point, and because DepthValue is only appended to, a second Init on the same instance adds
 * to the earlier values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Dorvorio.Core.DataTypes.ZMapPlus;

namespace Dorvorio.Pres.Surfaces
{
    public class ZMapPlusReader
    {
        /// <summary>
        /// Values in file order; never cleared in this class.
        /// </summary>
        public List<double> DepthValue = new List<double>();
        public ZMapPlusHeaderDTO ZmapPlusMetaData;

        public void Init(string path)
        {
            ReadZMapPlusFile(path);
        }

        private void ReadZMapPlusFile(string path)
        {
            // FileShare.Read lets other readers open the file at the same time; the stream is
            // closed by the explicit Close calls on the error and success paths.
            var binaryReader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read));
            // "\r\n" is listed before "\r", so a Windows line break counts as one separator rather
            // than two.
            string[] lines = new StreamReader(binaryReader.BaseStream).ReadToEnd().Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

            int? headerStartIndex = null;
            int? dataStartIndex = null;

            for (var i = 0; i < lines.Length; i++)
            {
                if (lines[i].Contains("@"))
                {
                    if (headerStartIndex == null)
                    {
                        headerStartIndex = i;
                    }
                    else
                    {
                        dataStartIndex = i;
                        break;
                    }
                }
            }

            if (headerStartIndex == null || dataStartIndex == null)
            {
                binaryReader.Close();
                throw new Exception("Invalid file format: Could not find header and data sections.");
            }

            var headerLines = lines.Skip(headerStartIndex.Value).Take(dataStartIndex.Value - headerStartIndex.Value - 1).ToArray();
            var dataLines = lines.Skip(dataStartIndex.Value + 1).ToArray();
            ZmapPlusMetaData = ParseHeader(headerLines);
            ParseData(dataLines, ZmapPlusMetaData);

            binaryReader.Close();
        }

        private ZMapPlusHeaderDTO ParseHeader(string[] lines)
        {
            // The first field keeps whatever precedes the first comma, including the '@'. A failed
            // TryParse leaves its value at 0, and missing optional fields fall back to 0 or null.
            string[] firstLine = lines[0].Split(',');
            string fileCategory = firstLine[0];
            string fileType = firstLine[1];
            int.TryParse(firstLine[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int identifier);

            string[] secondLine = lines[1].Split(',');
            int.TryParse(secondLine[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int mapScale);
            double versionNumber = 0;
            if (secondLine.Length > 1)
            {
                double.TryParse(secondLine[1], NumberStyles.Number, CultureInfo.InvariantCulture, out versionNumber);
            }
            string date = secondLine.Length > 2 ? secondLine[2] : null;

            int.TryParse(secondLine.Length > 3 ? secondLine[3] : "0", NumberStyles.Integer, CultureInfo.InvariantCulture,
                out int projection);
            int.TryParse(secondLine.Length > 4 ? secondLine[4] : "0", NumberStyles.Integer, CultureInfo.InvariantCulture,
                out int zone);

            string[] thirdLine = lines[2].Split(',');
            // Header line three must have at least five fields; maxY alone defaults to 0 when
            // missing.
            int.TryParse(thirdLine[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int numColumns);
            int.TryParse(thirdLine[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int numRows);
            float.TryParse(thirdLine[2], NumberStyles.Number, CultureInfo.InvariantCulture, out float minX);
            float.TryParse(thirdLine[3], NumberStyles.Number, CultureInfo.InvariantCulture, out float minY);
            float.TryParse(thirdLine[4], NumberStyles.Number, CultureInfo.InvariantCulture, out float maxX);
            float.TryParse(thirdLine.Length > 5 ? thirdLine[5] : "0", NumberStyles.Number, CultureInfo.InvariantCulture, out float maxY);

            ZMapPlusHeaderDTO headerDTO = new ZMapPlusHeaderDTO(fileCategory, fileType, identifier, mapScale, versionNumber,
                date, projection, zone, numColumns, numRows, minX, minY, maxX, maxY);

            return headerDTO;
        }

        private void ParseData(string[] lines, ZMapPlusHeaderDTO headerDTO)
        {

            // Start at the extremes so the first parsed value replaces both.
            float minDepth = float.MaxValue;
            float maxDepth = float.MinValue;

            foreach (var line in lines)
            {
                // Splits on spaces only and drops empty entries; tabs are not treated as
                // separators.
                string[] values = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Reads NodesPerLine entries starting at the 1-based StartingColumn; e.g.
                // StartingColumn 1 and NodesPerLine 5 read entries 0 to 4. Missing or unparsable
                // entries are skipped, which shifts every later sample.
                for (int i = 0; i < headerDTO.NodesPerLine; i++)
                {
                    int index = i + headerDTO.StartingColumn - 1;
                    if (index < values.Length && double.TryParse(values[index], NumberStyles.Number, CultureInfo.InvariantCulture, out double result))
                    {
                        // Any value within 0.1 of the null marker becomes NaN. It is still stored,
                        // but NaN fails both comparisons below, so it never moves the min or max.
                        if (Math.Abs(result - headerDTO.NullDataValue) < 0.1f)
                        {
                            result = double.NaN;
                        }

                        DepthValue.Add(result);
                        // The extrema are tracked in float, so they carry float precision even
                        // though samples are stored as double.
                        float value = (float)result;
                        if (value < minDepth)
                        {
                            minDepth = value;
                        }

                        if (value > maxDepth)
                        {
                            maxDepth = value;
                        }
                    }
                }
            }

            // If no value parsed, MinDepth stays float.MaxValue and MaxDepth stays float.MinValue.
            ZmapPlusMetaData.MinDepth = minDepth;
            ZmapPlusMetaData.MaxDepth = maxDepth;
        }
    }
}
