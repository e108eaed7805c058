using System.Collections.Generic;
using System.IO;
using System.Text;

using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Models.NPD.Licences;

using UnityEngine;

namespace Dorvorio.IO.NPD.Licences
{
    /// <summary>
    /// Loads licences drilling status data from the Norwegian Petroleum Directory site using CSV raw data.
    /// </summary>
    public class LicenceDrillStatusIoCsv : ILicenceDrillStatusIo
    {
        /// <summary>
        /// Read a licence drilling status CSV file and load them.
        /// </summary>
        /// <param name="source">Path to the source CSV file.</param>
        /// <returns>A list of licences drilling status.</returns>
        public IList<ILicenceDrillStatus> Load(string source)
        {
            // Rows loaded before a failure are returned.
            var licenceDrillStatuss = new List<ILicenceDrillStatus>();
            
            // configuration
            var configuration = new Configuration();
            configuration.AllowComments = true;
            configuration.Delimiter = ",";
            configuration.TrimOptions = TrimOptions.InsideQuotes;
           
            // record count in case of error to help debug
            int rowCount = 1;
            // This export is read as ISO-8859-1, unlike the UTF-8 files, so accented column names
            // and values decode correctly; the encoding must be available at run time.
            using CsvReader csv = new CsvReader(new CsvParser(new StreamReader(source, Encoding.GetEncoding("iso-8859-1")), configuration));
            try
            {
                // read header 1
                csv.Read();
                csv.ReadHeader();

                // records
                while (csv.Read())
                {
                     // Column names are Norwegian and include a space; they must match the header
                     // text exactly.
                     string name = csv.GetField<string>("Utvinningstillatelse");
                     string drillStatus = csv.GetField<string>("Bore status");
                     
                     LicenceDrillStatus licenceDrillStatus = new LicenceDrillStatus(name, drillStatus);
                     licenceDrillStatuss.Add(licenceDrillStatus);
                     ++rowCount;               
                }
            }
            catch(DirectoryNotFoundException ex)
            {
                // File errors here are logged at info level, not as warnings or errors.
                Debug.Log($"Error reading License Drill Status CSV file: {ex.Message}");
            }
            catch(FileNotFoundException ex)
            {
                Debug.Log($"Error reading License Drill Status CSV file: {ex.Message}");
            }
            catch(System.Exception e)
            {
                // rowCount counts the header plus completed rows, so it names the row that failed.
                Debug.Log($"Error reading License Drill Status CSV file at line {rowCount} : {e.Message}");
            }

            return licenceDrillStatuss;
        }
    }
}
