/*
 * Loads field licensee records from a comma-separated file into a list, one FieldLicensee per data
 * row. The file is decoded as ISO-8859-1 and its header is read first, so columns are fetched by
 * name. The owner and licensee periods and the update dates are parsed with the shared NPD date
 * pattern, and the two share columns are parsed as doubles. A failure ends loading and is written
 * to the console, and the rows parsed so far are returned.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.IO.Config;
using Dorvorio.IO.NPD.Fields;
using Dorvorio.Models.NPD.Fields;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using static Dorvorio.Shared.Models.Internal.Utils.Conversions;

namespace Dorvorio.IO.NOD.Fields
{
    public class FieldLicenseeIoCsv : IFieldLicenseeIo
    {
        public IList<IFieldLicensee> Load(string source)
        {
            IList<IFieldLicensee> fieldLicensees = new List<IFieldLicensee>();


            // Unlike the field loader, this configuration does not set HasHeaderRecord. The
            // explicit ReadHeader call below is what makes the name lookups work.
            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                AllowComments = true,
                Delimiter = ",",
                TrimOptions = TrimOptions.Trim
            };

            int count = 1;
            try
            {
                using CsvReader reader = new CsvReader(new CsvParser(new StreamReader(source, System.Text.Encoding.GetEncoding("iso-8859-1")), csvConfig));

                // Reading the header before the loop means the header row is never treated as
                // data.
                reader.Read();
                reader.ReadHeader();
                while (reader.Read())
                {
                    var fldName = reader.GetField<string>("fldName");
                    var fldOwnerName = reader.GetField<string>("fldOwnerName");
                    var fldOwnerKind = reader.GetField<string>("fldOwnerKind");
                    var fldOwnerFrom = ParseDate(reader.GetField<string>("fldOwnerFrom"), ConfigDataFormats.NPD_DATE_PATTERN);
                    var fldOwnerTo = ParseDate(reader.GetField<string>("fldOwnerTo"), ConfigDataFormats.NPD_DATE_PATTERN);
                    var fldLicenseeFrom = ParseDate(reader.GetField<string>("fldLicenseeFrom"), ConfigDataFormats.NPD_DATE_PATTERN);
                    var fldLicenseeTo = ParseDate(reader.GetField<string>("fldLicenseeTo"), ConfigDataFormats.NPD_DATE_PATTERN);
                    var cmpLongName = reader.GetField<string>("cmpLongName");
                    // Both share columns go through ParseDouble with only the text. The two id
                    // columns below are kept as strings, whereas the field loader converts its
                    // field id to an integer.
                    var fldCompanyShare = ParseDouble(reader.GetField<string>("fldCompanyShare"));
                    var fldSdfiShare = ParseDouble(reader.GetField<string>("fldSdfiShare"));
                    var fldNpdidField = reader.GetField<string>("fldNpdidField");
                    var cmpNpdidCompany = reader.GetField<string>("cmpNpdidCompany");
                    var fldLicenseeDateUpdated = ParseDate(reader.GetField<string>("fldLicenseeDateUpdated"), ConfigDataFormats.NPD_DATE_PATTERN);
                    var DatesyncNPD = ParseDate(reader.GetField<string>("DatesyncNPD"), ConfigDataFormats.NPD_DATE_PATTERN);

                    fieldLicensees.Add(new FieldLicensee(fldName, fldOwnerName, fldOwnerKind, fldOwnerFrom, fldOwnerTo, fldLicenseeFrom, fldLicenseeTo, cmpLongName, fldCompanyShare, fldSdfiShare, fldNpdidField, cmpNpdidCompany, fldLicenseeDateUpdated, DatesyncNPD));

                    // The counter only advances after a row is added. Its value is therefore the
                    // number of the data row that was being read when an error occurred.
                    count++;
                }

            }
            catch (DirectoryNotFoundException e)
            {
                Console.WriteLine(String.Format("Error reading FieldActivityStatus CSV file: {0}", e.Message));
            }
            catch (FileNotFoundException e)
            {
                Console.WriteLine(String.Format("Error reading FieldActivityStatus CSV file: {0}", e.Message));
            }
            catch (Exception e)
            {
                // Errors from a conversion or a column lookup end here. The method still returns
                // the licensees collected up to that row.
                Console.WriteLine(String.Format("Error reading FieldActivityStatus CSV file at line {0} : {1}", count, e.Message));
            }
            return fieldLicensees;
        }

        public void Save(string destination, IList<IFieldLicensee> licensees)
        {
            throw new NotImplementedException();
        }
    }
}
