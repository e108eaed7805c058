/*
 * Reads a comma-separated licensee table from a UTF-8 file path and turns each row whose
 * prlLicenseeDateValidTo field is blank into an ILicenceLicensee. Rows with any text in that field
 * are dropped. The header row is read first so that every later GetField call can find its column
 * by name. Dates go through Conversions.ParseDate with the shared NPD pattern and
 * Licence.DATE_NOT_SPECIFIED as fallback, and the two interest figures go through
 * Conversions.ParseDouble. Exceptions raised inside the reading loop are written to the console,
 * and the licensees gathered up to that point are returned instead of the exception.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.IO.Config;
using Dorvorio.IO.NPD.Licences;
using Dorvorio.IO.utils;
using Dorvorio.Models.NPD.Licences;
using Dorvorio.Shared.Models.Internal.Utils;

using UnityEngine;

namespace Dorvorio.IO.NPD.Licences
{
    /// <summary>
    /// Loads licences licensee data from the Norwegian Petroleum Directory site using CSV raw data.
    /// </summary>
    public class CurrentLicenceLicenseeIoCsv : ILicenceLicenceeIo
    {
        /// <summary>
        /// Read the licences licensee CSV file and load them.
        /// </summary>
        /// <param name="source">Path to the source CSV files.</param>
        /// <returns>A list of licences licensees</returns>
        public IList<ILicenceLicensee> Load(string source)
        {
            // Filled row by row and returned even when reading stops early, so a failure part-way
            // through yields a shorter list rather than none.
            var licenceLicensees = new List<ILicenceLicensee>();
            var configuration = new Configuration
            {
                AllowComments = true,
                Delimiter = ",",
                TrimOptions = TrimOptions.InsideQuotes
            };

            // record count in case of error to help debug
            int rowCount = 1;
            using CsvReader csv = new CsvReader(new CsvParser(new StreamReader(source, System.Text.Encoding.UTF8), configuration));
            // rowCount starts at 1 and grows by one for every data row, kept or skipped, so the
            // error message gives the 1-based position of the failing data row: if rows one and
            // two finish and row three throws, it reports 3.
            try
            {
                // read header 1
                csv.Read();
                // Must come right after the first Read, because every named GetField lookup below
                // resolves against this header.
                csv.ReadHeader();

                // records
                while (csv.Read())
                {
                    string extractedOn = csv.GetField<string>("prlLicenseeDateValidTo");
                    // Any text in the valid-to field sends the row to the next iteration, still
                    // counted in rowCount; only rows where the field fails this check go on to
                    // become licensees.
                    if (!extractedOn.IsNullOrWhiteSpace())
                    {
                        ++rowCount;
                        continue;
                    }

                    // Reuses the valid-to text that the check above let through and passes it,
                    // with DATE_NOT_SPECIFIED as fallback, as the licensee's extract-on date.
                    var licenseeExtractOn = Conversions.ParseDate(extractedOn,
                        ConfigDataFormats.NPD_DATE_PATTERN, Licence.DATE_NOT_SPECIFIED);

                    var licenceShortName = csv.GetField<string>("prlName");
                    var dateLicenceValidFrom = Conversions.ParseDate(csv.GetField<string>("prlLicenseeDateValidFrom"),
                        ConfigDataFormats.NPD_DATE_PATTERN, Licence.DATE_NOT_SPECIFIED);
                    var corporationLongName = csv.GetField<string>("cmpLongName");
                    // Both interest columns are parsed from their text form with
                    // Conversions.ParseDouble, without any fallback argument.
                    var participationInterest = Conversions.ParseDouble(csv.GetField<string>("prlLicenseeInterest"));
                    var participationInterestSdBa = Conversions.ParseDouble(csv.GetField<string>("prlLicenseeSdfi"));
                    var operatorValidFrom = Conversions.ParseDate(csv.GetField<string>("prlOperDateValidFrom"),
                        ConfigDataFormats.NPD_DATE_PATTERN, Licence.DATE_NOT_SPECIFIED);
                    var operatorValidTo = Conversions.ParseDate(csv.GetField<string>("prlOperDateValidTo"),
                        ConfigDataFormats.NPD_DATE_PATTERN, Licence.DATE_NOT_SPECIFIED);
                    var dateUpdated = Conversions.ParseDate(csv.GetField<string>("prlLicenseeDateUpdated"),
                        ConfigDataFormats.NPD_DATE_PATTERN, Licence.DATE_NOT_SPECIFIED);
                    var dateUploaded = Conversions.ParseDate(csv.GetField<string>("DatesyncNPD"),
                        ConfigDataFormats.NPD_DATE_PATTERN, Licence.DATE_NOT_SPECIFIED);

                    // Argument order matters here: the licence valid-from date comes second and
                    // the extract-on date third, both ahead of the company name.
                    ILicenceLicensee licensee = new LicenceLicensee(licenceShortName, dateLicenceValidFrom,
                        licenseeExtractOn,
                        corporationLongName, participationInterest, participationInterestSdBa, operatorValidFrom,
                        operatorValidTo, dateUpdated, dateUploaded);
                    licenceLicensees.Add(licensee);
                    ++rowCount;
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                Console.WriteLine($"Error reading License CSV file: {ex.Message}");
            }
            catch (FileNotFoundException ex)
            {
                Console.WriteLine($"Error reading License CSV file: {ex.Message}");
            }
            catch (Exception e)
            {
                // Missing columns or unreadable fields end up here with the running rowCount;
                // after any catch the method falls through and returns the partial list.
                Console.WriteLine($"Error reading License CSV file at line {rowCount} : {e.Message}");
            }

            return licenceLicensees;
        }
    }
}
