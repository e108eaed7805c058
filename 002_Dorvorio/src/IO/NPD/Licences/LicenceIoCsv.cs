/*
 * Reads licence rows from a caller-supplied TextReader holding comma-separated data and maps each
 * row's named columns onto a new Licence, keeping every row without filtering. The header must be
 * read before the loop so that columns resolve by name. Dates use the shared NPD pattern, areas go
 * through Conversions.ParseDouble and the licence id through Conversions.ParseInt. Any exception
 * stops reading and is logged through Unity with the running row number, and the licences already
 * built are returned. The CsvReader is disposed in a finally block whether reading succeeds or
 * not.
 */
using System.Collections.Generic;
using System.IO;

using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.IO.Config;
using Dorvorio.Models.NPD.Licences;
using UnityEngine;

// Shared
using Dorvorio.Shared.Models.Internal.Utils;

namespace Dorvorio.IO.NPD.Licences
{
    /// <summary>
    /// Loads product licence data from the Norwegian Petroleum Directory site using CSV raw data.
    /// </summary>
    public class LicenceIoCsv : ILicenceIo
    {
        /// <summary>
        /// Read a licence CSV file and load them.
        /// </summary>
        /// <param name="textReader">Reader on the source CSV data.</param>
        /// <returns>A list of licences.</returns>
        public IList<ILicence> Load(TextReader textReader)
        {
            // Returned even after a caught failure, so callers may receive only the rows read
            // before it.
            var licences = new List<ILicence>();
            var configuration = new Configuration
            {
                AllowComments = true,
                Delimiter = ",",
                TrimOptions = TrimOptions.InsideQuotes
            };
           

            // record count in case of error to help debug
            int rowCount = 1;
            // Not wrapped in a using declaration; the finally block below disposes it instead,
            // covering both normal completion and a caught exception.
            CsvReader csv = new CsvReader(new CsvParser(textReader, configuration));
            try
            {
                // read header 1
                csv.Read();
                csv.ReadHeader();

                while (csv.Read())                    
                {
                    ILicence licence = new Licence();
                    licence.ProductionLicense = csv.GetField<string>("prlName");
                    licence.LicensingActivity = csv.GetField<string>("prlLicensingActivityName");
                    licence.MainArea = csv.GetField<string>("prlMainArea");
                    licence.Status = csv.GetField<string>("prlStatus");
                    licence.StratigraphicalLicencing = csv.GetField<string>("prlStratigraphical");
                    // Unlike the area and licensee readers, these date parses pass no fallback
                    // value, so a blank or malformed date yields whatever this two-argument
                    // ParseDate overload returns.
                    licence.DateGranted = Conversions.ParseDate(csv.GetField<string>("prlDateGranted"), ConfigDataFormats.NPD_DATE_PATTERN);
                    licence.ProductionLicenceExpiryDate = Conversions.ParseDate(csv.GetField<string>("prlDateValidTo"), ConfigDataFormats.NPD_DATE_PATTERN);                   
                    licence.OriginalAreaKm2 = Conversions.ParseDouble(csv.GetField<string>("prlOriginalArea"));
                    licence.CurrentAreaKm2 = Conversions.ParseDouble(csv.GetField<string>("prlCurrentArea"));
                    licence.CurrentPhase = csv.GetField<string>("prlPhaseCurrent");
                    licence.ProductionLicenceId = Conversions.ParseInt(csv.GetField<string>("prlNpdidLicence"));
                    licence.FactPage = csv.GetField<string>("prlFactPageUrl");
                    licence.FactMaps = csv.GetField<string>("prlFactMapUrl");
                    licence.DateMainLevelUpdated = Conversions.ParseDate(csv.GetField<string>("prlDateUpdated"), ConfigDataFormats.NPD_DATE_PATTERN);
                    licence.DateAllUpdated = Conversions.ParseDate(csv.GetField<string>("prlDateUpdatedMax"), ConfigDataFormats.NPD_DATE_PATTERN);
                    licence.DateSynchedNpd = Conversions.ParseDate(csv.GetField<string>("DatesyncNPD"), ConfigDataFormats.NPD_DATE_PATTERN);
                    licences.Add(licence);
                    ++rowCount;               
                }
            }
            catch(System.Exception e)
            {
                // A single catch covers every failure, including a missing column; the loop stops
                // but the licences read so far are still returned.
                Debug.Log($"Error reading License CSV file at line {rowCount}: {e.Message}");
            }
            finally
            {
                // Runs after both success and failure, so the CsvReader built over the caller's
                // TextReader is released before the list is returned.
                csv.Dispose();
            }

            return licences;
        }
    }
}
