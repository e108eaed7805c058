/*
 * Reads an ini-style file once, in the constructor, into a map from section name to that section's
 * raw lines, and answers all later queries from that map. Section lines stay unsplit; only lines
 * of the Local section are split into key and value, on demand, using the current Delimiter.
 * DataDirectory, LogDirectory and DownloadFormats are lookups into Local.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Dorvorio.IO.Update {
    /// <summary>
    /// A generic ini file reader. This can be used as an alternative to app.config for console applications.
    /// The config file must be an ini file: comments start with '#', 
    /// sections are indicated with '[]'and key value pairs are delimited with '='.
    /// The = sign by default, but this can be changed to ':' by setting the ConfigReader.Delimiter property.
    /// </summary>
    public class ConfigReader {
        /// <summary>
        /// Used only when reading values out of Local lines. Parsing never looks at it, so changing
        /// it after construction still affects those lookups.
        /// </summary>
        private string delimiter = "=";
        private readonly Dictionary<string, IList<string>> sectionElements;

        public ConfigReader(string configFile) : this(configFile, "=") {        }

        public ConfigReader(string configFile, string delimiter) {
            sectionElements = new Dictionary<string, IList<string>>();
            this.delimiter = delimiter;
            ParseConfigfile(configFile);
        }

        private void ParseConfigfile(string configFile) {
            try {
                var lastSectionName = "";
                // A missing file is reported and rethrown below; other read errors propagate
                // without a message.
                var sr = new StreamReader(configFile);
                var line = sr.ReadLine();
                while (line != null) {
                    line = line.Trim();
                    // Only whole-line comments are recognised: a '#' later in a line stays part of
                    // that line.
                    if (!line.StartsWith("#") && !line.Equals("")) {
                        if (line.StartsWith("[")) {
                            // Every '[' and ']' is stripped, so "[Wells]" becomes "Wells". A
                            // repeated header starts a new empty list, discarding the lines
                            // collected under the earlier one.
                            lastSectionName = line.Replace("[", "").Replace("]", "");
                            sectionElements[lastSectionName] = new List<string>();
                        }
                        else if (!lastSectionName.Equals("")) {
                            sectionElements[lastSectionName].Add(line);
                        }
                    }
                    line = sr.ReadLine();
                }
            }
            catch (FileNotFoundException) {
                Console.WriteLine("Config file not found: " + configFile);
                throw;
            }
        }

        public string Delimiter {
            get {
                return delimiter;
            }
            
            set {
                delimiter = value;
            }
        }

        public string[] SectionNames {
            get {
                return sectionElements.Keys.ToArray();
            }
        }

        public string[] GetSectionElements(string sectionName) {
            IList<string> sectionElemenList;
            // An unknown section yields an empty array rather than null. The result is a new
            // array, so callers can't change the stored lines through it.
            if (!sectionElements.TryGetValue(sectionName, out sectionElemenList)) {
                sectionElemenList = new List<string>();
            }
            return sectionElemenList.ToArray();
        }

        public override string ToString() {
            var sb = new StringBuilder();
            foreach (var sectionName in SectionNames) {
                sb.Append(string.Format("[{0}]\n", sectionName));
                foreach (var s in GetSectionElements(sectionName)) {
                    sb.Append(string.Format("  {0}\n", s));
                }
            }
            return sb.ToString();
        }

        public string DataDirectory {
            get { return ValueOfLocalElement("datadir"); }
        }

        public string LogDirectory {
            get {
                return ValueOfLocalElement("logfiledir");
            }
        }

        public string[] DownloadFormats {
            get {
                // Splits on commas with no trimming, so "format=csv, xls" gives "csv" and " xls".
                // With no format line, the empty string yields one empty entry.
                return ValueOfLocalElement("format").Split(',');
            }
        }

        /// <summary>
        /// Returns the text after the first delimiter on the first Local line that begins with the
        /// key. Returns "" when Local or the key is absent, or when the line has no delimiter.
        /// </summary>
        private string ValueOfLocalElement(string elementKey) {
            var val = string.Empty;
            IList<string> localElements;
            if (sectionElements.TryGetValue("Local", out localElements)) {                
                for (var i = 0;i < localElements.Count;i++) {
                    var localElement = localElements[i];
                    // Prefix match, so key "format" also matches a line "formats=...", and the
                    // first matching line wins.
                    if (localElement.StartsWith(elementKey)) {
                        // Splitting into at most two parts keeps any further delimiters in the
                        // value, so "datadir=a=b" gives "a=b". Each character of a multi-character
                        // delimiter acts as a separator on its own, and the value is not trimmed.
                        var ss = localElement.Split(Delimiter.ToCharArray(), 2);
                        if (ss.Length > 1) {
                            val = ss[1];
                        }
                        break;
                    }
                }
            }
            return val;
        }                       
    }
}
