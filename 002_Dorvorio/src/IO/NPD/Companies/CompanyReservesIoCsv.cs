/*
 * Reads companies' remaining reserves per field from a CSV file at a given path, decoded as
 * ISO-8859-1, and returns one CompanyReserve per data row. Columns are taken by fixed position
 * after the header is skipped. Every column is read with TryGetField, so an empty or unparsable
 * value falls back to a placeholder instead of stopping the load. Errors that do escape, such as a
 * missing file or a bad record, are written to the console and the rows read so far are returned,
 * so an unreadable file yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.Models.NPD.Companies;
using Dorvorio.Models.NPD.Fields;
using Dorvorio.Shared.Models.Internal.Utils;
using UnityEngine;

namespace Dorvorio.IO.NPD.Companies
{
    public class CompanyReservesIoCsv : ICompanyReservesIo
    {
        /// <summary>
        /// These are zero-based positions. Header names are ignored, so these constants must follow
        /// the file's column order.
        /// </summary>
        private const int IDX_COMPANY_LONG_NAME = 0;
        private const int IDX_FIELD_NAME = 1;
        private const int IDX_REMAINING_OIL = 2;
        private const int IDX_REMAINING_GAS = 3;
        private const int IDX_REMAINING_NGL = 4;
        private const int IDX_REMAINING_CONDENSATE = 5;
        private const int IDX_REMAINING_OILEQUIVILANTS = 6;
        private const int IDX_OFFICIAL_ESTIMATION_DATE = 7;
        private const int IDX_COMPANY_SHARE = 8;
        private const int IDX_NPD_ID_FIELD = 9;
        private const int IDX_NPD_ID_COMPANY = 10;
        private const int IDX_DATESYNC_NPD = 11;

        public IList<ICompanyReserve> Load(string source)
        {
            IList<ICompanyReserve> reservesLoaded = new List<ICompanyReserve>();

            var config = new Configuration
            {
                AllowComments = true,
                Delimiter = ",",
                TrimOptions = TrimOptions.Trim
            };

            int line = 1;
            try
            {
                // Opening the file inside the try lets a missing file or directory reach the
                // matching catch blocks below instead of the caller.
                using var parser = new CsvParser(new StreamReader(source, Encoding.GetEncoding("iso-8859-1")), config);
                var csv = new CsvReader(parser);
                string fieldName;
                string companyName;
                double remainingOil;
                double remainingGas;
                double remainingNGL;
                double remainingCondensate;
                double remainingOilEquivilants;
                DateTime minDate;
                double typeOfCompanyInterest;
                int fldNpdIDField;
                int cmpNpdIDCompany;
                DateTime synced;

                csv.Read();
                csv.ReadHeader();

                while (csv.Read())
                {
                    // Missing text columns become the marker "VALUE MISSING" and missing numbers
                    // become 0, so further on a reserve of 0 cannot be told apart from an absent
                    // value.
                    if (!csv.TryGetField<string>(IDX_COMPANY_LONG_NAME, out companyName))
                    {
                        companyName = "VALUE MISSING";
                    }
                    if (!csv.TryGetField<string>(IDX_FIELD_NAME, out fieldName))
                    {
                        fieldName = "VALUE MISSING";
                    }
                    if (!csv.TryGetField<double>(IDX_REMAINING_OIL, out remainingOil))
                    {
                        remainingOil = 0;
                    }
                    if (!csv.TryGetField<double>(IDX_REMAINING_GAS, out remainingGas))
                    {
                        remainingGas = 0;
                    }
                    if (!csv.TryGetField<double>(IDX_REMAINING_NGL, out remainingNGL))
                    {
                        remainingNGL = 0;
                    }
                    if (!csv.TryGetField<double>(IDX_REMAINING_CONDENSATE, out remainingCondensate))
                    {
                        remainingCondensate = 0;
                    }
                    if (!csv.TryGetField<double>(IDX_REMAINING_OILEQUIVILANTS, out remainingOilEquivilants))
                    {
                        remainingOilEquivilants = 0;
                    }
                    // Dates here go through CsvHelper's own DateTime conversion, not the NPD date
                    // pattern the other loaders use. When that fails, the value is
                    // default(DateTime), which is DateTime.MinValue.
                    if (!csv.TryGetField<DateTime>(IDX_OFFICIAL_ESTIMATION_DATE, out minDate))
                    {
                        minDate = new DateTime();
                    }
                    if (!csv.TryGetField<double>(IDX_COMPANY_SHARE, out typeOfCompanyInterest))
                    {
                        typeOfCompanyInterest = 0;
                    }
                    if (!csv.TryGetField<int>(IDX_NPD_ID_FIELD, out fldNpdIDField))
                    {
                        fldNpdIDField = 0;
                    }
                    if (!csv.TryGetField<int>(IDX_NPD_ID_COMPANY, out cmpNpdIDCompany))
                    {
                        cmpNpdIDCompany = 0;
                    }
                    if (!csv.TryGetField<DateTime>(IDX_DATESYNC_NPD, out synced))
                    {
                        synced = new DateTime();
                    }

                    // The constructor takes the field name before the company name, the reverse of
                    // the column order.
                    reservesLoaded.Add(new CompanyReserve(fieldName, companyName, remainingOil, remainingGas, remainingNGL, remainingCondensate, remainingOilEquivilants, minDate, typeOfCompanyInterest, fldNpdIDField, cmpNpdIDCompany, synced));

                    // Counts data rows from 1 after the header, so the last catch reports the data
                    // row that failed.
                    line += 1;
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                Console.WriteLine($"Error reading CompanyReserves CSV file: {ex.Message}");
            }
            catch (FileNotFoundException ex)
            {
                Console.WriteLine($"Error reading CompanyReserves CSV file: {ex.Message}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error reading CompanyReserves CSV file at line {line} : {ex.Message}");
            }

            return reservesLoaded;
        }
    }
}
