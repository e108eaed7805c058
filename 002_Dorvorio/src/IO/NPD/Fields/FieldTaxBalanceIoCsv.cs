/*
 * Reads each field's tax balance and pre-tax net present value from a CSV file at a given path,
 * decoded as ISO-8859-1, and returns one FieldTaxBalance per data row. Columns are found by header
 * name. Text is converted with Conversions, CurrencyConversions and the NPD date pattern. Errors
 * are printed to the console, and the rows read before the failure are returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Models.NPD.Fields;
using Dorvorio.Shared.Models.Generic.Currency;
using Dorvorio.Shared.Models.Internal.Utils;
using UnityEngine;

namespace Dorvorio.IO.NPD.Fields
{
    /// <summary>
    /// Loads a file that looks like this:
    /// fldName,fldNpvExTax,fldTaxBalance,currency,dateUpdated
    /// </summary>
    public class FieldTaxBalanceIoCsv : IFieldTaxBalanceIo
    {
        public IList<IFieldTaxBalance> Load(string source)
        {
            IList<IFieldTaxBalance> taxBalances = new List<IFieldTaxBalance>();

            var config = new Configuration
            {
                AllowComments = true,
                Delimiter = ",",
                TrimOptions = TrimOptions.Trim
            };

            int line = 1;
            try
            {
                // Opened inside the try, so a missing file is reported by the catch blocks and an
                // empty list is returned.
                using var parser = new CsvParser(new StreamReader(source, Encoding.GetEncoding("iso-8859-1")), config);
                var csv = new CsvReader(parser);
                csv.Read();
                csv.ReadHeader();

                while (csv.Read())
                {
                    var fieldName = csv.GetField<string>("fldName");
                    // The NPV is read before the balance, but the constructor below takes the
                    // balance first.
                    var npv = Conversions.ParseDouble(csv.GetField<string>("fldNpvExTax"));
                    var balance = Conversions.ParseDouble(csv.GetField<string>("fldTaxBalance"));
                    var currency = CurrencyConversions.StringToCurrencyType(csv.GetField<string>("currency"));
                    var dateUpdated = Conversions.ParseDate(csv.GetField<string>("dateUpdated"), Config.ConfigDataFormats.NPD_DATE_PATTERN);

                    taxBalances.Add(new FieldTaxBalance(fieldName, balance, npv, currency, dateUpdated));

                    line += 1;
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                Console.WriteLine($"Error reading FieldTaxBalance CSV file: {ex.Message}");
            }
            catch (FileNotFoundException ex)
            {
                Console.WriteLine($"Error reading FieldTaxBalance CSV file: {ex.Message}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error reading FieldTaxBalance CSV file at line {line} : {ex.Message}");
            }

            return taxBalances;
        }
    }
}
