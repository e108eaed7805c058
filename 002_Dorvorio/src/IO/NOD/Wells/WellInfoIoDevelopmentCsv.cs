/*
 * Turns a development-wellbore CSV from a caller's TextReader into IWellInfo objects, one per data
 * row. After the header is read, each row first builds a WellInfo from its wellbore name and two
 * decimal-degree coordinates, then copies the remaining columns onto properties. Text is copied as
 * read, numbers go through Conversions, flags are set by exact string match, and dates are parsed
 * with "dd.MM.yyyy" and then turned into short date strings. Missing columns are tolerated rather
 * than fatal. Any other exception stops the loop and is logged with a row counter, the wells read
 * so far are returned, and the reader is disposed in every case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Shared.Models.Internal.Utils;
using Dorvorio.IO.NPD.Wells;
using Dorvorio.Models.NPD.Wells;


namespace Dorvorio.IO.NOD.Wells{
    public class WellInfoIoDevelopmentCsv : IWellInfoIo
    {
        /*
         * Sample header row and data:
         * wlbEntryYear,wlbCompletionYear,wlbPlotSymbol,wlbGeodeticDatum,wlbNsUtm,wlbEwUtm,wlbUtmZone,wlbFactPageUrl,wlbFactMapUrl,wlbNpdidWellbore,DatesyncNPD
         * 1991, 1991, 1, ED50, 6311229.2018, 450739.1022, 32,,,5740,2023-02-05T02:26:26.8858126+01:00
         */
        public List<IWellInfo> Load(TextReader reader)
        {
            var wells = new List<IWellInfo>();
            // Setting MissingFieldFound to null turns off CsvHelper's missing-column exception.
            // GetField by a header name absent from the file, such as those beyond the sample
            // header above, then gives null for that field instead of ending the load.
            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture) 
            {
                AllowComments = true, 
                Delimiter = ",",
                TrimOptions = TrimOptions.InsideQuotes,
                MissingFieldFound = null
            };
            // Entry and completion dates are read with this day-first pattern, for example
            // "02.08.1971" for 2 August 1971.
            string dateFormat = "dd.MM.yyyy";
            // Starts at 1 for the header and rises only after a row is added, so a failure on the
            // second data row is reported as 2.
            int line_number = 1;
            
            try {
                CsvReader csv = new CsvReader(new CsvParser(reader, csvConfig));
                    // The header must be read before the loop so that GetField can find columns by
                    // name.
                    csv.Read();
                    csv.ReadHeader();
            
                    while (csv.Read()) {
                        
                        IWellInfo well;
                        
                        // WellInfo takes the name and the decimal-degree pair at construction; all
                        // other columns are set through properties afterwards.
                        string wlbWellboreName = csv.GetField<string>("wlbWellboreName");
                        double wlbNsDecDeg = Conversions.ParseDouble(csv.GetField<string>("wlbNsDecDeg"));
                        double wlbEwDesDeg = Conversions.ParseDouble(csv.GetField<string>("wlbEwDesDeg"));
                        well = new WellInfo(wlbWellboreName, wlbNsDecDeg, wlbEwDesDeg);
                        
                        well.WellName = csv.GetField<string>("wlbWell");                                 //wlbWell                               
                        well.DrillingOperator = csv.GetField<string>("wlbDrillingOperator");             //wlbDrillingOperator                          
                        well.ProductionLicense = csv.GetField<string>("wlbProductionLicence");           //wlbProductionLicence                            
                        well.Purpose = csv.GetField<string>("wlbPurpose");                               //wlbPurpose                     
                        well.Status = csv.GetField<string>("wlbStatus");                                 //wlbStatus                  
                        well.Content = csv.GetField<string>("wlbContent");                               //wlbContent                  
                        well.WellType = csv.GetField<string>("wlbWellType");                             //wlbWellType                    
                        string wlbSubSea = csv.GetField<string>("wlbSubSea");
                        // Only the exact, case-sensitive text "YES" sets the flag; "yes", a blank
                        // field or a null from a missing column all give false. The
                        // discovery-wellbore and multilateral flags below follow the same rule.
                        well.IsSubsea = "YES".Equals(wlbSubSea);                                        //wlbSubSea
                        DateTime wlbEntryDate = Conversions.ParseDate(csv.GetField<string>("wlbEntryDate"), dateFormat, DateTime.MaxValue);
                        // ToShortDateString formats with the thread's current culture, so the
                        // stored string depends on where the code runs. 2 August 1971 becomes
                        // "8/2/1971" under en-US and "02.08.1971" under nb-NO, and a
                        // DateTime.MaxValue result becomes "12/31/9999" under en-US.
                        well.EntryDate = wlbEntryDate.ToShortDateString();                              //wlbEntryDate
                        DateTime wlbCompletionDate = Conversions.ParseDate(csv.GetField<string>("wlbCompletionDate"), dateFormat, DateTime.MaxValue);
                        well.CompletionDate = wlbCompletionDate.ToShortDateString();                    //wlbCompletionDate
                        well.Field = csv.GetField<string>("wlbField");                                   //wlbField                  
                        well.DrillingPermit = csv.GetField<string>("wlbDrillPermit");                    //wlbDrillPermit                  
                        well.Discovery = csv.GetField<string>("wlbDiscovery");                           //wlbDiscovery                  
                        string wlbDiscoveryWellbore = csv.GetField<string>("wlbDiscoveryWellbore");
                        well.IsDiscoveryWellbore = "YES".Equals(wlbDiscoveryWellbore);                  //wlbDiscoveryWellbore
                        well.KbElevation = Conversions.ParseDouble(csv.GetField<string>("wlbKellyBushElevation"));              //wlbKellyBushElevation           
                        well.FinalVerticalDepth = Conversions.ParseDouble(csv.GetField<string>("wlbFinalVerticalDepth"));       //wlbFinalVerticalDepth                     
                        well.TotalDepth = Conversions.ParseDouble(csv.GetField<string>("wlbTotalDepth"));                       //wlbTotalDepth
                        well.WaterDepth = Conversions.ParseDouble(csv.GetField<string>("wlbWaterDepth"));                       //wlbWaterDepth
                        well.KickOffPoint = Conversions.ParseDouble(csv.GetField<string>("wlbKickOffPoint"));                   //wlbKickOffPoint
                        well.MainArea = csv.GetField<string>("wlbMainArea");                                                //wlbMainArea
                        well.DrillingFacility = csv.GetField<string>("wlbDrillingFacility");                                //wlbDrillingFacility
                        well.TypeOfDrillingFacility = csv.GetField<string>("wlbFacilityTypeDrilling");                      //wlbFacilityTypeDrilling
                        string wlbDrillingFacilityFixedOrMoveable = csv.GetField<string>("wlbDrillingFacilityFixedOrMoveable");
                        // The flag is true only for the exact value "MOVABLE"; any other text, an
                        // empty field or a null gives false.
                        well.IsDrillingFacilityMovable = "MOVABLE".Equals(wlbDrillingFacilityFixedOrMoveable);              //wlbDrillingFacilityFixedOrMoveable
                        well.ProductionFacility = csv.GetField<string>("wlbProductionFacility");                            //wlbProductionFacility
                        string wlbMultilateral = csv.GetField<string>("wlbMultilateral");
                        well.IsMultilateral = "YES".Equals(wlbMultilateral);                                                //wlbMultilateral
                        well.EntryYear = Conversions.ParseInt(csv.GetField<string>("wlbEntryYear"));                        //wlbEntryYear
                        well.CompletionYear = Conversions.ParseInt(csv.GetField<string>("wlbCompletionYear"));              //wlbCompletionYear
                        well.PlotSymbol = Conversions.ParseInt(csv.GetField<string>("wlbPlotSymbol"));                      //wlbPlotSymbol
                        well.GeodeticDatum = csv.GetField<string>("wlbGeodeticDatum");                                      //wlbGeodeticDatum
                        well.UtmYNs = Conversions.ParseDouble(csv.GetField<string>("wlbNsUtm"));                            //wlbNsUtm
                        well.UtmXEw = Conversions.ParseDouble(csv.GetField<string>("wlbEwUtm"));                            //wlbEwUtm
                        well.UtmZone = Conversions.ParseInt(csv.GetField<string>("wlbUtmZone"));                            //wlbUtmZone
                        well.FactUrl = csv.GetField<string>("wlbFactPageUrl");                                              //wlbFactPageUrl
                        well.MapUrl = csv.GetField<string>("wlbFactMapUrl");                                                //wlbFactMapUrl
                        well.IdWellbore = Conversions.ParseInt(csv.GetField<string>("wlbNpdidWellbore"));                   //wlbNpdidWellbore
                        Conversions.ParseInt(csv.GetField<string>("dscNpdidDiscovery"));                                    //dscNpdidDiscovery
                        Conversions.ParseInt(csv.GetField<string>("fldNpdidField"));                                        //fldNpdidField
                        // DatesyncNPD is kept as the column's raw string with no date parsing,
                        // unlike the entry and completion dates.
                        well.Date_Uploaded = csv.GetField<string>("DatesyncNPD");                                                            //DatesyncNPD
                        
                        wells.Add(well);
                        line_number++;
                    }
            }
            catch (Exception ex) {
                // Any exception, whether from a bad field or a malformed line, ends the loop here,
                // and the rows already in wells are kept and returned.
                Debug.LogError(String.Format("Error reading CSV file at line {0} : {1}", line_number, ex.Message));
            } // Ignore errors
            finally {
                // The reader is disposed whether parsing succeeded or not, so Load takes ownership
                // of it and the caller must not read from it afterwards.
                reader.Dispose();
                reader.Close();
            }
            return wells;
        }
    }
}
