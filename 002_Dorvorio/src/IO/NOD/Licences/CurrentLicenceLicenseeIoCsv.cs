/*
 * Reads a licensee CSV file from a path and builds an ILicenceLicensee for each row whose
 * prlLicenseeDateValidTo column is blank, skipping rows that carry an end date. The header row is
 * read first so that fields can be fetched by column name. For each kept row, the date columns are
 * parsed with NPD_DATE_PATTERN and Licence.DATE_NOT_SPECIFIED, and the interest and SDFI columns
 * go through ParseDouble. Any exception inside the read loop is written to the console with a row
 * counter, and the rows gathered before it are still returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Models.NPD.Licences;
using Dorvorio.Shared.Models.Internal.Utils;
using static Dorvorio.IO.utils.StringExtensions;
using Licence = Dorvorio.Models.NPD.Licences.Licence;


namespace Dorvorio.IO.NOD.Licences{
    public class CurrentLicenceLicenseeIoCsv : Dorvorio.IO.NPD.Licences.ILicenceLicenceeIo
    {
        public IList<ILicenceLicensee> Load(string source)
        {
            IList<ILicenceLicensee> licensees = new List<ILicenceLicensee>();
            
            // The invariant culture keeps CsvHelper's own parsing independent of the machine's
            // locale. AllowComments makes CsvHelper skip lines that start with its comment
            // character, and InsideQuotes trims spaces only within quoted fields.
            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture) 
            {
                AllowComments = true, 
                Delimiter = ",", 
                TrimOptions = TrimOptions.InsideQuotes
            };

            // Opened outside the try, so a missing file or directory throws to the caller before
            // the catch blocks below can see it. The reader is disposed when Load returns.
            using CsvReader csv = new CsvReader(new CsvParser(new StreamReader(source), csvConfig));
            // Counts the header as 1 and rises by one after each data row, whether kept or
            // skipped, so a failure on the third data row is reported as 3.
            int line_number = 1;
            
            try
            {
                // Read and then ReadHeader must come before the loop, because name-based GetField
                // looks columns up in the header this pair records.
                csv.Read();
                csv.ReadHeader();

                while (csv.Read())
                {
                    string licenceName = csv.GetField<string>("prlLicenseeDateValidTo");

                    // Only rows where this column is null or whitespace get past this check; a row
                    // with an end date is skipped but still counted in line_number.
                    if (!licenceName.IsNullOrWhiteSpace())
                    {
                        line_number++;
                        continue;
                    }
                    
                    // Check DateTime Format
                    DateTime dateValidTo = Conversions.ParseDate(licenceName, Config.ConfigDataFormats.NPD_DATE_PATTERN, Licence.DATE_NOT_SPECIFIED);

                    string licenseeName = csv.GetField<string>("prlName");
                    DateTime licenseeValidFrom = Conversions.ParseDate(csv.GetField<string>("prlLicenseeDateValidFrom"), Config.ConfigDataFormats.NPD_DATE_PATTERN, Licence.DATE_NOT_SPECIFIED);
                    string licenseeCompanyName = csv.GetField<string>("cmpLongName");
                    double licenseeInterest = Conversions.ParseDouble(csv.GetField<string>("prlLicenseeInterest"), 0d, null);
                    double licenseeSdfi = Conversions.ParseDouble(csv.GetField<string>("prlLicenseeSdfi"), 0d, null);
                    DateTime operDateValidFrom = Conversions.ParseDate(csv.GetField<string>("prlOperDateValidFrom"), Config.ConfigDataFormats.NPD_DATE_PATTERN, Licence.DATE_NOT_SPECIFIED);
                    DateTime operDateValidTo = Conversions.ParseDate(csv.GetField<string>("prlOperDateValidTo"), Config.ConfigDataFormats.NPD_DATE_PATTERN, Licence.DATE_NOT_SPECIFIED);
                    DateTime licenseeDateUpdated = Conversions.ParseDate(csv.GetField<string>("prlLicenseeDateUpdated"), Config.ConfigDataFormats.NPD_DATE_PATTERN, Licence.DATE_NOT_SPECIFIED);
                    DateTime datesyncNPD = Conversions.ParseDate(csv.GetField<string>("DatesyncNPD"), Config.ConfigDataFormats.NPD_DATE_PATTERN, Licence.DATE_NOT_SPECIFIED);
                    
                    ILicenceLicensee licensee = new LicenceLicensee(licenseeName, licenseeValidFrom, dateValidTo, licenseeCompanyName, licenseeInterest, licenseeSdfi, operDateValidFrom, operDateValidTo, licenseeDateUpdated, datesyncNPD);
                    
                    licensees.Add(licensee);
                    line_number++;
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                Console.WriteLine(String.Format("Error reading License CSV file: {0}", ex.Message));
            }
            catch (FileNotFoundException ex)
            {
                Console.WriteLine(String.Format("Error reading License CSV file: {0}", ex.Message));
            }
            catch (Exception ex)
            {
                // Any failure while reading the header or a row lands here, and the licensees
                // added before it are returned.
                Console.WriteLine(String.Format("Error reading License CSV file at line {0} : {1}", line_number, ex.Message));
            }

            return licensees;
        }
    }
}
