/*
 * Reads the main field table from an ISO-8859-1 CSV file into Field objects, one per data row.
 * Once the header is read, fifteen columns are fetched by name. Four of them are dates parsed with
 * the shared NPD date pattern, and the field id goes through Conversions.ParseInt. The values are
 * then passed to the Field constructor in a fixed order. Errors during parsing are printed with
 * the failing row number, the reader is disposed in finally, and rows collected before the error
 * are returned.
 */
using System;
using Dorvorio.Models.NPD.Fields;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Shared.Models.Internal.Utils;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dorvorio.IO.Config;

namespace Dorvorio.IO.NPD.Fields
{
    public class FieldIoCsv : IFieldIo
    {
        public IList<IField> Load(string source)
        {
            IList<IField> results = new List<IField>();

            // Comment lines are skipped, the first row is taken as the header, and fields are
            // trimmed of surrounding whitespace.
            var config = new Configuration();
            config.AllowComments = true;
            config.Delimiter = ",";
            config.HasHeaderRecord = true;
            config.TrimOptions = TrimOptions.Trim;

            // Opened before the try, so a missing file or folder throws to the caller; inside the
            // try only header and row errors are caught.
            var reader = new CsvReader(new CsvParser(new StreamReader(source, Encoding.GetEncoding("iso-8859-1")), config));
            // Data-row counter starting at 1. It is incremented after each added row, so it names
            // the row that failed.
            var line = 1;

            try
            {
                // Read followed by ReadHeader is needed before name-based GetField calls can
                // resolve columns.
                reader.Read();
                reader.ReadHeader();
                while (reader.Read())
                {
                    string fldName = reader.GetField<string>("fldName");
                    string cmpLongName = reader.GetField<string>("cmpLongName");
                    string fldCurrentActivitySatus = reader.GetField<string>("fldCurrentActivitySatus");
                    string wlbName = reader.GetField<string>("wlbName");

                    DateTime wlbCompletionDate = Conversions.ParseDate(
                        reader.GetField<string>("wlbCompletionDate"), ConfigDataFormats.NPD_DATE_PATTERN);
                    string fldMainArea = reader.GetField<string>("fldMainArea");
                    string fldOwnerKind = reader.GetField<string>("fldOwnerKind");
                    string fldOwnerName = reader.GetField<string>("fldOwnerName");
                    string fldMainSupplyBase = reader.GetField<string>("fldMainSupplyBase");
                    int fldNpdidField = Conversions.ParseInt(reader.GetField("fldNpdidField"));
                    string fldFactPageUrl = reader.GetField<string>("fldFactPageUrl");
                    string fldFactMapUrl = reader.GetField<string>("fldFactMapUrl");

                    DateTime fldDateUpdated = Conversions.ParseDate(
                       reader.GetField<string>("fldDateUpdated"), ConfigDataFormats.NPD_DATE_PATTERN);
                    DateTime fldDateUpdatedMax = Conversions.ParseDate(
                       reader.GetField<string>("fldDateUpdatedMax"), ConfigDataFormats.NPD_DATE_PATTERN);
                    // The sync-date column is looked up as DatesyncNPD with a capital D, and
                    // lookups are case-sensitive under this configuration.
                    DateTime datesyncNPD = Conversions.ParseDate(reader.GetField<string>("DatesyncNPD"), ConfigDataFormats.NPD_DATE_PATTERN);

                    // FieldIoCsvFast passes the same fifteen values in the same order, so a change
                    // to this constructor affects both readers.
                    results.Add(new Field(fldName, cmpLongName, fldCurrentActivitySatus, wlbName,
                        wlbCompletionDate, fldMainArea, fldOwnerKind, fldOwnerName, fldMainSupplyBase, fldNpdidField,
                        fldFactPageUrl, fldFactMapUrl, fldDateUpdated, fldDateUpdatedMax, datesyncNPD));

                    line++;
                }
            }
            catch (DirectoryNotFoundException e)
            {
                Console.WriteLine("Error reading Field CSV file: " + e.Message);
            }
            catch (FileNotFoundException e)
            {
                Console.WriteLine("Error reading Field CSV file: " + e.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Error reading Field CSV file at line {0} : {1}", line, e.Message));
            }
            finally
            {
                // Disposing the reader in finally releases the file whether the loop ends normally
                // or through a caught exception.
                reader.Dispose();
            }

            return results;
        }

        public void Save(string destination, IList<IField> fields)
        {
            throw new System.NotImplementedException();
        }
    }
}
