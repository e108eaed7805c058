/*
 * Reads a UTF-8 licence-area CSV from a path and builds an ILicenceArea for each row whose active
 * flag and status agree. The area's polygons are parsed from a WKT geometry column. A row passes
 * only when prlActive is "Y" with prlStatus "ACTIVE", or "N" with "INACTIVE". Rows with an empty
 * geometry string are skipped. Dates are parsed with a local yyyy-MM-dd pattern and
 * DATE_NOT_SPECIFIED as fallback, and the numeric ids with Conversions.ParseInt. Failures are
 * logged both as Unity warnings and to standard output, and whatever areas were built before the
 * failure are returned.
 */
using System.Collections.Generic;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.IO.NPD.Licences;
using Dorvorio.IO.WKT;
using Dorvorio.Models.NPD.Licences;
using UnityEngine;
using Dorvorio.Shared.Models.Internal.Utils;

namespace Dorvorio.IO.NPD.Licences
{
    /// <summary>
    /// Loads product licence area data from the Norwegian Petroleum Directory site using CSV raw data.
    /// </summary>
    public class LicenceAreaIoCsv : ILicenceAreaIo
    {
        /// <summary>
        /// Read a licence CSV file and load them.
        /// </summary>
        /// <param name="source">Path to the source CSV files.</param>
        /// <returns>A list of licences.</returns>
        public IList<ILicenceArea> Load(string source)
        {
            // Returned as it stands after any caught error, so it may hold only the areas built
            // before the failure.
            var licenceAreas = new List<ILicenceArea>();
            // "MM" in a .NET custom format is month; "mm" would be minutes.
            var dateFormat = "yyyy-MM-dd";
            var configuration = new Configuration
            {
                AllowComments = true,
                Delimiter = ",",
                TrimOptions = TrimOptions.InsideQuotes
            };
           
            // record count in case of error to help debug
            int rowCount = 1;
            using CsvReader csv = new CsvReader(new CsvParser(new StreamReader(source, System.Text.Encoding.UTF8), configuration));
            // rowCount starts at 1 and is advanced on every path through the loop (kept, no
            // geometry, or filtered out), so an error reports the 1-based data row that failed.
            try
            {
                // read header 1
                csv.Read();
                // The header must be read before the loop because every field below is fetched by
                // column name.
                csv.ReadHeader();

                // Haven't saved the month licences because it's correspond two three or four licences depending to open or closed status.
                while (csv.Read())
                {
                    // Both values are read once before the filter, so the filter and the later
                    // StatusCurrentArea and Status assignments see the same text.
                    var activeState = csv.GetField<string>("prlActive");
                    var status = csv.GetField<string>("prlStatus");
                    // Both comparisons are exact and case-sensitive. Y with ACTIVE or N with
                    // INACTIVE passes. A mismatched pair such as Y with INACTIVE, or a lowercase
                    // y, falls to the else branch and is only counted.
                    if (("Y".Equals(activeState) && "ACTIVE".Equals(status)) || 
                        ("N".Equals(activeState) && "INACTIVE".Equals(status)))
                    {
                        var name = csv.GetField<string>("prlName");
                        var wellKt = csv.GetField<string>("prlAreaGeometryWKT");

                        // A row whose geometry text is empty is dropped before WktParser is
                        // called, and is still counted so rowCount stays in step with the data
                        // rows.
                        if (wellKt.Equals(""))
                        {
                            ++rowCount;
                            continue;
                        }

                        // The WKT text becomes the polygon collection that the LicenceArea
                        // constructor takes along with the licence name; every other attribute is
                        // set afterwards through properties.
                        var polygons = WktParser.ParseData(wellKt);
                        ILicenceArea licenceArea = new LicenceArea(name, polygons);
                        // Each date here uses the local yyyy-MM-dd pattern rather than the shared
                        // NPD pattern, so text such as 2005-03-18 is the expected shape, with
                        // DATE_NOT_SPECIFIED passed as fallback.
                        licenceArea.DateGranted = Conversions.ParseDate(csv.GetField<string>("prlDateGranted"),
                            dateFormat, Licence.DATE_NOT_SPECIFIED);
                        licenceArea.DateInitialPeriodExpires =
                            Conversions.ParseDate(csv.GetField<string>("prlDateInitialPeriodExpires"), dateFormat,
                                Licence.DATE_NOT_SPECIFIED);

                        licenceArea.DateLastChanged =
                            Conversions.ParseDate(csv.GetField<string>("prlDateLastChanged"), dateFormat,
                                Licence.DATE_NOT_SPECIFIED);
                        licenceArea.DateUpdated = Conversions.ParseDate(csv.GetField<string>("prlDateUpdated"),
                            dateFormat, Licence.DATE_NOT_SPECIFIED);
                        licenceArea.DateValidTo = Conversions.ParseDate(csv.GetField<string>("prlDateValidTo"),
                            dateFormat, Licence.DATE_NOT_SPECIFIED);
                        licenceArea.InitialPeriod = csv.GetField<string>("prlInitialPeriod");
                        licenceArea.MainArea = csv.GetField<string>("prlMainArea");
                        licenceArea.OriginalArea = csv.GetField<string>("prlOriginalArea");
                        licenceArea.PhaseCurrent = csv.GetField<string>("prlPhaseCurrent");

                        // StatusCurrentArea receives the prlActive flag rather than a status word,
                        // so for every kept row it holds Y or N.
                        licenceArea.StatusCurrentArea = activeState;
                        licenceArea.Status = status;

                        licenceArea.Stratigraphical = csv.GetField<string>("prlStratigraphical");
                        // The last operator's id and long name are taken from the company columns
                        // cmpNpdidCompany and cmpLongName.
                        licenceArea.LastOperatorId = Conversions.ParseInt(csv.GetField<string>("cmpNpdidCompany"));
                        licenceArea.LastOperatorNameLong = csv.GetField<string>("cmpLongName");
                        licenceArea.IcaLicencingActivityId =
                            Conversions.ParseInt(csv.GetField<string>("lcaNpdidLicensingActivity"));
                        licenceArea.LicensingActivityName = csv.GetField<string>("prlLicensingActivityName");
                        licenceArea.ProductionLicenceId =
                            Conversions.ParseInt(csv.GetField<string>("prlNpdidLicence"));
                        licenceAreas.Add(licenceArea);
                        ++rowCount;
                    }
                    else
                    {
                        // Filtered-out rows still advance rowCount, so later error messages point
                        // at the right data row.
                        ++rowCount;
                    }
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                Debug.LogWarning($"Error reading License Area CSV file: {ex.Message}");
                System.Console.WriteLine($"Error reading License area CSV file: {ex.Message}");
            }
            catch (FileNotFoundException ex)
            {
                Debug.LogWarning($"Error reading License Area CSV file: {ex.Message}");
                System.Console.WriteLine($"Error reading License area CSV file: {ex.Message}");
            }
            catch (System.Exception e)
            {
                // Missing columns, WKT parse errors and similar failures land here with the row
                // position; every catch logs to both Unity and standard output and then falls
                // through to return the partial list.
                Debug.LogWarning(
                    $"Error reading License Area CSV file at line {rowCount} : {e.Message}");

                System.Console.WriteLine(
                    $"Error reading License area CSV file at line {rowCount} : {e.Message}");
            }

            return licenceAreas;
        }
    }
}
