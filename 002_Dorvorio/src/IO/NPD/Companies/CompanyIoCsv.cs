/*
 * Turns a comma-separated company table into a list of Company objects, reading every data row by
 * fixed column position after skipping the header. Load takes an already open TextReader and
 * closes it in the finally block, so the caller hands the reader over and must not use it
 * afterwards. Any failure stops the reading and is logged through Unity's Debug.Log with the row
 * count reached, and the companies parsed before it are still returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using Dorvorio.IO;
using Dorvorio.Models.NPD.Companies;
using Dorvorio.Shared.Models.Internal.Utils;
using UnityEngine;

namespace Dorvorio.IO.NPD.Companies
{
    public class CompanyIoCsv : ICompanyIo
    {
        /// <summary>
        /// These are zero-based column positions. The header is read but not used to find columns,
        /// so a file whose columns are reordered is read into the wrong fields without any error.
        /// </summary>
        private const int IDX_COMPANY_LONG_NAME = 0;
        private const int IDX_COMPANY_ORG_NUMBER_BRREG = 1;
        private const int IDX_COMPANY_SHORT_NAME = 2;
        private const int IDX_COMPANY_NATION = 3;
        private const int IDX_COMPANY_SURVEY_PREFIX = 4;
        private const int IDX_COMPANY_NPDID = 5;
        private const int IDX_COMPANY_LICENCE_OPERATOR_CURRENT = 6;
        private const int IDX_COMPANY_LICENCE_OPERATOR_FORMER = 7;
        private const int IDX_COMPANY_LICENCE_LICENCEE_CURRENT = 8;
        private const int IDX_COMPANY_LICNECE_LICENCEE_FORMER = 9;
        private const int IDX_DATESYNC_NPD = 10;

        public IList<ICompany> Load(TextReader reader)
        {
            IList<ICompany> companiesLoaded = new List<ICompany>();

            var config = new Configuration
            {
                AllowComments = true,
                Delimiter = ",",
                TrimOptions = TrimOptions.Trim
            };

            var parser = new CsvParser(reader, config);
            var csv = new CsvReader(parser);

            // Counts data rows, not file lines, because the header is not counted. If the third
            // data row fails, the log reports 3.
            int line = 1;
            try
            {
                // The first Read loads the header record so that ReadHeader can take it. Without
                // it, the header would be parsed as a company.
                csv.Read();
                csv.ReadHeader();

                while (csv.Read())
                {
                    var longName = csv.GetField<string>(IDX_COMPANY_LONG_NAME);
                    var orgNumberBrreg = Conversions.ParseInt(csv.GetField<string>(IDX_COMPANY_ORG_NUMBER_BRREG));
                    var shortName = csv.GetField<string>(IDX_COMPANY_SHORT_NAME);
                    var nation = csv.GetField<string>(IDX_COMPANY_NATION);
                    var surveyPrefix = csv.GetField<string>(IDX_COMPANY_SURVEY_PREFIX);
                    var npdId = Conversions.ParseInt(csv.GetField(IDX_COMPANY_NPDID));
                    var licenceOperatorCurrent = csv.GetField<string>(IDX_COMPANY_LICENCE_OPERATOR_CURRENT);
                    var licenceOperatorPrevious = csv.GetField<string>(IDX_COMPANY_LICENCE_OPERATOR_FORMER);
                    var licenceLicenseeCurrent = csv.GetField<string>(IDX_COMPANY_LICENCE_LICENCEE_CURRENT);
                    var licenceLicenseePrevious = csv.GetField<string>(IDX_COMPANY_LICNECE_LICENCEE_FORMER);
                    var dateSyncNpd = Conversions.ParseDate(csv.GetField<string>(IDX_DATESYNC_NPD), Config.ConfigDataFormats.NPD_DATE_PATTERN);

                    // The constructor takes the organisation number first, ahead of the long name
                    // that sits in column 0.
                    companiesLoaded.Add(new Company(orgNumberBrreg, longName, shortName, nation, surveyPrefix, npdId, licenceOperatorCurrent, licenceOperatorPrevious, licenceLicenseeCurrent, licenceLicenseePrevious, dateSyncNpd));

                    line++;
                }
            }
            catch (Exception ex)
            {
                Debug.Log(string.Format("Error reading Company CSV file at line {0} : {1}", line, ex.Message));
            }
            finally
            {
                reader.Close();
            }

            return companiesLoaded;
        }
    }
}
