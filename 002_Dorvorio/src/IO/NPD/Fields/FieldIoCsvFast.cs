/*
 * Implements IFieldIo a second way: it reads the same fifteen field columns as FieldIoCsv, but
 * through FastCsvReader, taking values strictly in sequence instead of by column name. Load opens
 * the file and hands the reader an ISO-8859-1 encoding and the expected header names. For every
 * line that ParseNextLine reports, it pulls the values one after another, converts the dates and
 * the id, and builds a Field. No exceptions are caught, so any open or parse failure reaches the
 * caller and no partial list is returned.
 */
namespace Dorvorio.IO.NPD.Fields
{
    using Dorvorio.IO.Config;
    using Dorvorio.IO.utils;
    using Dorvorio.Models.NPD.Fields;
    using Dorvorio.Shared.Models.Internal.Utils;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public class FieldIoCsvFast : IFieldIo
    {
        private const int IDX_FIELD_NAME = 0;
        private const int IDX_OPERATOR_NAME = 1;
        private const int IDX_ACTIVITY_STATUS = 2;
        private const int IDX_DISCOVERY_WELLBORE = 3;
        private const int IDX_COMPLETION_DATE = 4;
        private const int IDX_MAIN_AREA = 5;
        private const int IDX_OWNER_KIND = 6;
        private const int IDX_OWNER_NAME = 7;
        private const int IDX_MAIN_SUPPLY_BASE = 8;
        private const int IDX_FACT_PAGE_URL = 13;
        private const int IDX_FACT_MAP_URL = 14;
        private const int IDX_DATE_MAIN_LEVEL_UPDATE = 15;
        private const int IDX_DATE_ALL_UPDATE = 16;
        private const int IDX_DATE_SYNC_NPD = 17;        

        public IList<IField> Load(string source)
        {
            IList<IField> results = new List<IField>();

            // Column names in the order the loop consumes them. The reader receives this array,
            // and the GetNextValue calls below rely on the same order.
            string[] headers =
            {
                "fldName",
                "cmpLongName",
                "fldCurrentActivitySatus",
                "wlbName",
                "wlbCompletionDate",
                "fldMainArea",
                "fldOwnerKind",
                "fldOwnerName",
                "fldMainSupplyBase",
                "fldNpdidField",
                "fldFactPageUrl",
                "fldFactMapUrl",
                "fldDateUpdated",
                "fldDateUpdatedMax",
                "DatesyncNPD"
            };

            // FileMode.Open throws FileNotFoundException when the file does not exist. This
            // constructor also requests read-write access with FileShare.Read, so a read-only
            // file, or one held open for writing elsewhere, cannot be loaded. Both using blocks
            // dispose the stream and the reader even when an exception escapes.
            using (var stream = new FileStream(source, FileMode.Open))
            using (var reader = new FastCsvReader(stream, Encoding.GetEncoding("iso-8859-1"), headers))
            {
                // Each call advances to the next line, and the body then takes exactly fifteen
                // values, one per header, in order.
                while (reader.ParseNextLine())
                {
                    // Every GetNextValue call consumes one column, so inserting, removing or
                    // reordering a call shifts all later values into the wrong variables.
                    string fldName = reader.GetNextValue();
                    string cmpLongName = reader.GetNextValue();
                    string fldCurrentActivitySatus = reader.GetNextValue();
                    string wlbName = reader.GetNextValue();

                    System.DateTime wlbCompletionDate = Conversions.ParseDate(reader.GetNextValue(), ConfigDataFormats.NPD_DATE_PATTERN);
                    string fldMainArea = reader.GetNextValue();
                    string fldOwnerKind = reader.GetNextValue();
                    string fldOwnerName = reader.GetNextValue();
                    string fldMainSupplyBase = reader.GetNextValue();
                    // The field id is the tenth value, between fldMainSupplyBase and
                    // fldFactPageUrl, as in the headers array.
                    int fldNpdidField = Conversions.ParseInt(reader.GetNextValue());
                    string fldFactPageUrl = reader.GetNextValue();
                    string fldFactMapUrl = reader.GetNextValue();

                    System.DateTime fldDateUpdated = Conversions.ParseDate(reader.GetNextValue(), ConfigDataFormats.NPD_DATE_PATTERN);
                    System.DateTime fldDateUpdatedMax = Conversions.ParseDate(reader.GetNextValue(), ConfigDataFormats.NPD_DATE_PATTERN);
                    // DatesyncNPD is the last of the fifteen values consumed per line.
                    System.DateTime datesyncNPD = Conversions.ParseDate(reader.GetNextValue(), ConfigDataFormats.NPD_DATE_PATTERN);

                    results.Add(new Field(fldName, cmpLongName, fldCurrentActivitySatus, wlbName,
                        wlbCompletionDate, fldMainArea, fldOwnerKind, fldOwnerName, fldMainSupplyBase, fldNpdidField,
                        fldFactPageUrl, fldFactMapUrl, fldDateUpdated, fldDateUpdatedMax, datesyncNPD));
                }
            }

            return results;
        }

        public void Save(string destination, IList<IField> fields)
        {
            throw new System.NotImplementedException();
        }
    }
}
