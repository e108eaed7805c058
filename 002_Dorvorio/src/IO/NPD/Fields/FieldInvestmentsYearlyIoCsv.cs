/*
 * Loads yearly investment figures into the same FieldInvestment model used for expected
 * investments, so both can be served through IFieldInvestmentIo. Rows come from an ISO-8859-1 CSV
 * file with the columns prfInformationCarrier, prfYear and prfInvestmentsMillNOK. Each column is
 * read by name after the header, converted, and added in file order. Parsing errors are printed,
 * the reader is disposed in finally, and the rows already read are returned.
 */
namespace Dorvorio.IO.NPD.Fields
{
    using System;
    using Dorvorio.Models.NPD.Fields;
    using CsvHelper;
    using CsvHelper.Configuration;
    using IO;
    using Shared.Models.Internal.Utils;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public class FieldInvestmentsYearlyIoCsv : IFieldInvestmentIo
    {
        public IList<IFieldInvestment> Load(string investmentSource)
        {
            IList<IFieldInvestment> results = new List<IFieldInvestment>();

            Configuration config = new Configuration
            {
                AllowComments = true,
                Delimiter = ",",
                HasHeaderRecord = true,
                TrimOptions = TrimOptions.Trim
            };
            // Opened before the try, so a missing file or folder propagates out of Load instead of
            // reaching the catch clauses below.
            var reader = new CsvReader(new CsvParser(new StreamReader(investmentSource, Encoding.GetEncoding("iso-8859-1")), config));
            var line = 1;

            try
            {
                reader.Read();
                reader.ReadHeader();
                while (reader.Read())
                {
                    // Read
                    string fldName = reader.GetField<string>("prfInformationCarrier");
                    // The local names repeat those of the expected-investment reader, but the
                    // values come from the prf columns: prfInformationCarrier fills the name,
                    // prfYear the year and prfInvestmentsMillNOK the amount.
                    int fldInvExpFixYear = Conversions.ParseInt(reader.GetField("prfYear"));
                    double fldInvestmentExpected = Conversions.ParseDouble(reader.GetField<string>("prfInvestmentsMillNOK"), 0d, null);

                    // The amount is passed before the year, the same argument order the
                    // expected-investment reader uses for FieldInvestment.
                    results.Add(new FieldInvestment(fldName, fldInvestmentExpected, fldInvExpFixYear));
                    line++;
                }
            }
            catch (DirectoryNotFoundException e)
            {
                Console.WriteLine("Error reading Field Investment Yearly CSV file: " + e.Message);
            }
            catch (FileNotFoundException e)
            {
                Console.WriteLine("Error reading Field Investment Yearly CSV file: " + e.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Error reading Field Investment Yearly CSV file at line {0} : {1}", line, e.Message));
            }
            finally
            {
                reader.Dispose();
            }

            return results;
        }

        public void Save(string investmentDestination, IList<IFieldInvestment> fieldInvestments)
        {
        }
    }
}
