/*
 * Reads a comma-separated table of fields into a list with one Field per data row. Load opens the
 * file as ISO-8859-1 and reads the header first, so that each column can be fetched by name. It
 * converts dates with the shared NPD date pattern and the field id with ParseInt, then builds each
 * Field from fifteen values. Load never throws to the caller: any failure is written to the
 * console, and the rows read before it are returned.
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
    public class FieldIoCsv : IFieldIo
    {
        public IList<IField> Load(string source)
        {
            IList<IField> fields = new List<IField>();
            // The invariant culture keeps parsing the same on every machine locale. Trimming
            // strips the spaces around each value before the conversion helpers see it.
            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                AllowComments = true,
                Delimiter = ",",
                HasHeaderRecord = true,
                TrimOptions = TrimOptions.Trim
            };

            int count = 1;
            try
            {
                using CsvReader reader = new CsvReader(new CsvParser(new StreamReader(source, System.Text.Encoding.GetEncoding("iso-8859-1")), csvConfig));

                // The first Read moves onto the header row and ReadHeader records its names. The
                // name lookups below depend on this pair.
                reader.Read();
                reader.ReadHeader();
                while (reader.Read())
                {
                    var fldName = reader.GetField<string>("fldName");
                    var cmpLongName = reader.GetField<string>("cmpLongName");
                    var fldCurrentActivitySatus = reader.GetField<string>("fldCurrentActivitySatus");
                    var wlbName = reader.GetField<string>("wlbName");
                    var wlbCompletionDate = ParseDate(reader.GetField<string>("wlbCompletionDate"), ConfigDataFormats.NPD_DATE_PATTERN);
                    var fldMainArea = reader.GetField<string>("fldMainArea");
                    var fldOwnerKind = reader.GetField<string>("fldOwnerKind");
                    var fldOwnerName = reader.GetField<string>("fldOwnerName");
                    var fldMainSupplyBase = reader.GetField<string>("fldMainSupplyBase");
                    // The field id is the only column here converted to an integer. The text
                    // columns are kept exactly as read.
                    int fldNpdidField = ParseInt(reader.GetField("fldNpdidField"));
                    var fldFactPageUrl = reader.GetField<string>("fldFactPageUrl");
                    var fldFactMapUrl = reader.GetField<string>("fldFactMapUrl");
                    var fldDateUpdated = ParseDate(reader.GetField<string>("fldDateUpdated"), ConfigDataFormats.NPD_DATE_PATTERN);
                    var fldDateUpdatedMax = ParseDate(reader.GetField<string>("fldDateUpdatedMax"), ConfigDataFormats.NPD_DATE_PATTERN);
                    var DatesyncNPD = ParseDate(reader.GetField<string>("DatesyncNPD"), ConfigDataFormats.NPD_DATE_PATTERN);


                    fields.Add(new Field(fldName, cmpLongName, fldCurrentActivitySatus, wlbName, wlbCompletionDate,
                        fldMainArea, fldOwnerKind, fldOwnerName, fldMainSupplyBase, fldNpdidField, fldFactPageUrl,
                        fldFactMapUrl, fldDateUpdated, fldDateUpdatedMax, DatesyncNPD));

                    count++;
                }
            }
            catch (DirectoryNotFoundException e)
            {

                Console.WriteLine("Error reading Field CSV file: " + e.Message);
            }
            catch (FileNotFoundException e)
            {
                Console.WriteLine("Error reading Field CSV file: " + e.Message);
            }
            catch (Exception e)
            {

                // Any other error stops the loop, whether it comes from a conversion or from a
                // column lookup. The list keeps every row added before it, so the caller gets a
                // partial result and no signal other than this line.
                System.Console.WriteLine(String.Format("Error reading Field CSV file at line {0} : {1}", count, e.Message));
            }
            return fields;
        }

        public void Save(string destination, IList<IField> fields)
        {
            throw new NotImplementedException();
        }
    }
}
