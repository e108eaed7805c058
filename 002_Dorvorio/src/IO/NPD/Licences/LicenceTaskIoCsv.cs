/*
 * Reads licence task records from a UTF-8 CSV file into LicenceTask objects. Once the header is
 * read, each row supplies text columns, a task id through Conversions.ParseInt and four dates
 * parsed with the shared NPD date pattern. All of these are handed to the LicenceTask constructor.
 * Parsing errors are logged through Debug.Log with the failing row number, and the tasks read up
 * to that point are returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Models.NPD.Licences;
using Dorvorio.Shared.Models.Internal.Utils;
using Dorvorio.IO.Config;

namespace Dorvorio.IO.NPD.Licences
{
    public class LicenceTaskIoCsv : ILicenceTaskIo
    {
        public IList<ILicenceTask> Load(string source)
        {
            IList<ILicenceTask> results = new List<ILicenceTask>();

            // Comment lines are skipped and fields are trimmed; the first row is read explicitly
            // as the header below.
            var config = new Configuration();
            config.AllowComments = true;
            config.Delimiter = ",";
            config.TrimOptions = TrimOptions.Trim;
            // This reader decodes UTF-8 and is created before the try, so a missing file or folder
            // throws to the caller rather than being logged. The using declaration disposes the
            // reader when Load returns.
            using var reader = new CsvReader(new CsvParser(new StreamReader(source, System.Text.Encoding.UTF8), config));
            // Data-row counter from 1, raised after each added row, so it names the failing row.
            var line = 1;

            try
            {
                reader.Read();
                reader.ReadHeader();
                while (reader.Read())
                {
                    string prlName = reader.GetField<string>("prlName");
                    string prlTaskName = reader.GetField<string>("prlTaskName");
                    int prlTaskID = Conversions.ParseInt(reader.GetField<string>("prlTaskID"), 0, null);
                    string prlTaskTypeEn = reader.GetField<string>("prlTaskTypeEn");
                    string prlTaskCategory = reader.GetField<string>("prlTaskCategory");
                    DateTime prlTaskExpiryDate = Conversions.ParseDate(reader.GetField<string>("prlTaskExpiryDate"), ConfigDataFormats.NPD_DATE_PATTERN);
                    string prlTaskStatusEn = reader.GetField<string>("prlTaskStatusEn");
                    string wlbName = reader.GetField<string>("wlbName");
                    DateTime prlDateValidTo = Conversions.ParseDate(reader.GetField<string>("prlDateValidTo"), ConfigDataFormats.NPD_DATE_PATTERN);
                    string prlLicensingActivityName = reader.GetField<string>("prlLicensingActivityName");
                    string cmpLongName = reader.GetField<string>("cmpLongName");
                    DateTime prlTaskDateUpdated = Conversions.ParseDate(reader.GetField<string>("prlTaskDateUpdated"), ConfigDataFormats.NPD_DATE_PATTERN);
                    // The sync column here is spelled datesyncNPD with a lower-case d, unlike the
                    // DatesyncNPD column read by the field readers; header lookups are
                    // case-sensitive.
                    DateTime datesyncNPD = Conversions.ParseDate(reader.GetField<string>("datesyncNPD"), ConfigDataFormats.NPD_DATE_PATTERN);

                    // Thirteen positional arguments in constructor order; adjacent strings or
                    // dates can be swapped without a compile error.
                    ILicenceTask task = new LicenceTask(prlName, prlTaskName, prlTaskID, prlTaskTypeEn, prlTaskCategory,
                        prlTaskExpiryDate, prlTaskStatusEn, wlbName, prlDateValidTo, prlLicensingActivityName, cmpLongName,
                        prlTaskDateUpdated, datesyncNPD);

                    results.Add(task);
                    line++;
                }
            }
            catch (DirectoryNotFoundException e)
            {
                Debug.Log("Error reading License Task CSV file: " + e.Message);
            }
            catch (FileNotFoundException e)
            {
                Debug.Log("Error reading License Task CSV file: " + e.Message);
            }
            catch (Exception e)
            {
                // Any exception during header or row parsing stops the loop here, and earlier
                // tasks stay in results.
                Debug.Log(string.Format("Error reading License Task CSV file at line {0} : {1}", line, e.Message));
            }

            return results;
        }

        public void Save(string destination, IList<ILicenceTask> licenceTasks)
        {
            throw new System.NotImplementedException();
        }

    }
}
