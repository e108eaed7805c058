/*
 * Loads field reserve estimates from a comma-separated file into a list, one FieldReserves per
 * data row. Each row carries a name, five recoverable and five remaining volumes parsed as
 * doubles, and two dates parsed with the shared NPD pattern. The reader decodes ISO-8859-1 and
 * reads the header first, so columns are fetched by name. A failure is written to the console and
 * does not propagate, and the list returned holds the rows read before it.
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
    public class FieldReservesIoCsv : IFieldReservesIo
    {
        public IList<IFieldReserves> Load(string reservesSource)
        {
            IList<IFieldReserves> fieldReserves = new List<IFieldReserves>();


            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                AllowComments = true,
                Delimiter = ",",
                TrimOptions = TrimOptions.Trim
            };
            // Starts at 1 and advances only after a row is added, so it names the data row in
            // progress, not the line in the file.
            int count = 1;

            try
            {
                using CsvReader reader = new CsvReader(new CsvParser(new StreamReader(reservesSource, System.Text.Encoding.GetEncoding("iso-8859-1")), csvConfig));

                // The first Read lands on the header row and ReadHeader stores its names. The
                // by-name lookups below depend on this.
                reader.Read();
                reader.ReadHeader();
                while (reader.Read())
                {
                    var fldName = reader.GetField<string>("fldName");
                    // The ten volume columns come in recoverable then remaining order for oil,
                    // gas, NGL, condensate and OE. They are passed to the constructor in that same
                    // order.
                    var fldRecoverableOil = ParseDouble(reader.GetField<string>("fldRecoverableOil"));
                    var fldRecoverableGas = ParseDouble(reader.GetField<string>("fldRecoverableGas"));
                    var fldRecoverableNGL = ParseDouble(reader.GetField<string>("fldRecoverableNGL"));
                    var fldRecoverableCondensate = ParseDouble(reader.GetField<string>("fldRecoverableCondensate"));
                    var fldRecoverableOE = ParseDouble(reader.GetField<string>("fldRecoverableOE"));
                    var fldRemainingOil = ParseDouble(reader.GetField<string>("fldRemainingOil"));
                    var fldRemainingGas = ParseDouble(reader.GetField<string>("fldRemainingGas"));
                    var fldRemainingNGL = ParseDouble(reader.GetField<string>("fldRemainingNGL"));
                    var fldRemainingCondensate = ParseDouble(reader.GetField<string>("fldRemainingCondensate"));
                    var fldRemainingOE = ParseDouble(reader.GetField<string>("fldRemainingOE"));
                    // Both dates use the NPD date pattern from ConfigDataFormats, like the other
                    // loaders in this namespace.
                    var fldDateOffResEstDisplay = ParseDate(reader.GetField<string>("fldDateOffResEstDisplay"), ConfigDataFormats.NPD_DATE_PATTERN);
                    var DatesyncNPD = ParseDate(reader.GetField<string>("DatesyncNPD"), ConfigDataFormats.NPD_DATE_PATTERN);

                    // The constructor takes thirteen values. Their order must match its parameters
                    // exactly, because all ten volumes are doubles and a swap would still compile.
                    fieldReserves.Add(new FieldReserves(fldName, fldRecoverableOil, fldRecoverableGas, fldRecoverableNGL, fldRecoverableCondensate, fldRecoverableOE, fldRemainingOil, fldRemainingGas, fldRemainingNGL, fldRemainingCondensate, fldRemainingOE, fldDateOffResEstDisplay, DatesyncNPD));

                    count++;


                }
            }
            catch (DirectoryNotFoundException e)
            {

                Console.WriteLine(String.Format("Error reading FieldReserves CSV file: {0}", e.Message));
            }
            catch (FileNotFoundException e)
            { Console.WriteLine(String.Format("Error reading FieldReserves CSV file: {0}", e.Message)); }
            catch (Exception e)
            {

                // Any other error halts the loop. The reserves already collected are still
                // returned.
                Console.WriteLine(String.Format("Error reading FieldReserves CSV file at line {0} : {1}", count, e.Message));
            }
            return fieldReserves;
        }

        public void Save(string reservesDestination, IList<IFieldReserves> reserves)
        {
            throw new NotImplementedException();
        }
    }
}
