/*
 * Reads an exploration-wellbore CSV from a caller's TextReader and returns one IWellInfo per data
 * row. Each row builds a WellInfo from the wellbore name and decimal-degree coordinates, then
 * fills the other properties column by column. These include temperature, inclination, formation
 * and age at total depth, and three numbered hydrocarbon formations with their ages. Dates use the
 * "yyyy-MM-dd" pattern and are stored as short date strings in the current culture. CsvHelper's
 * default handling of missing columns is kept, so every requested column must exist in the header.
 * Any failure is logged without a row number, the wells read so far are returned, and the reader
 * is always disposed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Models.NPD.Wells;
using Dorvorio.IO.NPD.Wells;
using Dorvorio.Shared.Models.Internal.Utils;

namespace Dorvorio.IO.NOD.Wells{
    public class WellInfoIoNpdCsvExploration : IWellInfoIo
    {
        /*
         * Sample header row and data:
         * "wlbWellboreName","wlbWell","wlbDrillingOperator","wlbProductionLicence","wlbPurpose","wlbStatus","wlbContent","wlbWellType","wlbEntryDate","wlbCompletionDate","wlbField","wlbDrillPermit","wlbDiscovery","wlbDiscoveryWellbore","wlbEntryYear","wlbCompletionYear","wlbPlotSymbol","wlbGeodeticDatum","wlbNsUtm","wlbEwUtm","wlbUtmZone","wlbFactPageUrl","wlbFactMapUrl","wlbNpdidWellbore","DatesyncNPD"
         * 24/6-1,1/3-1,STATOIL PETROLEUM AS,204,WILDCAT,COMPLETED,GAS/CONDENSATE,EXPLORATION,1971-08-02,1971-09-26,ALBUSKJELL,85,NO,NO,1971,1971,4,ED50,6459530.16,384886.69,31,https://factpages.npd.no/en/wellbore/PageView/Exploration/All/1679,https://factmaps.npd.no/factmaps/basic2/?run=Exploration%20wells&legend=Exploration%20wells$String1|Wells|El,263,2023-02-05T02:26:26.8858126+01:00
         */
        public List<IWellInfo> Load(TextReader reader)
        {
            var wells = new List<IWellInfo>();
            // Unlike the development reader, MissingFieldFound keeps its default, which throws
            // when GetField names a column the header lacks. Because every row asks for the same
            // columns, such a header makes the first data row fail, and the catch below then
            // returns an empty list.
            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture) {AllowComments = true, Delimiter = ",", TrimOptions = TrimOptions.InsideQuotes};
            // This pattern matches the sample data, where "1971-08-02" is 2 August 1971.
            string dateFormat = "yyyy-MM-dd";

            try {
                // This CsvReader constructor builds its own parser from the reader and config,
                // which gives the same result as wrapping a CsvParser as the other readers do.
                CsvReader csv = new CsvReader(reader, csvConfig);
                    // The header row is consumed first; without ReadHeader, the name-based
                    // GetField calls have nothing to look up.
                    csv.Read();
                    csv.ReadHeader();
                    while (csv.Read()) {
                        
                        string wlbWellboreName = csv.GetField<string>("wlbWellboreName");
                        double wlbNsDecDeg = Conversions.ParseDouble(csv.GetField<string>("wlbNsDecDeg"));
                        double wlbEwDesDeg = Conversions.ParseDouble(csv.GetField<string>("wlbEwDesDeg"));
                        // The three constructor arguments are read first because WellInfo needs
                        // them at creation, and everything else is set on the object afterwards.
                        IWellInfo well = new WellInfo(wlbWellboreName, wlbNsDecDeg, wlbEwDesDeg);
                        
                        well.WellName = csv.GetField<string>("wlbWell");                             //wlbWell
                        well.DrillingOperator = csv.GetField<string>("wlbDrillingOperator");         //wlbDrillingOperator
                        well.ProductionLicense = csv.GetField<string>("wlbProductionLicence");       //wlbProductionLicence
                        well.Purpose = csv.GetField<string>("wlbPurpose");                           //wlbPurpose
                        well.Status = csv.GetField<string>("wlbStatus");                             //wlbStatus
                        well.Content = csv.GetField<string>("wlbContent");                           //wlbContent
                        well.WellType = csv.GetField<string>("wlbWellType");                         //wlbWellType
                        string wlbSubSea = csv.GetField<string>("wlbSubSea");
                        // "YES" must match exactly and case-sensitively, and anything else gives
                        // false. The discovery-wellbore and multilateral flags follow the same
                        // rule.
                        well.IsSubsea = "YES".Equals(wlbSubSea);                                    //wlbSubSea
                        DateTime wlbEntryDate = Conversions.ParseDate(csv.GetField<string>("wlbEntryDate"), dateFormat, DateTime.MaxValue);
                        // ToShortDateString uses the current culture, so the same row yields
                        // "8/2/1971" under en-US and "02.08.1971" under nb-NO. Code that compares
                        // these strings must run under a known culture.
                        well.EntryDate = wlbEntryDate.ToShortDateString();                          //wlbEntryDate
                        DateTime wlbCompletionDate = Conversions.ParseDate(csv.GetField<string>("wlbCompletionDate"), dateFormat, DateTime.MaxValue);
                        well.CompletionDate = wlbCompletionDate.ToShortDateString();                //wlbCompletionDate
                        well.Field = csv.GetField<string>("wlbField");                               //wlbField
                        well.DrillingPermit = csv.GetField<string>("wlbDrillPermit");                //wlbDrillPermit
                        well.Discovery = csv.GetField<string>("wlbDiscovery");                       //wlbDiscovery
                        string wlbDiscoveryWellbore = csv.GetField<string>("wlbDiscoveryWellbore");
                        well.IsDiscoveryWellbore = "YES".Equals(wlbDiscoveryWellbore);              //wlbDiscoveryWellbore
                        well.BottomHoleTemperature = Conversions.ParseDouble(csv.GetField<string>("wlbBottomHoleTemperature"));      //wlbBottomHoleTemperature
                        well.SeismicLocation = csv.GetField<string>("wlbSeismicLocation");                                          //wlbSeismicLocation
                        // GetField matches header names exactly, so this key must be spelled as
                        // the file's column is for the lookup to succeed.
                        well.MaxInclination = Conversions.ParseDouble(csv.GetField<string>("wlbMaxInclation"));                     //wlbMaxInclation
                        well.KbElevation = Conversions.ParseDouble(csv.GetField<string>("wlbKellyBushElevation"));                  //wlbKellyBushElevation
                        well.FinalVerticalDepth = Conversions.ParseDouble(csv.GetField<string>("wlbFinalVerticalDepth"));           //wlbFinalVerticalDepth
                        well.TotalDepth = Conversions.ParseDouble(csv.GetField<string>("wlbTotalDepth"));                           //wlbTotalDepth
                        well.WaterDepth = Conversions.ParseDouble(csv.GetField<string>("wlbWaterDepth"));                           //wlbWaterDepth
                        well.KickOffPoint = Conversions.ParseDouble(csv.GetField<string>("wlbKickOffPoint"));                       //wlbKickOffPoint
                        well.AgeAtTd = csv.GetField<string>("wlbAgeAtTd");                                                      //wlbAgeAtTd
                        well.FormationAtTd = csv.GetField<string>("wlbFormationAtTd");                                          //wlbFormationAtTd
                        well.MainArea = csv.GetField<string>("wlbMainArea");                                                    //wlbMainArea
                        well.DrillingFacility = csv.GetField<string>("wlbDrillingFacility");                                    //wlbDrillingFacility
                        well.TypeOfDrillingFacility = csv.GetField<string>("wlbFacilityTypeDrilling");                          //wlbFacilityTypeDrilling
                        string wlbDrillingFacilityFixedOrMoveable = csv.GetField<string>("wlbDrillingFacilityFixedOrMoveable");
                        // Only the exact value "MOVABLE" counts as movable; any other value gives
                        // false.
                        well.IsDrillingFacilityMovable = "MOVABLE".Equals(wlbDrillingFacilityFixedOrMoveable);                //wlbDrillingFacilityFixedOrMoveable
                        string wlbMultilateral = csv.GetField<string>("wlbMultilateral");
                        well.IsMultilateral = "YES".Equals(wlbMultilateral);                                                    //wlbMultilateral
                        well.EntryYear = Conversions.ParseInt(csv.GetField<string>("wlbEntryYear"));                           //wlbEntryYear
                        well.CompletionYear = Conversions.ParseInt(csv.GetField<string>("wlbCompletionYear"));                 //wlbCompletionYear
                        well.PlotSymbol = Conversions.ParseInt(csv.GetField<string>("wlbPlotSymbol"));                          //wlbPlotSymbol
                        // The three formation and age pairs come from columns numbered 1 to 3. An
                        // empty field gives an empty string rather than an error.
                        well.FormationAtHc1 = csv.GetField<string>("wlbFormationWithHc1");                                      //wlbFormationWithHc1
                        well.AgeOfFormationWithHc1 = csv.GetField<string>("wlbAgeWithHc1");                                     //wlbAgeWithHc1
                        well.FormationAtHc2 = csv.GetField<string>("wlbFormationWithHc2");                                      //wlbFormationWithHc2
                        well.AgeOfFormationWithHc2 = csv.GetField<string>("wlbAgeWithHc2");                                     //wlbAgeWithHc2
                        well.FormationAtHc3 = csv.GetField<string>("wlbFormationWithHc3");                                      //wlbFormationWithHc3
                        well.AgeOfFormationWithHc3 = csv.GetField<string>("wlbAgeWithHc3");                                     //wlbAgeWithHc3
                        well.GeodeticDatum = csv.GetField<string>("wlbGeodeticDatum");                                          //wlbGeodeticDatum
                        well.UtmYNs = Conversions.ParseDouble(csv.GetField<string>("wlbNsUtm"));                                //wlbNsUtm
                        well.UtmXEw = Conversions.ParseDouble(csv.GetField<string>("wlbEwUtm"));                                //wlbEwUtm
                        well.UtmZone = Conversions.ParseInt(csv.GetField<string>("wlbUtmZone"));                                //wlbUtmZone
                        well.FactUrl = csv.GetField<string>("wlbFactPageUrl");                                                  //wlbFactPageUrl
                        well.MapUrl = csv.GetField<string>("wlbFactMapUrl");                                                    //wlbFactMapUrl
                        well.IdWellbore = Conversions.ParseInt(csv.GetField<string>("wlbNpdidWellbore"));                       //wlbNpdidWellbore
                        // Kept as raw text with no date parsing, for example
                        // "2023-02-05T02:26:26.8858126+01:00" from the sample row.
                        well.Date_Uploaded = csv.GetField<string>("DatesyncNPD");                                               //DatesyncNPD
                        
                        wells.Add(well);
                    }
            }
            catch (Exception ex) {
                // The message carries no row number because this reader keeps no counter. The loop
                // stops at the first failure, and the wells already added are returned.
                Debug.LogError("Error reading CSV file: " + ex.Message);
            } // Ignore errors
            finally {
                // Disposing the caller's reader in finally closes it even after a failure, so it
                // cannot be reused.
                reader.Dispose();
                reader.Close();
            }

            return wells;
        }
    }
}
