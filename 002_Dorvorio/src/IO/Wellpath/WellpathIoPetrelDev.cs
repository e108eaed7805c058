using System;
using System.Globalization;
using System.IO;
using System.Text;
using Dorvorio.Models.Wellpath;
using Dorvorio.Shared.Models.Internal.Utils;

namespace Dorvorio.IO.Wellpath
{
    /// <summary>
    /// Loads a well path with its metadata from an ASCII export from Petrel.
    /// The first line must start with "# WELL TRACE FROM PETREL", followed by "#" header lines,
    /// a column header line containing "MD" and data rows of MD X Y Z.
    /// </summary>
    public class WellpathIoPetrelDev : IWellpathIoAsciiXYZ, IWellpathIo
    {
        /// <summary>
        /// The column numbers are 1-based; each is reduced by one when a data row is read.
        /// </summary>
        private int _mdCol;
        private int _xCol;
        private int _yCol;
        private int _zCol;
        private readonly char[] _headerDelimiter = { ':' };

        /// <summary>
        /// The defaults read rows in the order MD X Y Z.
        /// </summary>
        public WellpathIoPetrelDev() : this(1, 2, 3, 4)
        {
        }

        /// <summary>
        /// Set how the measured depth, and then the x, y and z coordinates are expected to be found in data rows.
        /// </summary>
        /// <param name="mdCol">Measured depth column.</param>
        /// <param name="xCol">x coordinate column.</param>
        /// <param name="yCol">y coordinate column.</param>
        /// <param name="zCol">z coordinate column.</param>
        public WellpathIoPetrelDev(int mdCol, int xCol, int yCol, int zCol)
        {
            _mdCol = mdCol;
            _xCol = xCol;
            _yCol = yCol;
            _zCol = zCol;
        }

        /// <summary>
        /// Parses the well path from text already in memory, not from a path. This text is encoded
        /// as ASCII, so any non-ASCII character becomes '?'.
        /// </summary>
        public IWellpathRaw LoadFromStream(string source)
        {
            IWellpathRaw wellpathInformation = null;

            var lineNumber = 0;

            var wellName = "Unknown";
            var wellDatum = 0.0;
            var epsgCode = "Unknown";
            var epsgZone = -1;

            StreamReader reader = null;
            try
            {
                var fs = new MemoryStream(Encoding.ASCII.GetBytes(source));
                reader = new StreamReader(fs);

                // Make sure the file is in right format (magic number header)
                var line = reader.ReadLine();
                // Text that does not start with the magic header gives NoneExisting. Empty text
                // passes this check and produces a well path with no rows.
                if (line != null && !line.ToUpper().StartsWith("# WELL TRACE FROM PETREL"))
                {
                    return wellpathInformation = WellpathRaw.NoneExisting;
                }

                // get metadata from header.
                int metadataCountFound = 0;
                // A line containing "MD" counts as header even without '#', so the column header
                // line is consumed here.
                while (line != null && (line.StartsWith("#") || line.Contains("MD")))
                {
                    lineNumber++;

                    // well name ex:# WELL NAME: 15/9-F-11
                    if (line.Contains("WELL NAME"))
                    {
                        wellName = line.Split(_headerDelimiter, 2)[1].Trim();
                        metadataCountFound++;
                    }

                    // Well datum ex:# WELL DATUM: Map Zero Point instead of rotary table - 84 ft
                    // Well datum ex:# WELL OFFSET (MD ): 84 ft
                    if (line.Contains("WELL OFFSET") || line.Contains("WELL DATUM"))
                    {
                        if (line.Contains("REFERENCED"))
                        {
                            // Ignore row Ex: "# WELL OFFSET (MD ) REFERENCED TO: MAP ZERO POINT INSTEAD OF ROTARY TABLE"
                        }
                        else
                        {
                            var sDatum = line.Split(_headerDelimiter, 2)[1].Trim();
                            if (sDatum.Contains(" "))
                                sDatum = Array.Find(sDatum.Split(' '), s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _)) ?? sDatum.Split(' ')[0].Trim(); // Only get the number.

                            wellDatum = Conversions.ParseDouble(sDatum);
                            metadataCountFound++;
                        }
                    }

                    // Find projected CRS 
                    if (line.Contains("COORDINATE SYSTEM"))
                    {
                        // Keeps the first word after the fixed prefix, cut at a space or '-'.
                        epsgCode = line.Replace("# XYZ TRACE IS GIVEN IN COORDINATE SYSTEM ", "").Split(new string[] { " ", "-" }, StringSplitOptions.None)[0];

                        // Takes the first word after "Zone" and strips 'N' and 'S'. A line without
                        // a zone leaves the zone unknown.
                        if (line.Replace("zone", "Zone").Contains("Zone"))
                            epsgZone = Conversions.ParseInt(line.Replace("zone", "Zone").Split(new string[] { "Zone" }, StringSplitOptions.None)[1].Trim().Split(new string[] { " " }, StringSplitOptions.None)[0].Trim().Replace("N", "").Replace("S", ""));
                        metadataCountFound++;
                    }

                    line = reader.ReadLine();
                }

                // Determine the number of data rows in this file before importing data into a list. (For now just guess 50,000)
                int estimatedDataRows = 50000;

                // Buffers have a fixed size; more than 50000 rows throws IndexOutOfRangeException,
                // and the load then returns NoneExisting.
                double[] measuredDepths = new double[estimatedDataRows];
                double[] xValues = new double[estimatedDataRows];
                double[] yValues = new double[estimatedDataRows];
                double[] zValues = new double[estimatedDataRows];

                var counter = 0;
                while (line != null)
                {
                    // Splitting skips repeated spaces; tabs are not treated as separators.
                    var data = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // A blank line holds no row and is skipped.
                    if (data.Length == 0) { lineNumber++; line = reader.ReadLine(); continue; }

                    measuredDepths[counter] = Conversions.ParseDouble(data[_mdCol - 1].Trim());
                    xValues[counter] = Conversions.ParseDouble(data[_xCol - 1].Trim());
                    yValues[counter] = Conversions.ParseDouble(data[_yCol - 1].Trim());
                    zValues[counter] = Conversions.ParseDouble(data[_zCol - 1].Trim());

                    counter++;
                    lineNumber++;

                    line = reader.ReadLine();
                }

                int rowCount = counter;
                // Make sure of exact no. of rows
                double[] measuredDepthsPure = new double[rowCount];
                double[] xValuesPure = new double[rowCount];
                double[] yValuesPure = new double[rowCount];
                double[] zValuesPure = new double[rowCount];

                for (int i = 0; i < rowCount; i++)
                {
                    measuredDepthsPure[i] = measuredDepths[i];
                    xValuesPure[i] = xValues[i];
                    yValuesPure[i] = yValues[i];
                    zValuesPure[i] = zValues[i];
                }

                wellpathInformation = new WellpathRaw
                (
                    wellName,
                    wellDatum,
                    measuredDepthsPure,
                    xValuesPure,
                    yValuesPure,
                    zValuesPure,
                    epsgCode,
                    epsgZone
                );

                // Add history annotation
                wellpathInformation.AddHistory("Loaded from Petrel ASCII export: " + System.DateTime.Now.ToString());
                wellpathInformation.AddHistory("Original depth sampling.");
            }
            catch (DirectoryNotFoundException e)
            {
                Console.WriteLine("Error reading wellpath file: " + e.Message);
                wellpathInformation = WellpathRaw.NoneExisting;
            }
            catch (FileNotFoundException e)
            {
                Console.WriteLine("Error reading wellpath file: " + e.Message);
                wellpathInformation = WellpathRaw.NoneExisting;
            }
            catch (Exception e)
            {
                // The message includes the whole source text, not a file name.
                Console.WriteLine(string.Format("Error reading wellpath file ({0}) at line {1} : {2}", source, lineNumber, e.Message));
                wellpathInformation = WellpathRaw.NoneExisting;

            }
            finally
            {
                reader?.Close();
            }

            return wellpathInformation;

        }

        /// <summary>
        /// Load the wellpath and metadata from an ascii export from Petrel (experimental - dev only).
        /// </summary>
        /// <param name="source">Full file path to the wellpath file</param>
        /// <returns>Wellpath object (or WellpathRaw.NoneExisting if the file could not be read)</returns>
        public IWellpathRaw LoadFromFile(string source)
        {
            IWellpathRaw wellpathInformation = null;

            var lineNumber = 0;

            var wellName = "Unknown";
            var wellDatum = 0.0;
            var epsgCode = "Unknown";
            var epsgZone = -1;

            StreamReader reader = null;
            try
            {
                reader = new StreamReader(source, Encoding.GetEncoding("iso-8859-1"));


                // Make sure the file is in right format (magic number header)
                var line = reader.ReadLine();
                // A first line without the magic header means the file is not a Petrel trace, and
                // the collection loader uses NoneExisting to skip it.
                if (line != null && !line.ToUpper().StartsWith("# WELL TRACE FROM PETREL"))
                {
                    return wellpathInformation = WellpathRaw.NoneExisting;
                }

                // get metadata from header.
                int metadataCountFound = 0;
                // Header lines continue up to and including the column header line that contains
                // "MD".
                while (line != null && (line.StartsWith("#") || line.Contains("MD")))
                {
                    lineNumber++;

                    // well name ex:# WELL NAME: 15/9-F-11
                    if (line.Contains("WELL NAME"))
                    {
                        wellName = line.Split(_headerDelimiter, 2)[1].Trim();
                        metadataCountFound++;
                    }

                    // Well datum ex:# WELL DATUM: Map Zero Point instead of rotary table - 84 ft
                    // Well datum ex:# WELL OFFSET (MD ): 84 ft
                    if (line.Contains("WELL OFFSET") || line.Contains("WELL DATUM"))
                    {
                        if (line.Contains("REFERENCED"))
                        {
                            // Ignore row Ex: "# WELL OFFSET (MD ) REFERENCED TO: MAP ZERO POINT INSTEAD OF ROTARY TABLE"
                        }
                        else
                        {
                            var sDatum = line.Split(_headerDelimiter, 2)[1].Trim();
                            if (sDatum.Contains(" "))
                                sDatum = Array.Find(sDatum.Split(' '), s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _)) ?? sDatum.Split(' ')[0].Trim(); // Only get the number.

                            wellDatum = Conversions.ParseDouble(sDatum);
                            metadataCountFound++;
                        }
                    }

                    // Find projected CRS 
                    if (line.Contains("COORDINATE SYSTEM"))
                    {
                        // Keeps the first word after the fixed prefix, cut at a space or '-'.
                        epsgCode = line.Replace("# XYZ TRACE IS GIVEN IN COORDINATE SYSTEM ", "").Split(new string[] { " ", "-" }, StringSplitOptions.None)[0];

                        // A coordinate-system line without "Zone" leaves the zone unknown.
                        if (line.Replace("zone", "Zone").Contains("Zone"))
                            epsgZone = Conversions.ParseInt(line.Replace("zone", "Zone").Split(new string[] { "Zone" }, StringSplitOptions.None)[1].Trim().Split(new string[] { " " }, StringSplitOptions.None)[0].Trim().Replace("N", "").Replace("S", ""));
                        metadataCountFound++;
                    }

                    line = reader.ReadLine();
                }

                // Determine the number of data rows in this file before importing data into a list. (For now just guess 50,000)
                int estimatedDataRows = 50000;

                double[] measuredDepths = new double[estimatedDataRows];
                double[] xValues = new double[estimatedDataRows];
                double[] yValues = new double[estimatedDataRows];
                double[] zValues = new double[estimatedDataRows];

                var counter = 0;
                while (line != null)
                {
                    // Fewer columns than the highest column index throws, which fails the whole
                    // file.
                    var data = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // A blank line holds no row and is skipped.
                    if (data.Length == 0) { lineNumber++; line = reader.ReadLine(); continue; }

                    measuredDepths[counter] = Conversions.ParseDouble(data[_mdCol - 1].Trim());
                    xValues[counter] = Conversions.ParseDouble(data[_xCol - 1].Trim());
                    yValues[counter] = Conversions.ParseDouble(data[_yCol - 1].Trim());
                    zValues[counter] = Conversions.ParseDouble(data[_zCol - 1].Trim());

                    counter++;
                    lineNumber++;

                    line = reader.ReadLine();
                }

                int rowCount = counter;
                // Make sure of exact no. of rows
                double[] measuredDepthsPure = new double[rowCount];
                double[] xValuesPure = new double[rowCount];
                double[] yValuesPure = new double[rowCount];
                double[] zValuesPure = new double[rowCount];

                for (int i = 0; i < rowCount; i++)
                {
                    measuredDepthsPure[i] = measuredDepths[i];
                    xValuesPure[i] = xValues[i];
                    yValuesPure[i] = yValues[i];
                    zValuesPure[i] = zValues[i];
                }

                wellpathInformation = new WellpathRaw
                (
                    wellName,
                    wellDatum,
                    measuredDepthsPure,
                    xValuesPure,
                    yValuesPure,
                    zValuesPure,
                    epsgCode,
                    epsgZone
                );

                // Add history annotation
                wellpathInformation.AddHistory("Loaded from Petrel ASCII export: " + System.DateTime.Now.ToString());
                wellpathInformation.AddHistory("Original depth sampling.");
            }
            catch (DirectoryNotFoundException e)
            {
                Console.WriteLine("Error reading wellpath file: " + e.Message);
                wellpathInformation = WellpathRaw.NoneExisting;
            }
            catch (FileNotFoundException e)
            {
                Console.WriteLine("Error reading wellpath file: " + e.Message);
                wellpathInformation = WellpathRaw.NoneExisting;
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Error reading wellpath file ({0}) at line {1} : {2}", source, lineNumber, e.Message));
                wellpathInformation = WellpathRaw.NoneExisting;

            }
            finally
            {
                // Closing the reader here also covers the early return taken for a header
                // mismatch.
                reader?.Close();
            }

            return wellpathInformation;
        }

        /// <summary>
        /// Takes 1-based column positions; zero or a negative value makes every data row throw.
        /// </summary>
        public void SetDataColumns(int colMd, int colX, int colY, int colZ)
        {
            _mdCol = colMd;
            _xCol = colX;
            _yCol = colY;
            _zCol = colZ;
        }
    }
}
