/*
 * Loads per-field tax balance records from a comma-separated file into FieldTaxBalance objects.
 * Each row gives a name, an NPV before tax and a tax balance as doubles, a currency converted by
 * StringToCurrencyType, and an update date. The header is read first so columns can be fetched by
 * name. Errors are written to the console, and the records read before the error are returned.
 */
using CsvHelper.Configuration;
using CsvHelper;
using Dorvorio.IO.NPD.Fields;
using Dorvorio.Models.NPD.Fields;
using Dorvorio.Shared.Models.Generic.Currency;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using static Dorvorio.Shared.Models.Internal.Utils.CurrencyConversions;
using static Dorvorio.Shared.Models.Internal.Utils.Conversions;
using Dorvorio.IO.Config;

namespace Dorvorio.IO.NOD.Fields
{
    public class FieldTaxBalanceIoCsv : IFieldTaxBalanceIo
    {
        /// <summary>
        /// Load a TaxBalance file with fields
        /// </summary>
        /// <param name="source">Csv File with TaxBalance fields</param>
        public IList<IFieldTaxBalance> Load(string source)
        {
            IList<IFieldTaxBalance> fieldTaxBalances = new List<IFieldTaxBalance>();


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

                // Read followed by ReadHeader consumes the header row so that it is never parsed
                // as data.
                reader.Read();
                reader.ReadHeader();
                while (reader.Read())
                {
                    var fldName = reader.GetField<string>("fldName");
                    var fldNpvExTax = ParseDouble(reader.GetField<string>("fldNpvExTax"));
                    var fldTaxBalance = ParseDouble(reader.GetField<string>("fldTaxBalance"));
                    // The currency text is turned into a CurrencyType by the shared currency
                    // helper before the object is built.
                    CurrencyType currencyType = StringToCurrencyType(reader.GetField<string>("currency"));
                    var dateUpdated = ParseDate(reader.GetField<string>("dateUpdated"), ConfigDataFormats.NPD_DATE_PATTERN);

                    // The constructor receives the tax balance before the NPV, so its argument
                    // order differs from the order in which the columns are read.
                    fieldTaxBalances.Add(new FieldTaxBalance(fldName, fldTaxBalance, fldNpvExTax, currencyType, dateUpdated));

                    count++;
                }

            }
            catch (DirectoryNotFoundException e)
            {
                Console.WriteLine("Error reading FieldTaxBalance CSV file: " + e.Message);
            }
            catch (FileNotFoundException e)
            {
                Console.WriteLine("Error reading FieldTaxBalance CSV file: " + e.Message);
            }
            catch (Exception e)
            {
                // A conversion or lookup error ends loading here, and count names the data row
                // that failed.
                Console.WriteLine(String.Format("Error reading FieldTaxBalance CSV file at line {0} : {1}", count, e.Message));
            }
            return fieldTaxBalances;
        }

        public void Save(string destination, IList<IFieldTaxBalance> fieldTaxBalances)
        {
            throw new NotImplementedException();
        }
    }
}
