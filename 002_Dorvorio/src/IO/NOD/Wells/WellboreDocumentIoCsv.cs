/*
 * Reads a wellbore-document CSV from a caller's TextReader and returns one IWellboreDocument per
 * data row, built from nine named columns. The document size and wellbore id go through ParseInt,
 * and the update and sync timestamps go through the single-argument ParseDate. Any exception
 * inside the loop is written to the console with a row counter. The documents already parsed are
 * returned, and the reader is disposed in every case.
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
    public class WellboreDocumentIoCsv : IWellboreDocumentIo
    {
        /*
         * Sample header row and data:
         * wlbName,wlbDocumentType,wlbDocumentName,wlbDocumentUrl,wlbDocumentFormat,wlbDocumentSize,wlbNPDID_wellbore,wlbDocumentDateUpdated,DatesyncNPD
         * 34/4-1,WELL LOGS,34-4-1,http://www.npd.no/Global/Norsk/3-Data/Borehull-og-bronnbaner/Wellbore-images/34_04/34_04_01/DOCUMENT.ZIP,ZIP,4415529,1081,06/15/2023 12:00:00 AM,2023-06-20T02:26:26.8997036Z
         */
        public List<IWellboreDocument> Load(TextReader reader)
        {
            List<IWellboreDocument> documentList = new List<IWellboreDocument>();
            
            // The default MissingFieldFound is kept, so a requested column missing from the header
            // throws on the first data row and the method returns an empty list.
            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture) 
            {
                AllowComments = true, 
                Delimiter = ",", 
                HasHeaderRecord = true,
                TrimOptions = TrimOptions.InsideQuotes
            };
            
            CsvReader csv = new CsvReader(new CsvParser(reader, csvConfig));
            // The header counts as 1, and the value rises after each added document, so a failure
            // on the second data row reports 2.
            int line_number = 1;

            try
            {
                csv.Read();
                csv.ReadHeader();

                while (csv.Read())
                {
                    string wlbName = csv.GetField<string>("wlbName");
                    string wlbDocumentType = csv.GetField<string>("wlbDocumentType");
                    string wlbDocumentName = csv.GetField<string>("wlbDocumentName");
                    string wlbDocumentUrl = csv.GetField<string>("wlbDocumentUrl");
                    string wlbDocumentFormat = csv.GetField<string>("wlbDocumentFormat");
                    // The size is stored as an int, so it must fit Int32; the sample's 4415529
                    // does.
                    int wlbDocumentSize = Conversions.ParseInt(csv.GetField("wlbDocumentSize")); 
                    int wlbNPDID_wellbore = Conversions.ParseInt(csv.GetField("wlbNPDID_wellbore"));
                    DateTime wlbDocumentDateUpdated = Conversions.ParseDate(csv.GetField<string>("wlbDocumentDateUpdated"));
                    // The header key is "DatesyncNPD", as the sample header says.
                    DateTime datesyncNPD = Conversions.ParseDate(csv.GetField<string>("DatesyncNPD"));
                    documentList.Add(new WellboreDocument(wlbName, wlbDocumentType, wlbDocumentName, wlbDocumentUrl,
                        wlbDocumentFormat, wlbDocumentSize, wlbNPDID_wellbore, wlbDocumentDateUpdated, datesyncNPD)
                    );
                    line_number++;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(String.Format("Error reading CSV file at line {0} : {1}", line_number, ex.Message));
            }
            finally
            {
                // The caller's reader is disposed even after a failure, so Load owns it from the
                // moment it is called.
                reader.Dispose();
                reader.Close();
            }

            return documentList;
        }
    }
}
