/*
 * Turns CSV well-log text into a GenericLog. The output of GenericCsvParser is read as a JSON
 * array with one object per row. Each column is then sorted into ID columns that are skipped, the
 * Ltype text column, the depth unit, or a numeric curve whose unit is fixed by its column name.
 * Numeric arrays hold one slot per row, and the unit system is inferred from the depth unit.
 */
using System;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.IO.utils;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.Utils;
using Newtonsoft.Json;
using Sirenix.Utilities;
using StringWriter = System.IO.StringWriter;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace Dorvorio.IO.LAS
{
    public class LogIoCsv : ILogIo
    {
        public ILog LoadFromStream(string text)
        {
            Stopwatch sw = Stopwatch.StartNew();
            var csv = GenericCsvParser.ParseCsv(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text))), ",", true);
         
            var properties = JsonConvert.DeserializeObject<Dictionary<string, object>[]>(csv);
            // The well name comes from the first row that has a Wellbore column, and is empty when
            // no row has one.
            var well = properties.FirstOrDefault(x => x.ContainsKey("Wellbore"))?["Wellbore"].ToString() ?? string.Empty;
            Dictionary<string, string> units = new Dictionary<string, string>();
            Dictionary<string, double[]> values = new Dictionary<string, double[]>();

            // The first unit seen for a column wins; later rows cannot change it.
            void AddUnitIfNotExist(string key, string value)
            {
                if(!units.ContainsKey(key))
                    units.Add(key, value);
            }

            // Creates a column's array at its first parseable value, sized to the row count. Rows
            // whose value does not parse stay 0, so GR values "45", "abc", "50" give 45, 0, 50. A
            // column with no parseable value gets a unit but no array.
            void EnsureValue(string key, object value, int rowIndex)
            {
                if (!double.TryParse(value.ToString(),NumberStyles.Any,CultureInfo.InvariantCulture, out var outD))
                    return;
                
                if(!values.ContainsKey(key))
                    values.Add(key, new double[properties.Length]);
                values[key][rowIndex] = outD;
            }

            var valuesString = new Dictionary<string, string[]>();
            for (var i = 0; i < properties.Length; i++)
            {
                var item = properties[i];
                foreach (var kvp in item)
                {
                    if (kvp.Key.Equals("Wellbore") || kvp.Key.Equals("Well")|| kvp.Key.Equals("RtID"))
                        continue;
                    
                    // Ltype is kept as text, one entry per row. A value that is not a string after
                    // JSON deserialization becomes null through the as-cast.
                    if (kvp.Key.Equals("Ltype"))
                    {
                        // assume string
                        var fasciesType = kvp.Value as string;

                        if (!valuesString.ContainsKey(kvp.Key))
                        {
                            valuesString.Add(kvp.Key, new string[properties.Length]);
                        }

                        valuesString[kvp.Key][i] = fasciesType;

                        continue;
                    }

                    // D_unit supplies the unit for Depth, taken from the first row that has one;
                    // Depth gets no unit from any other column.
                    if (kvp.Key.Equals("D_unit"))
                    {
                        AddUnitIfNotExist("Depth", kvp.Value.ToString()); 
                        continue;
                    }
                        
                   
                    if (kvp.Key.Equals("Depth"))
                    {
                        EnsureValue(kvp.Key, kvp.Value, i);
                        continue;
                    }

                    //Add more units manually, unknown what units they are actually stored in, so exchange these for the units the data is .
                    if (kvp.Key.Equals("GR"))
                    {
                        AddUnitIfNotExist(kvp.Key, "GAPI");
                        EnsureValue(kvp.Key,kvp.Value, i); 
                    }
                    else if (kvp.Key.Equals("GDEN"))
                    {
                        AddUnitIfNotExist(kvp.Key, "g/cm3");
                        EnsureValue(kvp.Key,kvp.Value, i); 
                    }
                    else if(kvp.Key.Contains("_gs"))
                    {
                        // Names containing "_gs" get microns. Any column that matches none of the
                        // earlier names falls through to "%".
                        AddUnitIfNotExist(kvp.Key, "micron");
                        EnsureValue(kvp.Key,kvp.Value, i);
                    }
                    else
                    {
                        AddUnitIfNotExist(kvp.Key, "%"); 
                        EnsureValue(kvp.Key,kvp.Value, i);
                    }
                }
            }
            
            Debug.Log($"LoadFromStream end: {sw.ElapsedMilliseconds} ms");
            sw.Restart();


            // An empty depth unit makes TryGetUnit scan the unit map, where the Depth entry taken
            // from D_unit decides; for example "m" gives Metric.
            var unit = TryGetUnit("", units);
            return new GenericLog( String.Empty, well, -999.5 , units, values, valuesString, String.Empty, unit);
        }

        /// <summary>
        /// With an empty depth unit it checks entries named depth, dept, d_unit or units,
        /// case-insensitive. A value containing "m" gives Metric before "ft" is tested.
        /// </summary>
        private UnitSystem TryGetUnit(string depthUnit, Dictionary<string, string> units)
        {
            if (!depthUnit.IsNullOrWhitespace())
            {
                if (depthUnit.ToLower().Contains("m"))
                    return UnitSystem.Metric;
                else if(depthUnit.ToLower().Contains("ft"))
                    return UnitSystem.Imperial;
            }
            else
            {
                foreach (var kvp in units)
                {
                    if(kvp.Key.ToLower().Equals("depth") || kvp.Key.ToLower().Equals("dept") || kvp.Key.ToLower().Equals("d_unit") || kvp.Key.ToLower().Equals("units"))
                        if (kvp.Value.ToLower().Contains("m"))
                            return UnitSystem.Metric;
                        else if(kvp.Value.ToLower().Contains("ft"))
                            return UnitSystem.Imperial;
                }
            }

            return UnitSystem.Missing;
        }
        

        /// <summary>
        /// Reads the whole file as text and hands it to LoadFromStream.
        /// </summary>
        public ILog LoadFromDisk(string path)
        {
            var text = new StreamReader(path).ReadToEnd();
            return LoadFromStream(text);
        }
    }
}
