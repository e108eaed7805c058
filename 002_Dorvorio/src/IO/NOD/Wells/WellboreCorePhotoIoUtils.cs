/*
 * Serves as the shared parser for both core-photo readers. It reads the header, then turns each
 * data row into a WellboreCorePhoto from six named columns. Missing columns are logged rather than
 * fatal. An error inside the read loop is logged with a row counter, and the photos already parsed
 * are returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.IO.NPD.Wells;
using Dorvorio.Models.NPD.Wells;
using Dorvorio.Shared.Models.Internal.Utils;


namespace Dorvorio.IO.NOD.Wells{
    public static class WellboreCorePhotoIoUtils
    {
        public static List<IWellboreCorePhoto> Parse(TextReader reader)
        {
            List<IWellboreCorePhoto> coreList = new List<IWellboreCorePhoto>();
            
            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture) 
            {
                AllowComments = true, 
                Delimiter = ",",
                HasHeaderRecord = true,
                TrimOptions = TrimOptions.InsideQuotes,
                MissingFieldFound = (headerNames) => { Debug.Log("Field with names ['" + String.Join("', '", headerNames.HeaderNames ?? new string[0]) + "'] was not found. "); }
            };
            
            // Built outside the try, so a failure here reaches the caller. The reader passed in is
            // never disposed here and stays owned by the caller.
            CsvReader csv = new CsvReader(new CsvParser(reader, csvConfig));
            // Counts the header as 1 and rises after each added photo, so a failure on the second
            // data row reports 2.
            int line_number = 1;

            try
            {
                csv.Read();
                csv.ReadHeader();

                while (csv.Read())
                {
                    string wlbName = csv.GetField<string>("wlbName");
                    int wlbCoreNumber = Conversions.ParseInt(csv.GetField("wlbCoreNumber"));
                    string wlbCorePhotoTitle = csv.GetField<string>("wlbCorePhotoTitle");
                    string wlbCorePhotoImgUrl = csv.GetField<string>("wlbCorePhotoImgUrl");
                    int wlbNPDID_wellbore = Conversions.ParseInt(csv.GetField("wlbNPDID_wellbore"));
                    DateTime wlbCorePhotoDateUpdated = Conversions.ParseDate(csv.GetField<string>("wlbCorePhotoDateUpdated"));
                    coreList.Add(new WellboreCorePhoto(wlbName, wlbCoreNumber, wlbCorePhotoTitle, wlbCorePhotoImgUrl, wlbNPDID_wellbore, wlbCorePhotoDateUpdated));
                    line_number++;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(String.Format("Error reading CSV file at line {0} : {1}", line_number, ex.Message));
            }

            return coreList;
        }
    }
}
