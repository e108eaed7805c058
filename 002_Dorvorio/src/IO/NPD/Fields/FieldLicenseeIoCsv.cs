/*
 * Loads field licensee and ownership history from an ISO-8859-1 CSV file into FieldLicensee
 * objects. Each row's owner and licensee periods, plus its update and sync dates, are parsed with
 * the shared NPD date pattern. The two share columns become doubles and the two id columns are
 * kept as text. The reader is created inside the try, so open failures, missing columns and
 * conversion errors are all printed to the console, and the rows read before the failure are
 * returned.
 */
namespace Dorvorio.IO.NPD.Fields
{
    using System;
    using System.IO;
    using System.Text;
    using System.Collections.Generic;
    using CsvHelper;
    using CsvHelper.Configuration;
    using Dorvorio.Models.NPD.Fields;
    using Dorvorio.Shared.Models.Internal.Utils;
    using Dorvorio.IO.Config;

    public class FieldLicenseeIoCsv : IFieldLicenseeIo
    {
        public IList<IFieldLicensee> Load(string source)
        {
            IList<IFieldLicensee> results = new List<IFieldLicensee>();

            // Comment lines are skipped and every field is trimmed before conversion.
            Configuration config = new Configuration();
            config.AllowComments = true;
            config.Delimiter = ",";
            config.TrimOptions = TrimOptions.Trim;

            int line = 1;

            try
            {
                // Created inside the try so that missing-file and missing-folder exceptions reach
                // the catches below. The using declaration disposes the reader, closing the file,
                // when the try block exits.
                using var reader = new CsvReader(new CsvParser(new StreamReader(source, Encoding.GetEncoding("iso-8859-1")), config));
                // Read and ReadHeader load the header names that the name-based lookups need.
                reader.Read();
                reader.ReadHeader();

                while (reader.Read())
                {
                    // Read
                    string fldName = reader.GetField<string>("fldName");
                    string fldOwnerName = reader.GetField<string>("fldOwnerName");
                    string fldOwnerKind = reader.GetField<string>("fldOwnerKind");
                    // Four period bounds (owner from/to and licensee from/to), each parsed with
                    // the same date pattern.
                    DateTime fldOwnerFrom = Conversions.ParseDate(reader.GetField<string>("fldOwnerFrom"), ConfigDataFormats.NPD_DATE_PATTERN);
                    DateTime fldOwnerTo = Conversions.ParseDate(reader.GetField<string>("fldOwnerTo"), ConfigDataFormats.NPD_DATE_PATTERN);
                    DateTime fldLicenseeFrom = Conversions.ParseDate(reader.GetField<string>("fldLicenseeFrom"), ConfigDataFormats.NPD_DATE_PATTERN);
                    DateTime fldLicenseeTo = Conversions.ParseDate(reader.GetField<string>("fldLicenseeTo"), ConfigDataFormats.NPD_DATE_PATTERN);
                    string cmpLongName = reader.GetField<string>("cmpLongName");
                    // fldCompanyShare and fldSdfiShare are converted with the single-argument
                    // ParseDouble overload.
                    double fldCompanyShare = Conversions.ParseDouble(reader.GetField<string>("fldCompanyShare"));
                    double fldSdfiShare = Conversions.ParseDouble(reader.GetField<string>("fldSdfiShare"));
                    // Both id columns stay strings here, whereas FieldAreaIoCsv converts its id
                    // columns to int.
                    string fldNpdidField = reader.GetField<string>("fldNpdidField");
                    string cmpNpdidCompany = reader.GetField<string>("cmpNpdidCompany");
                    DateTime fldLicenseeDateUpdated = Conversions.ParseDate(reader.GetField<string>("fldLicenseeDateUpdated"), ConfigDataFormats.NPD_DATE_PATTERN);
                    DateTime datesyncNPD = Conversions.ParseDate(reader.GetField<string>("DatesyncNPD"), ConfigDataFormats.NPD_DATE_PATTERN);
                    

                    // Fourteen positional arguments, many sharing the type string or DateTime, so
                    // a swap still compiles; the order follows FieldLicensee's constructor.
                    var licensee = new FieldLicensee(fldName, fldOwnerName, fldOwnerKind, fldOwnerFrom, fldOwnerTo, fldLicenseeFrom, fldLicenseeTo
                        , cmpLongName, fldCompanyShare, fldSdfiShare, fldNpdidField, cmpNpdidCompany, fldLicenseeDateUpdated, datesyncNPD);

                    results.Add(licensee);
                    line++;
                }
            }
            catch (DirectoryNotFoundException e)
            {
                Console.WriteLine(string.Format("Error reading FieldActivityStatus CSV file: {0}", e.Message));
            }
            catch (FileNotFoundException e)
            {
                Console.WriteLine(string.Format("Error reading FieldActivityStatus CSV file: {0}", e.Message));
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Error reading FieldActivityStatus CSV file at line {0} : {1}", line, e.Message));
            }

            // Rows added before an exception remain in the returned list.
            return results;
        }

        public void Save(string destination, IList<IFieldLicensee> licensees)
        {
            throw new System.NotImplementedException();
        }
    }
}
