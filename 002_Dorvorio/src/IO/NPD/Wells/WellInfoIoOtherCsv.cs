/*
 * Reads a reduced set of wellbore columns from a caller-supplied comma-separated TextReader and
 * builds one WellInfo per row. It uses the same column names as the exploration loader but sets no
 * boolean flags, formations, links or inclination. Entry and completion dates are parsed as
 * day.month.year with DateTime.MaxValue passed as fallback, then stored as culture-formatted short
 * date strings. A row counter lets an error name the failing data row. After an error, reading
 * stops, the error goes to the Unity log and the rows built so far are returned. The caller's
 * reader is disposed in the finally block.
 */
using System.Collections.Generic;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Models.NPD.Wells;
using UnityEngine;

using Dorvorio.Shared.Models.Internal.Utils;

namespace Dorvorio.IO.NPD.Wells
{
    /// <summary>
    /// Loads napped wellbore data from the Norwegian Petroleum Directory site using other CSV type.
    /// </summary>
    public class WellInfoIoOtherCsv : IWellInfoIo
    {
        /// <summary>
        /// Read the wellbore data from a CSV reader an load it into a wellbaore list.
        /// </summary>
        /// <param name="reader">The CSV reader.</param>
        /// <returns>A wellbore list.</returns>
        public List<IWellInfo> Load(TextReader reader)
        {
            // Returned even after a caught failure, so it can hold fewer rows than the input.
            List<IWellInfo> results = new List<IWellInfo>();
            // configuration
            var csvConfiguration = new Configuration();
            csvConfiguration.AllowComments = true;
            csvConfiguration.Delimiter = ",";
            csvConfiguration.TrimOptions = TrimOptions.InsideQuotes;
            int row = 1;
            try
            {
                // Unlike the exploration loader, the reader is first wrapped in a CsvParser, and
                // the configuration is handed to that parser.
                var csv = new CsvReader(new CsvParser(reader, csvConfiguration));
                csv.Read();
                // Reading the header first is what lets every GetField call below look its column
                // up by name.
                csv.ReadHeader();
                while (csv.Read())
                {
                    string name = csv.GetField<string>("wlbWellboreName");
                    double latitude = Conversions.ParseDouble(csv.GetField<string>("wlbNsDecDeg"));
                    double longitude = Conversions.ParseDouble(csv.GetField<string>("wlbEwDesDeg"));
                    // Name, latitude and longitude go into the constructor; every later value is
                    // assigned through properties on the interface.
                    IWellInfo wellInfo = new WellInfo(name, latitude, longitude);
                    wellInfo.WellName = csv.GetField<string>("wlbWell");
                    wellInfo.DrillingOperator = csv.GetField<string>("wlbDrillingOperator");
                    wellInfo.ProductionLicense = csv.GetField<string>("wlbProductionLicence");
                    wellInfo.Purpose = csv.GetField<string>("wlbPurpose");
                    wellInfo.WellType = csv.GetField<string>("wlbWellType");
  
                    // "MM" in a .NET custom format means month, so this pattern reads the month
                    // field.
                    System.DateTime date = Conversions.ParseDate(csv.GetField<string>("wlbEntryDate"),
                        "dd.MM.yyyy", System.DateTime.MaxValue);
                    // Text such as 03.07.1990 matches the pattern. The parsed value is stored with
                    // ToShortDateString, so its layout follows the current culture.
                    wellInfo.EntryDate = date.ToShortDateString();
                    System.DateTime compDate = Conversions.ParseDate(csv.GetField<string>("wlbCompletionDate"),
                        "dd.MM.yyyy", System.DateTime.MaxValue);
                    wellInfo.CompletionDate = compDate.ToShortDateString();
                    wellInfo.DrillingPermit = csv.GetField<string>("wlbDrillPermit");
                    wellInfo.KbElevation = Conversions.ParseDouble(csv.GetField<string>("wlbKellyBushElevation"));
                    
                    wellInfo.TotalDepth = Conversions.ParseDouble(csv.GetField<string>("wlbTotalDepth"));
                    wellInfo.WaterDepth = Conversions.ParseDouble(csv.GetField<string>("wlbWaterDepth"));
                    wellInfo.MainArea = csv.GetField<string>("wlbMainArea");
                    wellInfo.DrillingFacility = csv.GetField<string>("wlbDrillingFacility");
                    wellInfo.SeismicLocation = csv.GetField<string>("wlbSeismicLocation");
                    wellInfo.EntryYear = Conversions.ParseInt(csv.GetField<string>("wlbEntryYear"));
                    wellInfo.CompletionYear = Conversions.ParseInt(csv.GetField<string>("wlbCompletionYear"));
                    
                    wellInfo.GeodeticDatum = csv.GetField<string>("wlbGeodeticDatum");
                    // The north-south UTM value fills UtmYNs and the east-west one UtmXEw, so Y is
                    // northing and X easting.
                    wellInfo.UtmYNs = Conversions.ParseDouble(csv.GetField<string>("wlbNsUtm"));
                    wellInfo.UtmXEw = Conversions.ParseDouble(csv.GetField<string>("wlbEwUtm"));

                    wellInfo.UtmZone = Conversions.ParseInt(csv.GetField<string>("wlbUtmZone"));
                    wellInfo.IdWellbore = Conversions.ParseInt(csv.GetField<string>("wlbNpdidWellbore"));
                    // Kept as the raw column text; no date parsing is applied to the sync date.
                    wellInfo.Date_Uploaded = csv.GetField<string>("datesyncNPD");

                    results.Add(wellInfo);
                    
                    // Placed after Add, so row moves on only once a wellbore is fully read and
                    // stored.
                    ++row;
                }
            }
            catch (System.Exception e)
            {
                // A missing column or unreadable value stops the loop at the reported row; the
                // partial list is still returned below.
                Debug.LogError($"Error reading CSV file at line {row} : {e.Message}");
            }
            finally
            {
                // Runs whether reading succeeded or not, so the caller's reader is always released
                // here and cannot be read again.
                reader.Dispose();
                reader.Close();
            }

            return results;
        }
    }
}
