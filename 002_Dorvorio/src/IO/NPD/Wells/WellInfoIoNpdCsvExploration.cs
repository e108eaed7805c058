/*
 * Reads comma-separated wellbore rows from a caller-supplied TextReader. Each row becomes a
 * WellInfo built from its name, latitude and longitude, then filled with descriptive, depth, date,
 * formation, UTM and link properties. Text flags become booleans by exact match against YES or
 * MOVABLE. Dates are parsed in day.month.year form and stored as short date strings, and numbers
 * go through Conversions.ParseDouble and ParseInt. A failure stops reading and is logged as a
 * Unity error, and the rows gathered so far are returned. The finally block disposes and closes
 * the caller's reader, so the caller cannot read from it again after Load.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Models.NPD.Wells;
using UnityEngine;

// Shared
using Dorvorio.Shared.Models.Internal.Utils;

namespace Dorvorio.IO.NPD.Wells
{
    /// <summary>
    /// Loads napped wellbore exploration data from the Norwegian Petroleum Directory site using CSV raw data.
    /// </summary>
    public class WellInfoIoNpdCsvExploration : IWellInfoIo
    {
        /// <summary>
        /// Read the wellbore data from a CSV reader an load it into a wellbaore list.
        /// </summary>
        /// <param name="reader">The CSV reader.</param>
        /// <returns>A wellbore list.</returns>
        public List<IWellInfo> Load(TextReader reader)
        {
            // Returned after a caught failure as well, holding only the wellbores read up to that
            // point.
            List<IWellInfo> results = new List<IWellInfo>();
            // configuration
            var csvConfiguration = new Configuration();
            // Comment lines are allowed, fields split on commas, and whitespace inside quoted
            // fields trimmed, the same settings the licence readers use.
            csvConfiguration.AllowComments = true;
            csvConfiguration.Delimiter = ",";
            csvConfiguration.TrimOptions = TrimOptions.InsideQuotes;
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            // Default date format for this csv
            var defaultFormat = "dd.MM.yyyy";
            try
            {
                // Built directly from the TextReader and the configuration; no row counter is kept
                // here, so an error cannot say which row failed.
                var csv = new CsvReader(reader, csvConfiguration);
                csv.Read();
                // The first Read plus ReadHeader make the named GetField lookups below possible;
                // without them no column name would resolve.
                csv.ReadHeader();
                while (csv.Read())
                {
                    string name = csv.GetField<string>("wlbWellboreName");
                    // Latitude comes from the north-south decimal-degree column and longitude from
                    // the east-west one; both are read before the object exists because WellInfo's
                    // constructor takes them with the name.
                    double latitude = Conversions.ParseDouble(csv.GetField<string>("wlbNsDecDeg"));
                    double longitude = Conversions.ParseDouble(csv.GetField<string>("wlbEwDesDeg"));
                    IWellInfo wellInfo = new WellInfo(name, latitude, longitude);
                    wellInfo.WellName = csv.GetField<string>("wlbWell");
                    wellInfo.DrillingOperator = csv.GetField<string>("wlbDrillingOperator");
                    wellInfo.ProductionLicense = csv.GetField<string>("wlbProductionLicence");
                    wellInfo.Purpose = csv.GetField<string>("wlbPurpose");
                    wellInfo.Status = csv.GetField<string>("wlbStatus");
                    wellInfo.Content = csv.GetField<string>("wlbContent");
                    wellInfo.WellType = csv.GetField<string>("wlbWellType");
                    string subSea = csv.GetField<string>("wlbSubSea");
                    // The comparison is exact and case-sensitive: only the text YES sets IsSubsea,
                    // while yes, NO, an empty field or null all give false, and calling Equals on
                    // the literal does not throw on null.
                    wellInfo.IsSubsea = "YES".Equals(subSea);
                    // Entry dates arrive as day.month.year, for example 25.12.1985, with
                    // DateTime.MaxValue passed as fallback. ToShortDateString then formats the
                    // result with the current culture's short date pattern, so the stored string's
                    // layout depends on the machine's culture.
                    System.DateTime date = Conversions.ParseDate(csv.GetField<string>("wlbEntryDate"),
                        defaultFormat, System.DateTime.MaxValue);
                    wellInfo.EntryDate = date.ToShortDateString();
                    System.DateTime compDate = Conversions.ParseDate(csv.GetField<string>("wlbCompletionDate"),
                        defaultFormat, System.DateTime.MaxValue);
                    wellInfo.CompletionDate = compDate.ToShortDateString();
                    wellInfo.Field = csv.GetField<string>("wlbField");
                    wellInfo.DrillingPermit = csv.GetField<string>("wlbDrillPermit");
                    wellInfo.Discovery = csv.GetField<string>("wlbDiscovery");
                    string isDiscoveryWellbore = csv.GetField<string>("wlbDiscoveryWellbore");
                    wellInfo.IsDiscoveryWellbore = "YES".Equals(isDiscoveryWellbore);
                    wellInfo.BottomHoleTemperature =
                        Conversions.ParseDouble(csv.GetField<string>("wlbBottomHoleTemperature"));
                    wellInfo.SeismicLocation = csv.GetField<string>("wlbSeismicLocation");
                    wellInfo.MaxInclination = Conversions.ParseDouble(csv.GetField<string>("wlbMaxInclation"));
                    wellInfo.KbElevation = Conversions.ParseDouble(csv.GetField<string>("wlbKellyBushElevation"));
                    wellInfo.FinalVerticalDepth =
                        Conversions.ParseDouble(csv.GetField<string>("wlbFinalVerticalDepth"));
                    wellInfo.TotalDepth = Conversions.ParseDouble(csv.GetField<string>("wlbTotalDepth"));
                    wellInfo.WaterDepth = Conversions.ParseDouble(csv.GetField<string>("wlbWaterDepth"));
                    wellInfo.KickOffPoint = Conversions.ParseDouble(csv.GetField<string>("wlbKickOffPoint"));
                    wellInfo.AgeAtTd = csv.GetField<string>("wlbAgeAtTd");
                    wellInfo.FormationAtTd = csv.GetField<string>("wlbFormationAtTd");
                    wellInfo.MainArea = csv.GetField<string>("wlbMainArea");
                    wellInfo.DrillingFacility = csv.GetField<string>("wlbDrillingFacility");
                    wellInfo.TypeOfDrillingFacility = csv.GetField<string>("wlbFacilityTypeDrilling");
                    string movable = csv.GetField<string>("wlbDrillingFacilityFixedOrMoveable");
                    // Only the exact text MOVABLE marks the facility movable; any other value or
                    // spelling gives false.
                    wellInfo.IsDrillingFacilityMovable = "MOVABLE".Equals(movable);
                    string multilateral = csv.GetField<string>("wlbMultilateral");
                    wellInfo.IsMultilateral = "YES".Equals(multilateral);
                    wellInfo.EntryYear = Conversions.ParseInt(csv.GetField<string>("wlbEntryYear"));
                    wellInfo.CompletionYear = Conversions.ParseInt(csv.GetField<string>("wlbCompletionYear"));
                    wellInfo.PlotSymbol = Conversions.ParseInt(csv.GetField<string>("wlbPlotSymbol"));
                    wellInfo.FormationAtHc1 = csv.GetField<string>("wlbFormationWithHc1");
                    wellInfo.AgeOfFormationWithHc1 = csv.GetField<string>("wlbAgeWithHc1");
                    wellInfo.FormationAtHc2 = csv.GetField<string>("wlbFormationWithHc2");
                    wellInfo.AgeOfFormationWithHc2 = csv.GetField<string>("wlbAgeWithHc2");
                    wellInfo.FormationAtHc3 = csv.GetField<string>("wlbFormationWithHc3");
                    wellInfo.AgeOfFormationWithHc3 = csv.GetField<string>("wlbAgeWithHc3");
                    wellInfo.GeodeticDatum = csv.GetField<string>("wlbGeodeticDatum");
                    // UtmYNs takes the north-south UTM value and UtmXEw the east-west one, so Y
                    // holds the northing and X the easting.
                    wellInfo.UtmYNs = Conversions.ParseDouble(csv.GetField<string>("wlbNsUtm"));
                    wellInfo.UtmXEw = Conversions.ParseDouble(csv.GetField<string>("wlbEwUtm"));
                    wellInfo.UtmZone = Conversions.ParseInt(csv.GetField<string>("wlbUtmZone"));
                    wellInfo.FactUrl = csv.GetField<string>("wlbFactPageUrl");
                    wellInfo.MapUrl = csv.GetField<string>("wlbFactMapUrl");
                    wellInfo.IdWellbore = Conversions.ParseInt(csv.GetField<string>("wlbNpdidWellbore"));
                    // The sync date is kept as raw text rather than parsed like the entry and
                    // completion dates.
                    wellInfo.Date_Uploaded = csv.GetField<string>("datesyncNPD");
                    results.Add(wellInfo);
                }
            }
            catch (System.Exception e)
            {
                // Any failure, including a missing column, ends the loop at that row; the message
                // has no row number and the list built so far is still returned.
                Debug.LogError("Error reading CSV file: " + e.Message);
            }
            finally
            {
                // Runs on success and failure alike, so the caller-supplied reader is always
                // disposed here and must not be reused after Load.
                reader.Dispose();
                reader.Close();
            }

            return results;
        }
    }
}
