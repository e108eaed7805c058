/*
 * Reads yearly field production from a CSV file at a given path, decoded as ISO-8859-1, and
 * returns one FieldProduction per data row with the field name, year and net volumes. Columns are
 * looked up by their header names, so column order in the file does not matter, but a renamed or
 * absent column makes the row fail. A failure in the loop is written to the console with the data
 * row number, and the rows read before it are returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Models.NPD.Fields;
using Dorvorio.Shared.Models.Internal.Utils;
using UnityEngine;

namespace Dorvorio.IO.NPD.Fields
{
    public class FieldProductionYearlyIoCsv : IFieldProductionIo
    {
        public IList<IFieldProduction> Load(string source)
        {
            IList<IFieldProduction> productions = new List<IFieldProduction>();
            var config = new Configuration
            {
                AllowComments = true,
                Delimiter = ",",
                HasHeaderRecord = true,
                TrimOptions = TrimOptions.Trim
            };

            // Opened outside the try, so a missing file or directory is thrown to the caller
            // rather than reaching the catch blocks below. The reader is closed when Load returns.
            using TextReader reader = new StreamReader(source, Encoding.GetEncoding("iso-8859-1"));
            var parser = new CsvParser(reader, config);
            var csv = new CsvReader(parser);
            // Built with the characters ")" and "(". It is passed, together with 0.0, to every
            // volume conversion below.
            var cleaner = new Shared.Models.NOD.Prospect.StandardStringNumberCleaner(new string[] { ")", "(" });

            int line = 1;
            try
            {
                csv.Read();
                csv.ReadHeader();

                while (csv.Read())
                {
                    var fieldName = csv.GetField<string>("prfInformationCarrier");
                    // The non-generic GetField returns the raw string, the same as the
                    // GetField<string> calls used for the other columns.
                    var year = Conversions.ParseInt(csv.GetField("prfYear"));
                    var oilNet = Conversions.ParseDouble(csv.GetField<string>("prfPrdOilNetMillSm3"), 0.0, cleaner);
                    var gasNet = Conversions.ParseDouble(csv.GetField<string>("prfPrdGasNetBillSm3"), 0.0, cleaner);
                    var nglNet = Conversions.ParseDouble(csv.GetField<string>("prfPrdNGLNetMillSm3"), 0.0, cleaner);
                    var condensateNet = Conversions.ParseDouble(csv.GetField<string>("prfPrdCondensateNetMillSm3"), 0.0, cleaner);
                    var oeNet = Conversions.ParseDouble(csv.GetField<string>("prfPrdOeNetMillSm3"), 0.0, cleaner);
                    var inFieldMillSm3 = Conversions.ParseDouble(csv.GetField<string>("prfPrdProducedWaterInFieldMillSm3"), 0.0, cleaner);

                    // The arguments follow the column reads above: oil, gas, NGL, condensate, oil
                    // equivalents, then produced water.
                    productions.Add(new Models.NPD.Fields.FieldProduction(fieldName, year, oilNet, gasNet, nglNet, condensateNet, oeNet, inFieldMillSm3));

                    line += 1;
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                Console.WriteLine($"Error reading Field Yearly production CSV file: {ex.Message}");
            }
            catch (FileNotFoundException ex)
            {
                Console.WriteLine($"Error reading Field Yearly production CSV file: {ex.Message}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error reading Field Yearly production CSV file at line {line} : {ex.Message}");
            }

            return productions;
        }

        public void Save(string destination, IList<IFieldProduction> data)
        {
        }
    }
}
