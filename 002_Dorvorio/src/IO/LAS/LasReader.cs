/*
 * Reads a LAS well log from a file or from text in two passes and returns a GenericLog. The first
 * pass walks the header up to the ~A line. It fills the version, well, curves and parameters
 * sections, plus the wrap flag, null value and depth units, and then counts the data rows, which
 * leaves the stream at its end. GetLogs then opens a second reader over the same file path or the
 * kept bytes, skips the counted header lines and fills one array per curve. Parse must run before
 * GetLogs. Sections are created once per instance and never cleared, so a second parse on the same
 * reader appends to what the first one filled.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Dorvorio.Core.Utils;
using Dorvorio.Models.WellLogs;
using Dorvorio.Shared.Models.Internal.Utils;
using Sirenix.Utilities;
using StringReader = System.IO.StringReader;
using StringWriter = System.IO.StringWriter;
using System.Text;
using System.Text.RegularExpressions;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Dorvorio.IO.LAS
{
    /// <summary>
    /// Simple C# class for reading LAS 2.0 and LAS 3.0 files. It assumes that the LAS data sections
    /// (~Version, ~Well, ~Curves, ~Parameters, and ~Other) are in the correct order, and that there
    /// are no gaps in the index column of the ~Curves section.
    /// </summary>
    public class LasReader
    {
        /// <summary>
        /// A simple LAS exception class.
        /// </summary>
        private class LasError : Exception
        {
            /// <summary>
            /// Thrown for header lines the reader cannot place; the general catch in Parse logs it
            /// and returns an empty log.
            /// </summary>
            public LasError(string message)
                : base(message)
            {
            }
        }

        /// <summary>
        /// A simple LAS item class (used for items in sections).
        /// </summary>
        private class LasItem
        {
            /// <summary>
            /// Sentinel that GetItem returns for unknown names. VerifyLogs and GetUnits compare
            /// against it by reference, since LasItem overrides neither Equals nor ==, so it must
            /// stay one shared instance.
            /// </summary>
            public static readonly LasItem EmptyItem = new LasItem("NA", "NA", "NA", "NA");

            public string Name { get; private set; } = "";

            public string Unit { get; private set; } = "";

            public string Data { get; private set; } = "";

            /// <summary>
            /// Numeric form of Data, set once in the constructor; Parse reads it for the NULL,
            /// STRT, STOP and STEP items.
            /// </summary>
            public double Value { get; private set; } = double.NaN;

            public string Description { get; private set; } = "";

            private LasItem(string name, string unit, string data, string descr)
            {
                Name        = name;
                Unit        = unit;
                Data        = data;
                Value       = Conversions.ParseDouble(data);
                Description = descr;
            }

            /// <summary>
            /// Pads the name with its unit to 16 characters and the data to 10. An item without a
            /// unit shows "(Unitless)", and an empty description is left off.
            /// </summary>
            public override string ToString()
            {
                var item = "";
                if (!Unit.Equals(""))
                    item = Name + " (" + Unit + ")";
                else
                    item = Name + " (Unitless)";
                var itemString = "";
                if (Description.Equals(""))
                    itemString = string.Format("{0,-16} {1,-10}", item, Data);
                else
                    itemString = string.Format("{0,-16} {1,-10} {2}", item, Data, Description);
                return itemString;
            }

            /// <summary>
            /// Splits a header line shaped as NAME.UNIT DATA : DESCRIPTION. For "DEPT.M  1000.0 :
            /// Depth", the colon split gives "DEPT.M  1000.0" and "Depth", and the dot split gives
            /// "DEPT" and "M  1000.0". The first space then yields unit "M" and data "1000.0". Only
            /// the first ':' and the first '.' split, so a decimal point in the data stays intact.
            /// </summary>
            public static LasItem ParseLine(string line)
            {
                // A line with no ':' leaves a single element, so reading [1] throws
                // IndexOutOfRangeException and Parse returns an empty log.
                var splitByColon = line.Split(new[] { ':' }, 2);
                var first        = splitByColon[0].Trim();
                var second       = splitByColon[1].Trim();

                var tempSplit     = first.Split(new[] { '.' }, 2);
                // Without a '.', the name is split from the rest at the first space instead. A
                // line with neither a '.' nor a space throws when [1] is read.
                if (tempSplit.Length == 1) tempSplit = first.Split(new[] { ' ' }, 2);
                var itemName      = tempSplit[0].Trim();
                var itemUnitsData = tempSplit[1];

                string unit;
                string itemData;
                // A space right after the dot means there is no unit: "NULL.   -999.25 : Null"
                // gives unit "" and data "-999.25".
                if (itemUnitsData.StartsWith(" "))
                {
                    unit     = "";
                    itemData = itemUnitsData.Trim();
                }
                else
                {
                    tempSplit = itemUnitsData.Split(new[] { ' ' }, 2);
                    // A unit with nothing after it, as in "STEP.M : Step", leaves the data empty.
                    if (tempSplit.Length == 1)
                    {
                        unit     = tempSplit[0].Trim();
                        itemData = "";
                    }
                    else
                    {
                        unit     = tempSplit[0].Trim();
                        itemData = tempSplit[1].Trim();
                    }
                }

                return new LasItem(itemName, unit, itemData, second);
            }
        }

        /// <summary>
        /// A simple LAS section class (used for LAS Version, Well, Curves, Parameters, and Other sections).
        /// </summary>
        private class LasSection
        {
            /// <summary>
            /// _items gives lookup by name, and _names keeps file order. A repeated name replaces
            /// its dictionary entry but appears twice in _names.
            /// </summary>
            private readonly Dictionary<string, LasItem> _items;
            private readonly IList<string>               _names;

            public LasSection()
            {
                _items = new Dictionary<string, LasItem>();
                _names = new List<string>();
            }

            /// <summary>
            /// Duplicate curve names still count as columns, so NumberOfItems stays equal to the
            /// number of values in a wrapped row.
            /// </summary>
            public void AddItem(LasItem item)
            {
                _items[item.Name] = item;
                _names.Add(item.Name);
            }

            public int NumberOfItems => _names.Count;

            public string[] Names => _names.ToArray();

            /// <summary>
            /// Unknown names return the shared EmptyItem instead of null, so callers never need a
            /// null check.
            /// </summary>
            public LasItem GetItem(string itemName)
            {
                if (!_items.TryGetValue(itemName, out var item)) item = LasItem.EmptyItem;
                return item;
            }

            public string GetUnit(string itemName)
            {
                var item = GetItem(itemName);
                return item.Unit;
            }

            /// <summary>
            /// Items are appended in dictionary order with no separator between them, and each
            /// shows its parsed Value rather than its raw Data.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();

                foreach (var key in _items.Keys)
                {
                    var item  = _items[key];
                    var iname = item.Name;
                    if (!item.Unit.Equals("")) iname = iname + " (" + item.Unit + ")";
                    sb.Append(string.Format("{0,16} {1,30} [{2}]", iname, item.Value, item.Description));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Default value for a parsed value of "null".
        /// </summary>
        public static double BaseNullValue => -999.25;

        public static readonly string[] READ_ALL_LOGS = { "READ_ALL_LOGS" };
        public static readonly string[] READ_NO_LOGS  = { "READ_NO_LOGS" };

        private Regex  _re              = new Regex("^[a-z_][a-z0-9_]*$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Written in place of any data sample that equals the file's NULL value.
        /// </summary>
        private readonly double _nullSubst;
        private readonly LasSection _versionSection = null; // 2.0 VERS; 3.0 VERS, WRAP
        private readonly LasSection _wellSection    = null; // 2.0 WNAM, XXXX; 3.0 WELL, XXXX
        private readonly LasSection _curvesSection  = null; // 2.0 PNAM, UNIT, DATA, CODE; 3.0 NAME, UNIT, DESCRIPTION, TYPE
        private readonly LasSection _parametersSection = null; // 2.0 PNAM, PUNI, PDAT, PDES; 3.0 NAME, UNIT, VALUE, DESCRIPTION
        private string _otherSection = "";                      // 2.0 plain text; 3.0 plain text

        /// <summary>
        /// Set by WRAP YES in ~V; in both passes it chooses ReadWrappedRow over ReadUnwrappedRow.
        /// </summary>
        private bool   _isWrapped      = false;
        private double _start          = double.NaN;
        private double _stop           = double.NaN;
        private double _step           = double.NaN;
        private string _version        = "";
        /// <summary>
        /// Replaced by the NULL item of ~W; both row readers compare each sample against it.
        /// </summary>
        private double _nullValue      = LasReader.BaseNullValue;
        private string _startUnits     = "";
        private string _stopUnits      = "";
        private string _stepUnits      = "";
        private string _date           = "";
        public string Well { get; private set; }

        private int  _lineOfFirstLogData   = 0;
        /// <summary>
        /// Row count from the counting pass; it sizes every curve array in GetLogs and fixes how
        /// many rows GetLogs reads.
        /// </summary>
        private int  _totalNumberOfLogData = 0;
        /// <summary>
        /// Every line read up to and including the ~A line, so GetLogs can skip exactly that many
        /// lines to reach the data.
        /// </summary>
        private int  _numHeaderRows        = 0;
        private bool _isOtherSection       = false;

        /// <summary>
        /// Chooses whether GetLogs reopens _bytes or _fileName; each public parse method sets it
        /// before Parse runs.
        /// </summary>
        private bool   _parseFromStream = false;
        private string _fileName;
        private byte[] _bytes;

        /// <summary>
        /// nullSubst defaults to NaN, so NULL samples become NaN unless the caller passes another
        /// value.
        /// </summary>
        public LasReader(double nullSubst = double.NaN)
        {
            _versionSection    = new LasSection();
            _wellSection       = new LasSection();
            _curvesSection     = new LasSection();
            _parametersSection = new LasSection();
            _otherSection      = "";
            _nullSubst         = nullSubst;
        }

        /// <summary>
        /// Curve names in ~C order, repeats included; GetAllLogs requests all of them.
        /// </summary>
        public string[] AvailableLogNames
        {
            get
            {
                if (_curvesSection == null) return new[] { "NO LOGS" };
                return _curvesSection.Names;
            }
        }

        public int NumberOfLogs => AvailableLogNames.Length;

        /// <summary>
        /// Parses LAS content held in memory; the content is kept as bytes so that GetLogs can read
        /// it a second time.
        /// </summary>
        public ILog ParseLasFromTextStream(string text)
        {
            _parseFromStream = true;
            return Parse(text);
        }

        public ILog ParseLasFromFile(string fileName)
        {
            _parseFromStream = false;
            return Parse(fileName);
        }

        /// <summary>
        /// text is either the LAS content or a file path, depending on _parseFromStream. Any
        /// failure in the header pass, the count or GetAllLogs is logged and turns into a
        /// GenericLog built with no arguments.
        /// </summary>
        private ILog Parse(string text)
        {
            StreamReader sr   = null;
            // Counts every line read, including comments, blanks and the ~A line, so that it
            // matches what GetLogs must skip.
            var          line = 0;
            try
            {
                if (_parseFromStream)
                {
                    // Encoding.ASCII turns any character outside ASCII into '?', in names as well
                    // as in data.
                    _bytes = Encoding.ASCII.GetBytes(text);

                    sr = new StreamReader(new MemoryStream(_bytes));
                }
                else
                {
                    _fileName = text;
                    sr        = new StreamReader(text);
                }

                var raw = sr.ReadLine();
                line++;
                LasSection currentSection = null;
                var        name           = "";
                // The header ends at the first line that starts with "~A"; that line is read and
                // counted but not parsed.
                while (raw != null && !raw.StartsWith("~A"))
                {
                    if (!raw.StartsWith("#") && !raw.Trim().Equals(""))
                    {
                        if (raw.StartsWith("~"))
                        {
                            if (raw.Length < 2) throw new LasError("Missing section character after '~'.");
                            // Only the character after '~' picks the section, so "~Version" and
                            // "~V" are the same. ~O gets a throwaway section only so that the
                            // check for a missing first section passes; its lines go to
                            // _otherSection as raw text.
                            name           = raw.Substring(1, 1);
                            _isOtherSection = false;
                            if (name.Equals("V"))
                                currentSection = _versionSection;
                            else if (name.Equals("W"))
                                currentSection = _wellSection;
                            else if (name.Equals("C"))
                                currentSection = _curvesSection;
                            else if (name.Equals("P"))
                                currentSection = _parametersSection;
                            else if (name.Equals("O"))
                            {
                                currentSection  = new LasSection();
                                _isOtherSection = true;
                            }
                            else
                                throw new LasError("Unknown section '" + raw + "'");
                        }
                        else
                        {
                            if (currentSection == null) throw new LasError("Missing first section.");

                            if (_isOtherSection)
                                _otherSection += raw + "\n";
                            else
                            {
                                var item = LasItem.ParseLine(raw);
                                currentSection.AddItem(item);

                                // Names match exactly and with case. The data is trimmed first, so
                                // "YES " still sets the wrap flag.
                                if (currentSection == _versionSection)
                                {
                                    if (item.Name.Equals("WRAP") && item.Data.Trim().Equals("YES"))
                                        _isWrapped = true;
                                    if (item.Name.Equals("VERS"))
                                        _version = item.Data.Trim();
                                }

                                // These ~W items set the null value used when reading data and the
                                // STEP unit that TryGetUnit checks first. STRT, STOP and STEP
                                // values are stored, but the row count comes from the counting
                                // pass, not from them.
                                if (currentSection == _wellSection)
                                {
                                    if (item.Name.Equals("NULL"))
                                        _nullValue = item.Value;
                                    else if (item.Name.Equals("STRT"))
                                    {
                                        _start      = item.Value;
                                        _startUnits = item.Unit;
                                    }
                                    else if (item.Name.Equals("STOP"))
                                    {
                                        _stop      = item.Value;
                                        _stopUnits = item.Unit;
                                    }
                                    else if (item.Name.Equals("STEP"))
                                    {
                                       _step = item.Value;
                                       _stepUnits = item.Unit;
                                    }
                                    else if (item.Name.Equals("WELL"))
                                        Well = item.Data;
                                }
                            }
                        }
                    }

                    raw = sr.ReadLine();
                    line++;
                }

                _numHeaderRows     = line;
                _lineOfFirstLogData = _numHeaderRows + 1;

                var totalNumberOfDataLines = 0;
                // count lines
                if (_isWrapped)
                {
                    // Rows are counted by reading them whole. At end of stream, ReadLine returns
                    // null and the Trim call in ReadWrappedRow throws, which ends the loop. A row
                    // cut off by the end is not counted, because the count rises only after a full
                    // row has been read.
                    try
                    {
                        while (true)
                        {
                            ReadWrappedRow(sr, _curvesSection.NumberOfItems);
                            totalNumberOfDataLines++;
                        }
                    }
                    catch (Exception e)
                    {
                       Debug.LogError(e.Message); 
                    }
                }
                else
                {
                    // At end of stream raw becomes null and raw.StartsWith throws; the empty catch
                    // ends the count there.
                    try
                    {
                        while (true)
                        {
                            raw = sr.ReadLine();
                            // Only non-comment, non-blank lines count as rows. GetLogs skips the
                            // same lines when it reads.
                            if (!raw.StartsWith("#") && !raw.Trim().Equals("")) totalNumberOfDataLines++;
                        }
                    }
                    // ReSharper disable once EmptyGeneralCatchClause
                    catch (Exception e) { }
                }

                _totalNumberOfLogData = totalNumberOfDataLines;

                // GetAllLogs opens its own reader, so sr serves only the header and the count. Any
                // exception it passes on lands in the catches below.
                GetAllLogs(out var logNames, out var logUnits, out var logValues);

                // Get units: First Check _stepUnits, if stepUnits are empty, loop through logUnits and match
                // with Depth or Dept, if found use this unit for unit.
                var unit = TryGetUnit(_stepUnits, logUnits);
                
                sr.Close();
                // Passes the file's NULL value together with the curve units and values, both
                // keyed by curve name.
                return new GenericLog(String.Empty, Well, _nullValue, logUnits, logValues, null,String.Empty, unit );
            }
            catch (FormatException fe)
            {
                Debug.LogError(fe);
            }
            catch (FileNotFoundException fnf)
            {
                Debug.LogError(fnf);
            }
            catch (Exception e)
            {
                Debug.LogError($"{_fileName} threw Exception: {e}");
            }
            finally
            {
                if (sr != null) sr.Close();
            }

            // Reached only after an exception: the empty GenericLog is the failure result, and
            // callers get no exception.
            return new GenericLog();
        }

        /// <summary>
        /// The STEP unit decides first: any "m" (as in "M") gives Metric, then "ft" or a leading
        /// "f" gives Imperial. A non-empty unit that matches neither, such as "S", returns Missing
        /// without looking at the curves. Only an empty STEP unit leads to a scan of curves named
        /// DEPTH or DEPT, case-insensitive, with the same m/ft test.
        /// </summary>
        private UnitSystem TryGetUnit(string depthUnit, Dictionary<string, string> units)
        {
            if (!depthUnit.IsNullOrWhitespace())
            {
                if (depthUnit.ToLower().Contains("m"))
                    return UnitSystem.Metric;
                else if(depthUnit.ToLower().Contains("ft") || depthUnit.ToLower().StartsWith("f"))
                    return UnitSystem.Imperial;
            }
            else
            {
                foreach (var kvp in units)
                {
                    if(kvp.Key.ToLower().Equals("depth") || kvp.Key.ToLower().Equals("dept"))
                        if (kvp.Value.ToLower().Contains("m"))
                            return UnitSystem.Metric;
                        else if(kvp.Value.ToLower().Contains("ft"))
                            return UnitSystem.Imperial;
                }
            }

            return UnitSystem.Missing;
        }

        /// <summary>
        /// VerifyLogs drops unknown names, and the units and column indices are built from the
        /// verified list, so all three stay aligned. Example: with ~C listing DEPT, GR, RHOB and a
        /// request of RHOB, XYZ, DEPT, the verified logs are RHOB and DEPT, with indices 2 and 0.
        /// Parse must have run first, for the header length, row count, wrap flag and source.
        /// </summary>
        public void GetLogs(string[] requestedLogs, out string[] foundLogs,
            out Dictionary<string, string> dictUnits,
            out Dictionary<string, double[]> dictLogsValues)
        {
            var verifiedLogs = VerifyLogs(requestedLogs);
            var units        = GetUnits(verifiedLogs);
            var logIndices   = GetLogIndices(verifiedLogs);

            var numLogs        = verifiedLogs.Length;
            var totalLogRows   = _totalNumberOfLogData;
            var logNames       = new string[numLogs];
            // One column per verified log, each sized to the row count from the counting pass.
            var logData        = new double[numLogs][];
            
            for (var i = 0; i < numLogs; i++)
            {
                logData[i] = new double[totalLogRows];
            }
            // A fresh reader is needed because the one used by Parse has already been read to its
            // end.
            StreamReader sr = null;
            try
            {
                if(_parseFromStream)
                   sr = new StreamReader(new MemoryStream(_bytes));
                else
                    sr = new StreamReader(_fileName);

                // Skipping _numHeaderRows lines leaves the reader on the line right after ~A.
                for (var i = 0; i < _numHeaderRows; i++)
                {
                    sr.ReadLine();
                }

                try
                {
                    // ReSharper disable once TooWideLocalVariableScope
                    int j;
                    // Reads exactly the counted number of rows. A wrapped row takes as many values
                    // as ~C has items, spread over several lines.
                    for (j = 0; j < totalLogRows; j++)
                    {
                        double[] values;
                        if (_isWrapped)
                        {
                            values = ReadWrappedRow(sr, _curvesSection.NumberOfItems);
                        }
                        else
                        {
                            values = ReadUnwrappedRow(sr);
                        }

                        for (var k = 0; k < numLogs; k++)
                        {
                            // Each value is taken by its curve's position in ~C. A short unwrapped
                            // row throws IndexOutOfRangeException, which stops reading.
                            logData[k][j] = values[logIndices[k]];
                        }
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    // Passed on, so Parse returns an empty log instead of one with zeros in the
                    // unread rows.
                    throw;
                }
            }
            catch (FileNotFoundException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (sr != null) sr.Close();
            }
            
            // Both dictionaries are keyed by name, so a name requested twice ends up as one entry.
            var logUnits   = new Dictionary<string, string>();
            var logValues  = new Dictionary<string, double[]>();
            for (var i = 0; i < verifiedLogs.Length; i++)
            {
                var logName = verifiedLogs[i];
                logUnits[logName]  = units[i];
                logValues[logName] = logData[i];
            }
            
            foundLogs    = verifiedLogs;
            dictUnits    = logUnits;
            dictLogsValues = logValues;
        }

        public void GetAllLogs(out string[] foundLogs, out Dictionary<string, string> dictUnits,
            out Dictionary<string, double[]> dictLogsValues)
        {
            GetLogs(AvailableLogNames, out foundLogs, out dictUnits, out dictLogsValues);
        }

        /// <summary>
        /// Keeps the requested names that exist in ~C, in request order. The match is exact and
        /// case-sensitive, because the dictionary uses the default string comparer.
        /// </summary>
        private string[] VerifyLogs(string[] logsToRead)
        {
            var                currentSection = _curvesSection;
            IList<string> verifiedLogs  = new List<string>();
            foreach (var log in logsToRead)
            {
                var item = currentSection.GetItem(log);
                if (item != LasItem.EmptyItem) verifiedLogs.Add(item.Name);
            }

            return verifiedLogs.ToArray();
        }

        /// <summary>
        /// Every name reaching here has already been verified, so the result has one unit per name.
        /// </summary>
        private string[] GetUnits(string[] logNames)
        {
            var                currentSection = _curvesSection;
            IList<string> units          = new List<string>();
            foreach (var logName in logNames)
            {
                var item = currentSection.GetItem(logName);
                if (item != LasItem.EmptyItem) units.Add(item.Unit);
            }

            return units.ToArray();
        }

        /// <summary>
        /// IndexOf returns the first match, so a curve listed twice in ~C is read from its first
        /// column.
        /// </summary>
        private int[] GetLogIndices(string[] existingLogs)
        {
            var indicies = new int[existingLogs.Length];
            IList<string> names = new List<string>(_curvesSection.Names);
            for (var i = 0; i < existingLogs.Length; i++) indicies[i] = names.IndexOf(existingLogs[i]);
            return indicies;
        }

        /// <summary>
        /// The first line of a wrapped row holds only the index value. Later lines are split on
        /// spaces and fill the remaining columns in order until numCols values are read. Example
        /// with 4 columns: "1000.5", then "10 20", then "30" gives 1000.5, 10, 20, 30. A
        /// continuation line with more values than columns left throws IndexOutOfRangeException.
        /// </summary>
        private double[] ReadWrappedRow(StreamReader sr, int numCols)
        {
            var parts                                = new double[numCols];
         
            // A depth that fails to parse becomes 0, and the depth is never compared with the NULL
            // value.
            double.TryParse(sr.ReadLine().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var depth);

            var idx = 0;
            parts[idx] = depth;
            idx++;
            while (idx < numCols)
            {
                var row = sr.ReadLine().Trim();
                var l   = row.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var d in l)
                {
                    // A token that does not parse becomes NaN rather than failing the row.
                    if (!double.TryParse(d, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                        value = double.NaN;

                    if (value == _nullValue)
                        value = _nullSubst;

                    parts[idx] = value;
                    idx++;
                }
            }

            return parts;
        }

        /// <summary>
        /// Skips comment and blank lines, as the counting pass does. Values are split on spaces
        /// only, so the array length follows the line, and tab-separated values stay in one token.
        /// </summary>
        private double[] ReadUnwrappedRow(StreamReader sr)
        {
            var line   = sr.ReadLine();
            while (line.StartsWith("#") || line.Trim().Equals("")) line = sr.ReadLine();
            var parts  = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var values = new double[parts.Length];
            for (var i = 0; i < parts.Length; i++)
            {
                var d = Conversions.ParseDouble(parts[i]);
                if (d == _nullValue) d = _nullSubst;
                values[i] = d;
            }

            return values;
        }
    } // end of reader
} // end of namespace
