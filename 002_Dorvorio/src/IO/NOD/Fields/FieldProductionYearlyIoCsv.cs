/*
 * Loads yearly production figures per field from a comma-separated file into FieldProduction
 * objects. Each row yields a name, a year from ParseInt, and six volume columns. The volumes are
 * converted with ParseDouble, which is given 0 and a cleaner built from the two parenthesis
 * strings. Errors are written to the console and the rows parsed before them are returned.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.IO.Config;
using Dorvorio.IO.NPD.Fields;
using Dorvorio.Models.NPD.Fields;
using Dorvorio.Shared.Models.NOD.Prospect;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using static Dorvorio.Shared.Models.Internal.Utils.Conversions;

namespace Dorvorio.IO.NOD.Fields
{
    public class FieldProductionYearlyIoCsv : IFieldProductionIo
    {
        public IList<IFieldProduction> Load(string source)
        {
            IList<IFieldProduction> fields = new List<IFieldProduction>();
            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                AllowComments = true,
                Delimiter = ",",
                HasHeaderRecord = true,
                TrimOptions = TrimOptions.Trim
            };

            // One cleaner is created before the loop and is shared by all six volume conversions
            // in every row.
            IStringNumberCleaner cleaner = new StandardStringNumberCleaner(new string[] { ")", "(" });

            int count = 1;
            try
            {
                using CsvReader reader = new CsvReader(new CsvParser(new StreamReader(source, System.Text.Encoding.GetEncoding("iso-8859-1")), csvConfig));

                // The header must be consumed before any column is looked up by name.
                reader.Read();
                reader.ReadHeader();
                while (reader.Read())
                {
                    // The name is read from the prfInformationCarrier column rather than from a
                    // fldName column. It is still passed in the position where the other loaders
                    // pass the field name.
                    var fldName = reader.GetField<string>("prfInformationCarrier");
                    var prfYear = ParseInt(reader.GetField("prfYear"));
                    // Every volume call passes 0 and the cleaner. The reserves loader, by
                    // contrast, calls ParseDouble with the text alone.
                    var prfPrdOilNetMillSm3 = ParseDouble(reader.GetField<string>("prfPrdOilNetMillSm3"), 0, cleaner: cleaner);
                    var prfPrdGasNetBillSm3 = ParseDouble(reader.GetField<string>("prfPrdGasNetBillSm3"), 0, cleaner: cleaner);
                    var prfPrdNGLNetMillSm3 = ParseDouble(reader.GetField<string>("prfPrdNGLNetMillSm3"), 0, cleaner: cleaner);
                    var prfPrdCondensateNetMillSm3 = ParseDouble(reader.GetField<string>("prfPrdCondensateNetMillSm3"), 0, cleaner: cleaner);
                    var prfPrdOeNetMillSm3 = ParseDouble(reader.GetField<string>("prfPrdOeNetMillSm3"), 0, cleaner: cleaner);
                    var prfPrdProducedWaterInFieldMillSm3 = ParseDouble(reader.GetField<string>("prfPrdProducedWaterInFieldMillSm3"), 0, cleaner: cleaner);


                    fields.Add(new FieldProduction(fldName, prfYear, prfPrdOilNetMillSm3, prfPrdGasNetBillSm3, prfPrdNGLNetMillSm3, prfPrdCondensateNetMillSm3, prfPrdOeNetMillSm3, prfPrdProducedWaterInFieldMillSm3));

                    count++;
                }

            }
            catch (DirectoryNotFoundException e)
            {
                Console.WriteLine(String.Format("Error reading Field Yearly production CSV file: {0}", e.Message));
            }
            catch (FileNotFoundException e)
            {
                Console.WriteLine(String.Format("Error reading Field Yearly production CSV file: {0}", e.Message));
            }
            catch (Exception e)
            {
                Console.WriteLine(String.Format("Error reading Field Yearly production CSV file at line {0} : {1}", count, e.Message));
            }
            return fields;
        }

        public void Save(string destination, IList<IFieldProduction> data)
        {
        }
    }
}
