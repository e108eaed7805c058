/*
 * Reads a wellbore CSV with a smaller column set than the exploration and development readers.
 * Each data row becomes an IWellInfo built from the name and decimal-degree coordinates, then
 * filled from the remaining columns. Dates use the day-first "dd.MM.yyyy" pattern and are stored
 * as short date strings in the current culture. Missing columns keep CsvHelper's default, so a
 * requested column absent from the header throws. That error and any other stop the loop and are
 * logged with a row counter, and the rows already read are returned. The reader is disposed in
 * every case.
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
    public class WellInfoIoOtherCsv : IWellInfoIo
    {
        /*
         * Sample header row:
         * "wlbWellboreName","wlbWell","wlbDrillingOperator","wlbProductionLicence","wlbPurpose","wlbWellType","wlbEntryDate","wlbCompletionDate","wlbDrillPermit","wlbKellyBushElevation","wlbTotalDepth","wlbWaterDepth","wlbMainArea","wlbDrillingFacility","wlbSeismicLocation","wlbEntryYear","wlbCompletionYear","wlbPlotSymbol","wlbGeodeticDatum","wlbNsUtm","wlbEwUtm","wlbUtmZone","wlbFactPageUrl","wlbFactMapUrl","wlbNpdidWellbore","DatesyncNPD"
         */
        public List<IWellInfo> Load(TextReader reader)
        {
            var wells = new List<IWellInfo>();
            // There is no MissingFieldFound override, so every name passed to GetField below must
            // be a header column or the row throws.
            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture) 
            {
                AllowComments = true, 
                Delimiter = ",",
                TrimOptions = TrimOptions.InsideQuotes,
            };
            
            // Counts the header as 1 and rises after each added row, so a failure on the first
            // data row reports 1 and one on the third reports 3.
            int line_number = 1;
            try {
                CsvReader csv = new CsvReader(new CsvParser(reader, csvConfig));
                    // ReadHeader after the first Read records the column names that the name-based
                    // GetField calls in the loop depend on.
                    csv.Read();
                    csv.ReadHeader();
            
                    while (csv.Read()) {

                        string wlbWellboreName = csv.GetField<string>("wlbWellboreName");
                        double wlbNsDecDeg = Conversions.ParseDouble(csv.GetField<string>("wlbNsDecDeg"));
                        double wlbEwDesDeg = Conversions.ParseDouble(csv.GetField<string>("wlbEwDesDeg"));
                        // The name and decimal-degree coordinates go to the constructor, and the
                        // remaining columns are set as properties.
                        IWellInfo well = new WellInfo(wlbWellboreName, wlbNsDecDeg, wlbEwDesDeg);
                        
                        well.WellName = csv.GetField<string>("wlbWell");                             //wlbWell
                        well.DrillingOperator = csv.GetField<string>("wlbDrillingOperator");         //wlbDrillingOperator
                        well.ProductionLicense = csv.GetField<string>("wlbProductionLicence");       //wlbProductionLicence
                        well.Purpose = csv.GetField<string>("wlbPurpose");                           //wlbPurpose
                        well.WellType = csv.GetField<string>("wlbWellType");                         //wlbWellType
                        // Dates that do not match "dd.MM.yyyy" become DateTime.MaxValue instead of
                        // throwing.
                        DateTime wlbEntryDate = Conversions.ParseDate(csv.GetField<string>("wlbEntryDate"), "dd.MM.yyyy", DateTime.MaxValue);
                        // The short date text follows the current culture; for example, 2 August
                        // 1971 reads "8/2/1971" under en-US and "02.08.1971" under nb-NO.
                        well.EntryDate = wlbEntryDate.ToShortDateString();                          //wlbEntryDate
                        DateTime wlbCompletionDate = Conversions.ParseDate(csv.GetField<string>("wlbCompletionDate"), "dd.MM.yyyy", DateTime.MaxValue);
                        well.CompletionDate = wlbCompletionDate.ToShortDateString();                //wlbCompletionDate
                        well.DrillingPermit = csv.GetField<string>("wlbDrillPermit");                //wlbDrillPermit
                        well.KbElevation = Conversions.ParseDouble(csv.GetField<string>("wlbKellyBushElevation"));  //wlbKellyBushElevation
                        well.TotalDepth = Conversions.ParseDouble(csv.GetField<string>("wlbTotalDepth"));           //wlbTotalDepth
                        well.WaterDepth = Conversions.ParseDouble(csv.GetField<string>("wlbWaterDepth"));           //wlbWaterDepth
                        well.MainArea = csv.GetField<string>("wlbMainArea");                                        //wlbMainArea
                        well.DrillingFacility = csv.GetField<string>("wlbDrillingFacility");                        //wlbDrillingFacility
                        well.SeismicLocation = csv.GetField<string>("wlbSeismicLocation");                          //wlbSeismicLocation
                        // The year columns go through ParseInt separately from the date columns,
                        // so EntryYear and EntryDate are never derived from each other and can
                        // disagree if the file does.
                        well.EntryYear = Conversions.ParseInt(csv.GetField<string>("wlbEntryYear"));                //wlbEntryYear
                        well.CompletionYear = Conversions.ParseInt(csv.GetField<string>("wlbCompletionYear"));      //wlbCompletionYear
                        well.GeodeticDatum = csv.GetField<string>("wlbGeodeticDatum");                              //wlbGeodeticDatum
                        well.UtmYNs = Conversions.ParseDouble(csv.GetField<string>("wlbNsUtm"));                    //wlbNsUtm
                        well.UtmXEw = Conversions.ParseDouble(csv.GetField<string>("wlbEwUtm"));                    //wlbEwUtm
                        well.UtmZone = Conversions.ParseInt(csv.GetField<string>("wlbUtmZone"));                    //wlbUtmZone
                        well.IdWellbore = Conversions.ParseInt(csv.GetField<string>("wlbNpdidWellbore"));           //wlbNpdidWellbore
                        // Stored as the raw text of the column, without date parsing.
                        well.Date_Uploaded = csv.GetField<string>("DatesyncNPD");                                                   //DatesyncNPD
                        
                        wells.Add(well);
                        line_number++;
                    }
            }
            catch (Exception ex) {
                // Any exception ends the loop, and the wells collected so far are still returned.
                Debug.LogError(String.Format("Error reading CSV file at line {0} : {1}", line_number, ex.Message));
            } // Ignore errors
            finally {
                // The caller's reader is disposed here even on failure, so it cannot be read again
                // after Load.
                reader.Dispose();
                reader.Close();
            }

            return wells;
        }
    }
}
