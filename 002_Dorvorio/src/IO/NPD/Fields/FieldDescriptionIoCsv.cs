/*
 * Reads field description rows from an ISO-8859-1 CSV file into FieldDescription objects. Every
 * value is kept as trimmed text, including the update and sync dates. Errors are printed to the
 * console and the rows read before them are returned. The underlying StreamReader is closed in a
 * finally block in either case.
 */
namespace Dorvorio.IO.NPD.Fields
{
    using Dorvorio.IO;
    using Dorvorio.Models.NPD.Fields;
    using CsvHelper;
    using CsvHelper.Configuration;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public class FieldDescriptionIoCsv : IFieldDescriptionIo
    {
        public IList<IFieldDescription> Load(string fieldDescriptionSource)
        {
            IList<IFieldDescription> results = new List<IFieldDescription>();

            // No TrimOptions are set here, so each value is trimmed by hand as it is read.
            Configuration config = new Configuration();
            config.AllowComments = true;
            config.Delimiter = ",";

            StreamReader fileReader = null;
            int line = 0;
            try
            {
                fileReader = new StreamReader(fieldDescriptionSource, Encoding.GetEncoding("iso-8859-1"));
                // The CsvReader itself is not disposed; closing fileReader in the finally block is
                // what releases the file.
                var reader = new CsvReader(new CsvParser(fileReader, config));

                reader.Read();
                reader.ReadHeader();

                line = 1;
                while (reader.Read())
                {
                    string fldName = reader.GetField<string>("fldName").Trim();
                    string fldDescriptionHeading = reader.GetField<string>("fldDescriptionHeading").Trim();
                    string fldDescriptionText = reader.GetField<string>("fldDescriptionText").Trim();
                    string fldDescriptionDateUpdated = reader.GetField<string>("fldDescriptionDateUpdated").Trim();
                    // The lookup uses DatesyncNPD with a capital D. Header matching is
                    // case-sensitive under this configuration, so the spelling must match the file
                    // exactly.
                    string datesyncNPD = reader.GetField<string>("DatesyncNPD").Trim();

                    results.Add(new FieldDescription(fldName, fldDescriptionHeading, fldDescriptionText, fldDescriptionDateUpdated, datesyncNPD));
                    line++;
                }
            }
            catch (FileNotFoundException)
            {
                Console.WriteLine("Cvs file not found: " + fieldDescriptionSource);
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Error reading Field description CSV file at line {0} : {1}", line, e.Message));
            }
            finally
            {
                if (fileReader != null)
                {
                    fileReader.Close();
                }
            }

            return results;
        }

        public void Save(string destination, IList<IFieldDescription> fieldDescriptions)
        {
            throw new System.NotImplementedException();
        }
    }
}
