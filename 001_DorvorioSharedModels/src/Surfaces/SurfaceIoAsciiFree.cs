/*
 * Reads and writes free-format scattered XYZ text files in which "# " lines are headers and the
 * other lines are delimited numbers. Load reads every line, takes Description and Z units from the
 * headers, and parses points from the lines after the leading header block. If the first depth is
 * positive it negates all depths, then builds a SurfaceXyz. Domain, datum and UTM zone always come
 * from the constructor, never from the file. Save writes a header block followed by one
 * space-separated line per point. The header includes a "Unit of Z" line that Load reads back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using GeoJSON.Net.Geometry;

namespace Dorvorio.Shared.Models.Surfaces
{
    /// <summary>
    /// I/O for free format Petrel stores ASCII
    /// </summary>
    public class SurfaceIoAsciiFree : ISurfaceXyzIo
    {
        private const string DefaultGeodeticDatum = "ED50";
        private const int DefaultUtmZone = 31;
        /// <summary>
        /// The trailing space is part of the prefix, so "#" followed directly by text is not
        /// treated as a header.
        /// </summary>
        private const string HeaderPrefix = "# ";

        /// <summary>
        /// Column numbers are 1-based; LineToPoint subtracts 1 before indexing.
        /// </summary>
        private readonly int _xColumn;
        private readonly int _yColumn;
        private readonly int _zColumn;
        /// <summary>
        /// Each character in this string is a separate delimiter, not one multi-character
        /// separator.
        /// </summary>
        private readonly string _delimiters;

        private readonly string _zUnits;
        private readonly Domain _domain;

        private readonly string _geodeticDatum;
        private readonly int _utmZone;


        /// <summary>
        /// The default splits on space or tab.
        /// </summary>
        public SurfaceIoAsciiFree() : this(" \t") { }

        /// <summary>
        /// Uses columns 1, 2 and 3 for X, Y and Z, with "meters", Domain.Unknown, ED50 and zone 31.
        /// </summary>
        public SurfaceIoAsciiFree(string delimiters)
            : this(delimiters, 1, 2, 3, "meters", Domain.Unknown, DefaultGeodeticDatum, DefaultUtmZone) { }

        public SurfaceIoAsciiFree(string delimiters, int colX, int colY, int colZ, string zUnits, Domain domain,
            string geodeticDatum, int utmZone)
        {
            _xColumn = colX;
            _yColumn = colY;
            _zColumn = colZ;
            _delimiters = delimiters;

            _zUnits = zUnits;
            _domain = domain;

            _geodeticDatum = geodeticDatum;
            _utmZone = utmZone;
        }

        /// <summary>
        /// Load a single file.
        /// </summary>
        public IList<ISurfaceXyz> Load(string source)
        {
            // Always returns a list with exactly one surface.
            return new[] {LoadSurface(source)};
        }

        private ISurfaceXyz LoadSurface(string filePath)
        {
            // Surface name
            string surfaceName = Path.GetFileNameWithoutExtension(filePath);

            // Read data
            var allLines = File.ReadAllLines(filePath);
            // Each header lookup scans the whole line array again.
            string description = DescriptionFrom(allLines);
            string zUnits = ZUnitsFrom(allLines);
            var points = PointsFrom(allLines);
            // GeoJSON.Net's Position stores its first argument as Latitude, so `lat` holds the X
            // column and `lon` holds the Y column, which are passed on as x and y.
            double[] lat = points.Select(point => point.Latitude).ToArray();
            double[] lon = points.Select(point => point.Longitude).ToArray();
            // A point without altitude becomes 0.
            double[] depth = points.Select(point => point.Altitude ?? default(double)).ToArray();

            // Ensure negative depth values
            if (depth[0] > 0.0)
            {
                double[] negZ = new double[depth.Length];   
                int ii = 0;
                foreach (var z in depth)
                {
                    negZ[ii] = -z;   ii++;
                }
                depth = negZ;
            }


            // Domain, datum and zone come from the constructor fields, not from the file.
            return new SurfaceXyz(surfaceName, description, lat, lon, depth, zUnits, _domain,
                _geodeticDatum, _utmZone);
        }

        private string DescriptionFrom(IEnumerable<string> lines)
        {
            return HeaderValue(lines, "Description", "");
        }

        private string ZUnitsFrom(IEnumerable<string> lines)
        {
            // The constructor's zUnits ("meters" by default) applies only when the file has
            // neither a Z_units nor a "Unit of Z" header.
            return HeaderValue(lines, "Z_units", HeaderValue(lines, "Unit of Z", _zUnits));
        }

        private string HeaderValue(IEnumerable<string> lines, string headerName, string defaultValue)
        {
            // The first header with an exactly matching, case-sensitive name wins; with no match
            // this gives null and the default is used.
            var header = HeaderByName(lines, headerName);
            return header?.Value ?? defaultValue;
        }

        private Header HeaderByName(IEnumerable<string> lines, string headerName)
        {
            // Header lines anywhere in the file are searched, not only the leading block.
            return lines.Where(IsAHeaderLine)
                .Select(LineToHeader)
                .FirstOrDefault(header => header.Name == headerName);
        }

        private bool IsAHeaderLine(string line)
        {
            return line.StartsWith(HeaderPrefix);
        }

        private Header LineToHeader(string line)
        {
            // "# Z_units: ft" gives name "Z_units" and value "ft". A line without ": " gets an
            // empty value, and any text after a second ": " is dropped.
            var words = DropPrefix(line).Split(new[] {": "}, StringSplitOptions.None);
            var name = words.First();
            var value = words.ElementAtOrDefault(1) ?? "";
            return new Header(name, value);
        }

        class Header
        {
            public string Name { get; }
            public string Value { get; }

            public Header(string name, string value)
            {
                Name = name;
                Value = value;
            }
        }

        private string DropPrefix(string line)
        {
            // Called only on lines that passed IsAHeaderLine, so the prefix is known to be
            // present.
            return line.Substring(HeaderPrefix.Length);
        }

        private IPosition[] PointsFrom(IEnumerable<string> lines)
        {
            // SkipWhile drops only the leading run of header lines; a "# " line after the first
            // data line reaches LineToPoint and fails to parse.
            return lines.SkipWhile(IsAHeaderLine)
                .Where(IsNonEmptyLine)
                .Select(LineToPoint)
                .ToArray();
        }

        private bool IsNonEmptyLine(string line)
        {
            // A line of only spaces counts as non-empty and is passed on to parsing.
            return line.Length > 0;
        }

        private IPosition LineToPoint(string line)
        {
            // Splitting keeps empty fields, so two delimiters in a row produce an empty string
            // that double.Parse rejects. A column number beyond the field count throws
            // IndexOutOfRangeException.
            var coordinates = line.Split(_delimiters.ToCharArray())
                .Select(StringToCoordinate)
                .ToArray();
            var point = new Position(coordinates[_xColumn - 1], coordinates[_yColumn - 1], coordinates[_zColumn - 1]);
            return point;
        }

        private static double StringToCoordinate(string s)
        {
            // Invariant format, so "1234.5" parses with a dot as the decimal mark regardless of
            // machine culture.
            return double.Parse(s, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Save to file.
        /// </summary>
        public void Save(string destination, ISurfaceXyz surface)
        {
            // Any write failure is reported to the console and rethrown, so callers can tell
            // that the file was not saved.
            try
            {
                // StreamWriter overwrites any existing file at the destination.
                using (var writer = new StreamWriter(destination))
                {
                    WriteHead(writer, surface);
                    WriteBody(writer, surface);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error writing {0} to file {1}: {2}", surface.Name, destination, e.Message);
                throw;
            }
        }

        private void WriteHead(StreamWriter writer, ISurfaceXyz surface)
        {
            string headString = CreateHead(surface);
            writer.Write(headString);
        }

        private string CreateHead(ISurfaceXyz surface)
        {
            StringBuilder b = new StringBuilder();

            // The description is not written, so it does not survive a save and reload; "Domain of
            // Z" is written but Load never reads it.
            b.AppendLine("# Type: scattered data");
            b.AppendLine("# Format: free");
            // Columns are numbered from 1: X, Y and Z are 1 to 3, so a first attribute "Porosity"
            // is written as "# Col 4: Porosity".
            int columnNumber = 1;
            foreach (string columnName in ColumnNamesFor(surface))
            {
                b.AppendLine(string.Format("# Col {0}: {1}", columnNumber, columnName));
                columnNumber++;
            }
            b.AppendLine("# Surface name: " + surface.Name);
            b.AppendLine("# Unit of Z: " + surface.ZUnits);
            b.AppendLine("# Domain of Z: " + surface.Domain);
            if (surface.Comments.Any())
            {
                b.AppendLine("# Comments:");
                foreach (string comment in surface.Comments)
                {
                    b.AppendLine(HeaderPrefix + comment);
                }
            }

            return b.ToString();
        }

        private IEnumerable<string> ColumnNamesFor(ISurfaceXyz surface)
        {
            // The attribute columns follow AttributeNames order, which WriteBody also uses, so
            // header and body columns line up.
            return new[] { "X", "Y", "Z" }.Concat(surface.AttributeNames);
        }

        private static void WriteBody(StreamWriter writer, ISurfaceXyz surface)
        {
            double[] x = surface.X;
            double[] y = surface.Y;
            double[] z = surface.Z;

            string[] attributeNames = surface.AttributeNames;
            // Indexed as attributes[attribute][point]; every array is as long as X, as SurfaceXyz
            // enforces.
            double[][] attributes =
                attributeNames.Select(surface.GetAttribute).ToArray();

            for (int i = 0; i < x.Length; i++)
            {
                // Always separated by single spaces whatever delimiters this instance was built
                // with, so the default constructor reads the file back.
                writer.Write(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", x[i], y[i], z[i]));
                for (int j = 0; j < attributeNames.Length; j++)
                {
                    writer.Write(string.Format(CultureInfo.InvariantCulture, " {0}", attributes[j][i]));
                }
                writer.WriteLine();
            }
        }
    }
}
