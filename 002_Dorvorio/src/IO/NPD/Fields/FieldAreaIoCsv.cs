/*
 * Loads field outline records from a UTF-8 CSV file; each record carries descriptive text columns,
 * several integer identifiers and a geometry column. After the header is read, every row's columns
 * are fetched by name. Integers go through Conversions.ParseInt and the geometry text goes through
 * WktParser.ParseData, and all the values are passed in one constructor call to FieldArea.
 * Exceptions during parsing are logged as warnings, and the rows collected so far are returned.
 */
namespace Dorvorio.IO.NPD.Fields
{
    using System;
    using Dorvorio.Models.NPD.Fields;
    using CsvHelper;
    using CsvHelper.Configuration;
    using IO;
    using Shared.Models.Internal.Utils;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using WKT;

    public class FieldAreaIoCsv : IFieldAreaIo
    {
        public IList<IFieldArea> Load(string source)
        {
            IList<IFieldArea> results = new List<IFieldArea>();

            // The first row is treated as column names, comment lines are skipped and fields are
            // trimmed before they are read.
            Configuration config = new Configuration
            {
                AllowComments = true,
                Delimiter = ",",
                HasHeaderRecord = true,
                TrimOptions = TrimOptions.Trim
            };
            // Unlike most readers here, this file is decoded as UTF-8. Because the reader is
            // created before the try, a missing file or folder throws out of Load to the caller
            // rather than being logged below. The using declaration still disposes the reader when
            // the method exits.
            using var reader = new CsvReader(new CsvParser(new StreamReader(source, Encoding.UTF8), config));
            var line = 1;

            try
            {
                // Read followed by ReadHeader loads and registers the header names that every
                // GetField call below relies on.
                reader.Read();
                reader.ReadHeader();

                while (reader.Read())
                {
                    // Read
                    string fldName = reader.GetField<string>("fldName");
                    string fldHcType = reader.GetField<string>("fldHcType");
                    string fldCurrentActivitySatus = reader.GetField<string>("fldCurrentActivitySatus");
                    string cmpLongName = reader.GetField<string>("cmpLongName");
                    string fldMainArea = reader.GetField<string>("fldMainArea");
                    int fldDiscoveryYear = Conversions.ParseInt(reader.GetField<string>("fldDiscoveryYear"));
                    string fldMainSupplyBase = reader.GetField<string>("fldMainSupplyBase");
                    string wlbName = reader.GetField<string>("wlbName");
                    string fldFactPageUrl = reader.GetField<string>("fldFactPageUrl");
                    string fldOwnerKind = reader.GetField<string>("fldOwnerKind");
                    string fldOwnerName = reader.GetField<string>("fldOwnerName");
                    int fldNpdidField = Conversions.ParseInt(reader.GetField<string>("fldNpdidField"));
                    int wlbNpdidWellbore = Conversions.ParseInt(reader.GetField<string>("wlbNpdidWellbore"));
                    int cmpNpdidCompany = Conversions.ParseInt(reader.GetField<string>("cmpNpdidCompany"));
                    // The geometry column becomes a list of double[][] values from WktParser. An
                    // exception here abandons this row and every later one.
                    IList<double[][]> fldAreaGeometryWKT = WktParser.ParseData(reader.GetField<string>("fldAreaGeometryWKT"));

                    // Arguments are positional, and many neighbours share a type (string or int),
                    // so swapping two of them still compiles.
                    results.Add(new FieldArea(fldName, fldHcType,
                        fldCurrentActivitySatus, cmpLongName, fldMainArea, fldDiscoveryYear,
                        fldMainSupplyBase, wlbName, fldFactPageUrl, fldOwnerKind, fldOwnerName,
                        fldNpdidField, wlbNpdidWellbore, cmpNpdidCompany, fldAreaGeometryWKT));

                    line++;
                }
            }
            catch (DirectoryNotFoundException e)
            {
                Debug.LogWarning("Error reading Field CSV file: " + e.Message);
            }
            catch (FileNotFoundException e)
            {
                Debug.LogWarning("Error reading Field CSV file: " + e.Message);
            }
            catch (Exception e)
            {
                // Any other exception thrown while reading the header or a row ends the loop here;
                // rows added before it stay in results.
                Debug.LogWarning(string.Format("Error reading Field CSV file at line {0} : {1}", line, e.Message));
            }

            return results;
        }

        public void Save(string destination, IList<IFieldArea> fieldOutlines)
        {
            throw new System.NotImplementedException();
        }
    }
}
