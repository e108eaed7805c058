/*
 * Reads recoverable and remaining reserves per field from a CSV file at a given path, decoded as
 * ISO-8859-1, and returns one FieldReserves per data row. Each column is found by its header name.
 * The volumes go through Conversions.ParseDouble, and the two dates go through
 * Conversions.ParseDate with the NPD date pattern from ConfigDataFormats. The file is opened
 * inside the try, so a missing file or directory is caught and printed like any other error, and
 * the rows built before a failure are returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.IO.Config;
using Dorvorio.Models.NPD.Fields;
using Dorvorio.Shared.Models.Internal.Utils;
using UnityEngine;

namespace Dorvorio.IO.NPD.Fields
{
    public class FieldReservesIoCsv : IFieldReservesIo
    {
        public IList<IFieldReserves> Load(string reservesSource)
        {
            IList<IFieldReserves> reservesLoaded = new List<IFieldReserves>();

            var config = new Configuration
            {
                AllowComments = true,
                Delimiter = ",",
                TrimOptions = TrimOptions.Trim
            };

            int line = 1;
            try
            {
                // The using declaration disposes the parser when the try block ends, whether the
                // loop finishes or throws.
                using var parser = new CsvParser(new StreamReader(reservesSource, Encoding.GetEncoding("iso-8859-1")), config);
                var csv = new CsvReader(parser);

                // Read followed by ReadHeader takes the first record as the header, which the
                // GetField lookups by name below depend on.
                csv.Read();
                csv.ReadHeader();

                while (csv.Read())
                {
                    //NPD_FIELD_NAME
                    var fieldName = csv.GetField<string>("fldName");
                    // Five recoverable values come first, then the same five kinds as remaining
                    // values. The constructor below takes them in that same order.
                    var recoverableOil = Conversions.ParseDouble(csv.GetField<string>("fldRecoverableOil"));
                    var recoverableGas = Conversions.ParseDouble(csv.GetField<string>("fldRecoverableGas"));
                    var recoverableNGL = Conversions.ParseDouble(csv.GetField<string>("fldRecoverableNGL"));
                    var recoverableCondensate = Conversions.ParseDouble(csv.GetField<string>("fldRecoverableCondensate"));
                    var recoverableOE = Conversions.ParseDouble(csv.GetField<string>("fldRecoverableOE"));
                    var remainingOil = Conversions.ParseDouble(csv.GetField<string>("fldRemainingOil"));
                    var remianingGas = Conversions.ParseDouble(csv.GetField<string>("fldRemainingGas"));
                    var remainingNGL = Conversions.ParseDouble(csv.GetField<string>("fldRemainingNGL"));
                    var reaminingCondensate = Conversions.ParseDouble(csv.GetField<string>("fldRemainingCondensate"));
                    var remainingOE = Conversions.ParseDouble(csv.GetField<string>("fldRemainingOE"));
                    var dateOffResEstDisplay = Conversions.ParseDate(csv.GetField<string>("fldDateOffResEstDisplay"), ConfigDataFormats.NPD_DATE_PATTERN);

                    // Unlike the other columns, this one has no fld prefix. The name must match
                    // the header text in the file.
                    var dateSyncNPD = Conversions.ParseDate(csv.GetField<string>("DatesyncNPD"), ConfigDataFormats.NPD_DATE_PATTERN);

                    reservesLoaded.Add(
                        new Dorvorio.Models.NPD.Fields.FieldReserves(
                            fieldName,
                            recoverableOil,
                            recoverableGas,
                            recoverableNGL,
                            recoverableCondensate,
                            recoverableOE,
                            remainingOil,
                            remianingGas,
                            remainingNGL,
                            reaminingCondensate,
                            remainingOE,
                            dateOffResEstDisplay,
                            dateSyncNPD
                            )
                        );

                    // Counts data rows, not file lines, for the error message below.
                    line += 1;
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                Console.WriteLine($"Error reading FieldReserves CSV file: {ex.Message}");
            }
            catch (FileNotFoundException ex)
            {
                Console.WriteLine($"Error reading FieldReserves CSV file: {ex.Message}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error reading FieldReserves CSV file at line {line} : {ex.Message}");
            }

            return reservesLoaded;
        }
    }
}
