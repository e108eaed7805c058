/*
 * Reads a comma-separated export of field activity status history into a list of
 * FieldActivityStatus objects, one per data row. Load opens the file as ISO-8859-1 text and reads
 * the header so that later columns can be looked up by name. It then turns each row's text and
 * date columns into a model object. Any exception ends reading and is written to the console, and
 * the rows already parsed are still returned.
 */
namespace Dorvorio.IO.NPD.Fields
{
    using System;
    using Dorvorio.Models.NPD.Fields;
    using System.Collections.Generic;
    using System.Text;
    using CsvHelper;
    using CsvHelper.Configuration;
    using IO;
    using Shared.Models.Internal.Utils;
    using System.IO;

    public class FieldActivityStatusIoCsv : IFieldActivityStatusIo
    {
        public IList<IFieldActivityStatus> Load(string source)
        {
            var results = new List<IFieldActivityStatus>();

            // Comment lines in the file are skipped and whitespace around every field is trimmed,
            // so each GetField below sees already-trimmed text.
            Configuration config = new Configuration();
            config.AllowComments = true;
            config.Delimiter = ",";
            config.TrimOptions = TrimOptions.Trim;

            int line = 1;

            try
            {
                // Opening the file inside the try lets missing-file and missing-folder errors
                // reach the catch clauses below. The using declaration disposes the reader, and
                // with it the file, when the try block is left, including through an exception.
                using var reader = new CsvReader(new CsvParser(new StreamReader(source, Encoding.GetEncoding("iso-8859-1")), config));
                // The first Read loads the header row and ReadHeader records its names. Both must
                // run before the loop, or the name lookups in GetField cannot resolve columns.
                reader.Read();
                reader.ReadHeader();
                while(reader.Read())
                {
                    // Read
                    string fldName = reader.GetField<string>("fldName");
                    // All four date columns go through the same pattern from the shared
                    // data-format config.
                    DateTime fldStatusFromDate = Conversions.ParseDate(reader.GetField<string>("fldStatusFromDate"), Config.ConfigDataFormats.NPD_DATE_PATTERN);
                    DateTime fldStatusToDate = Conversions.ParseDate(reader.GetField<string>("fldStatusToDate"), Config.ConfigDataFormats.NPD_DATE_PATTERN);
                    string fldStatus = reader.GetField<string>("fldStatus");
                    DateTime fldStatusDateUpdated = Conversions.ParseDate(reader.GetField<string>("fldStatusDateUpdated"), Config.ConfigDataFormats.NPD_DATE_PATTERN);
                    DateTime datesyncNPD = Conversions.ParseDate(reader.GetField<string>("datesyncNPD"), Config.ConfigDataFormats.NPD_DATE_PATTERN);
                   
                    var activityStatus = new FieldActivityStatus(fldName, fldStatusFromDate, fldStatusToDate, fldStatus, fldStatusDateUpdated,
                        datesyncNPD);

                    results.Add(activityStatus);
                    line++;
                }
            }
            catch (DirectoryNotFoundException e)
            {
                Console.WriteLine(string.Format("Error reading FieldActivityStatus CSV file: {0}", e.Message));
            }
            catch (FileNotFoundException e)
            {
                Console.WriteLine(string.Format("Error reading FieldActivityStatus CSV file: {0}", e.Message));
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Error reading FieldActivityStatus CSV file at line {0} : {1}", line, e.Message));
            }

            // May be partial or empty when an exception was caught, so a short file and a failed
            // read look alike to the caller.
            return results;
        }

        public void Save(string destination, IList<IFieldActivityStatus> fieldActivityStatuses)
        {
            throw new System.NotImplementedException();
        }
    }
}
