/*
 * Parses the legacy RNB workbook layout, where each sheet whose name starts with Profil_, other
 * than Profil_Total, holds one production profile at fixed cell positions. Parse reads an asset
 * name from cell D7 of the general-info sheet, attaches it to every profile, and calls ParseSheet
 * for each matching sheet with a shared error list. ParseSheet reads the header cells for
 * discovery names, classification and currency. It then walks rows 39 to 114, adding yearly values
 * and zero-filling any gaps between years. It returns null when oil, gas or NGL base values are
 * missing.
 */
using FlexFramework.Excel;
using Dorvorio.Core.AuditInfo;
using Dorvorio.IO.utils;
using Dorvorio.Shared.Models.Generic.Currency;
using Dorvorio.Shared.Models.Generic.Time;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.ProductionProfiles;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dorvorio.Core.ExceptionHandling;
using Dorvorio.Core.Managers.AppManagers;

namespace Dorvorio.IO.ProductionProfiles
{
    public class RnbLegacyParser : IExcelParserStrategy
    {
        /// <summary>
        /// The asset name stays an empty string when the info sheet is absent or D7 cannot be read.
        /// A sheet that throws is logged, and the remaining sheets still parse.
        /// </summary>
        public (List<IProductionProfile> Profiles, List<ImportError> Errors) Parse(WorkBook workBook, string fileName, string source)
        {
            var parsedProfiles = new List<IProductionProfile>();
            var errors = new List<ImportError>();

            string asset = "";
            try
            {
                if (workBook.Contains("Generell info og kommentarer"))
                {
                    asset = FlexReaderUtils.TryParseString(workBook["Generell info og kommentarer"]["D7"]);
                }
            }
            catch (Exception)
            {
                errors.Add(new ImportError("Generell info og kommentarer", "D7", "Could not read asset name."));
            }

            for (int i = 0; i < workBook.Count; i++)
            {
                var sheet = workBook[i];
                // Both the prefix test and the Profil_Total test are case-sensitive. A sheet that
                // gives a null profile is left out without an error entry.
                if (sheet.Name.StartsWith("Profil_") && !sheet.Name.Equals("Profil_Total"))
                {
                    try
                    {
                        var profile = ParseSheet(sheet, fileName, source, errors);
                        if (profile != null)
                        {
                            profile.AssignAsset(new ContentReference(null, Guid.Empty, DataType.NotSet, asset));
                            parsedProfiles.Add(profile);
                        }
                    }
                    catch (Exception)
                    {
                        errors.Add(new ImportError(sheet.Name, "N/A", "Critical error reading sheet [" + sheet.Name + "]."));
                    }
                }
            }
            return (parsedProfiles, errors);
        }

        private IProductionProfile ParseSheet(WorkSheet sheet, string fileName, string source, List<ImportError> errors)
        {
            // Non-blank cells in H7 to H24 are joined with "+" in row order, because dataEnd is
            // exclusive. So H7 = "X" and H9 = "Y" give "X+Y", which becomes the profile's name.
            int dataStart = 7;
            int dataEnd = 25;
            string discovery = "";
            bool discoveryFirst = true;
            for (int row = dataStart; row < dataEnd; row++)
            {
                try
                {
                    if (sheet[$"H{row}"].Value != null && sheet[$"H{row}"].Value.ToString() != string.Empty)
                    {
                        if (!discoveryFirst) discovery += "+";
                        discovery += FlexReaderUtils.TryParseString(sheet[$"H{row}"]);
                        discoveryFirst = false;
                    }
                }
                catch (Exception)
                {
                    errors.Add(new ImportError(sheet.Name, $"H{row}", $"Error reading cell [H{row}] in [{sheet.Name}]"));
                }
            }

            ResourceClass resourceClass;
            try
            {
                // A failing read of I7 or J7 is logged, and that classification falls back to
                // Unknown.
                resourceClass = ExcelParsingUtils.ParseResourceClass(FlexReaderUtils.TryParseString(sheet["I7"]));
            }
            catch (Exception)
            {
                errors.Add(new ImportError(sheet.Name, "I7", $"Error reading cell [I7] in [{sheet.Name}]"));
                resourceClass = ResourceClass.Unknown;
            }
            
            ProjectCategory projectCategory;
            try
            {
                projectCategory = ExcelParsingUtils.ParseProjectCategory(FlexReaderUtils.TryParseString(sheet["J7"]));
            }
            catch (Exception)
            {
                errors.Add(new ImportError(sheet.Name, "J7", $"Error reading cell [J7] in [{sheet.Name}]"));
                projectCategory = ProjectCategory.Unknown;
            }
            
            // AT35 is split like AC1 in the 2026 layout: the first word, title-cased, is the unit
            // (default Millions) and the second is the code (default NOK). This step has no local
            // try, so an exception here ends the sheet in Parse's handler.
            var s = FlexReaderUtils.TryParseString(sheet["AT35"]).Split();
            if (!Enum.TryParse(CultureInfo.CurrentCulture.TextInfo.ToTitleCase(s[0].ToLower()), out CurrencyUnit CurrencyUnitParsed))
            {
                CurrencyUnitParsed = CurrencyUnit.Millions;
            }

            if (s.Length < 2 || !Enum.TryParse(s[1], out CurrencyCode CurrencyCodeParsed))
            {
                CurrencyCodeParsed = CurrencyCode.NOK;
            }
            
            TimeUnit TimeUnitParsed = TimeUnit.Days;
            // Each sheet gets a new Guid, and the time unit is fixed to Days.
            var id = Guid.NewGuid();

            var profile = new ProductionProfile(
                "Not set",
                Guid.Empty, 
                "Not set",
                "Not set",
                source, 
                fileName, 
                sheet.Name,
                discovery,
                TimeUnitParsed,
                CurrencyCodeParsed,
                CurrencyUnitParsed,
                resourceClass,
                projectCategory,
                AuditInfoUtils.GetCurrent(),
                id
            );

            int dataStartRow = 39;
            int dataEndRow = 115;
            // This tracks the last year written for this sheet only; -1 means nothing has been
            // written yet, so the first year never backfills.
            int lastYearProcessed = -1;

            // Data rows run from 39 to 114, since the end bound is exclusive.
            for (int row = dataStartRow; row < dataEndRow; row++)
            {
                try
                {
                    // A blank, non-integer or zero year in column H skips the row silently, with
                    // no error entry.
                    int.TryParse(sheet[$"H{row}"]?.Value?.ToString(), out int year);
                    if (year == 0) continue;

                    // Reads with useNaN return NaN when a cell is blank or non-numeric, and the
                    // rest return 0.0. The emptiness test below therefore accepts either as no
                    // value.
                    double oilSt = GetValue($"O{row}", double.NaN, useNaN: true);
                    double gasOth = GetValue($"P{row}", double.NaN, useNaN: true);
                    double gasInj = GetValue($"Q{row}", double.NaN, useNaN: true);
                    double gasFl = GetValue($"T{row}", double.NaN, useNaN: true);
                    double gasFuel = GetValue($"U{row}", double.NaN, useNaN: true);
                    double gasSold = GetValue($"V{row}", double.NaN, useNaN: true);
                    double gasEx = GetValue($"S{row}", double.NaN, useNaN: true);
                    double nglSt = GetValue($"R{row}", double.NaN, useNaN: true);
                    double waterOth = GetValue($"AT{row}", 0.0, useNaN: false);

                    double gasTotal = GetValue($"BK{row}", 0.0);
                    double capexDev = GetValue($"CK{row}", double.NaN, useNaN: true);
                    double opex = GetValue($"CP{row}", double.NaN, useNaN: true);
                    double opexFixed = GetValue($"EL{row}", 0.0);
                    double opexWell = GetValue($"EM{row}", 0.0);
                    double opexTrans = GetValue($"EN{row}", 0.0);
                    double opexFa = GetValue($"J{row}", 0.0);
                    // Tax is the sum of the BT and BU cells; a blank cell counts as 0.
                    double tax = GetValue($"BT{row}", 0.0) + GetValue($"BU{row}", 0.0);
                    double royalty = GetValue($"DD{row}", 0.0);


                    // Check if row is completely empty (no meaningful data)
                    if ((oilSt == 0 || double.IsNaN(oilSt)) && (gasOth == 0 || double.IsNaN(gasOth)) &&
                        (gasInj == 0 || double.IsNaN(gasInj)) && (gasFl == 0 || double.IsNaN(gasFl)) &&
                        (gasFuel == 0 || double.IsNaN(gasFuel)) && (gasSold == 0 || double.IsNaN(gasSold)) &&
                        (gasEx == 0 || double.IsNaN(gasEx)) && (nglSt == 0 || double.IsNaN(nglSt)) &&
                        waterOth == 0 && gasTotal == 0 &&
                        (capexDev == 0 || double.IsNaN(capexDev)) && (opex == 0 || double.IsNaN(opex)) &&
                        opexFixed == 0 && opexWell == 0 && opexTrans == 0 &&
                        (opexFa == 0 || double.IsNaN(opexFa)) && (tax == 0 || double.IsNaN(tax)) &&
                        (royalty == 0 || double.IsNaN(royalty)))
                    {
                        continue; // Skip completely blank rows
                    }

                    // Backfill missing years with zeros
                    if (lastYearProcessed != -1 && year > lastYearProcessed + 1)
                    {
                        // If the last year written was 2028 and this row is 2031, zero entries for
                        // 2029 and 2030 are added. Skipped rows never move lastYearProcessed, so
                        // the gaps they leave are filled here.
                        for (int missingYear = lastYearProcessed + 1; missingYear < year; missingYear++)
                        {
                            profile.AddProductionValues(missingYear, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d);
                            profile.AddCashFlowValues(missingYear, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d);
                            profile.AddEmissionValues(missingYear, 0.0d, 0.0d);
                        }
                    }

                    // NaN components are set to 0 before the sum, which is other + fuel + export +
                    // 1.9 × NGL. For example, 1 + 2 + 3 + 1.9 × 10 = 25.
                    double totalGasCalc = 0;
                    gasOth = double.IsNaN(gasOth) ? 0 : gasOth;
                    gasFuel = double.IsNaN(gasFuel) ? 0 : gasFuel;
                    gasEx = double.IsNaN(gasEx) ? 0 : gasEx;
                    nglSt = double.IsNaN(nglSt) ? 0 : nglSt;
                    totalGasCalc = gasOth + gasFuel + gasEx + (nglSt * 1.9);

                    // The sheet gives base values only: oil, sold gas, NGL and water in their series, the
                    // other gas streams through the summary; low, high and condensate stay 0.
                    profile.AddProductionValues(
                        year,
                        oilValueLow: 0,
                        oilValueBase: double.IsNaN(oilSt) ? 0 : oilSt,
                        oilValueHigh: 0,
                        gasValueLow: 0,
                        gasValueBase: double.IsNaN(gasSold) ? 0 : gasSold,
                        gasValueHigh: 0,
                        condValue: 0,
                        nglValue: nglSt,
                        waterValueBase: waterOth,
                        summaryValue: totalGasCalc
                    );


                    // The cash flow arguments are positional, so their order must match the
                    // parameter order of AddCashFlowValues. The last argument is always 0.
                    profile.AddCashFlowValues(
                        year,
                        double.IsNaN(gasTotal) ? 0 : gasTotal,
                        double.IsNaN(waterOth) ? 0 : waterOth,
                        double.IsNaN(tax) ? 0 : tax,
                        double.IsNaN(royalty) ? 0 : royalty,
                        double.IsNaN(opexWell) ? 0 : opexWell,
                        double.IsNaN(opexTrans) ? 0 : opexTrans,
                        double.IsNaN(opexFixed) ? 0 : opexFixed,
                        0
                    );

                    // Emission entries receive the CK and CP readings, with NaN turned to 0.
                    profile.AddEmissionValues(
                        year,
                        double.IsNaN(capexDev) ? 0 : capexDev,
                        double.IsNaN(opex) ? 0 : opex
                    );

                    // Updated only after all three writes succeed, so a row that throws does not
                    // move the backfill point. That row's error is logged and the loop goes on.
                    lastYearProcessed = year;
                }
                catch (Exception)
                {
                    errors.Add(new ImportError(sheet.Name, $"Row {row}", $"Error reading row {row} in sheet [{sheet.Name}]"));
                }
            }

            // A sheet is dropped, returning null, unless the gas, oil and NGL base series each
            // have at least one entry.
            if (profile.ProductionValues.GasValuesBase.Count == 0 ||
                profile.ProductionValues.OilValuesBase.Count == 0 ||
                profile.ProductionValues.NglValuesBase.Count == 0)
            {
                return null;
            }

            return profile;

            /// <summary>
            /// Safely parses a double from a specific cell address in the current FlexSheet.
            /// </summary>
            double GetValue(string address, double defaultValue = 0, bool useNaN = false)
            {
                // Parses the cell text with double.TryParse under the current culture. On blank or
                // unparseable text it returns NaN when useNaN is set, and defaultValue otherwise.
                string raw = GetRawString(address);

                if (!string.IsNullOrWhiteSpace(raw) && double.TryParse(raw, out var result))
                    return result;

                return useNaN ? double.NaN : defaultValue;
            }

            // Returns null for a missing cell, an unreadable value or any other exception, so
            // GetValue treats all of them like a blank cell.
            string GetRawString(string address)
            {
                try
                {
                    var cell = sheet[address];
                    if (cell == null) return null;

                    object val = null;
                    try
                    {
                        val = cell.Value;
                    }
                    catch (System.InvalidOperationException)
                    {
                        // FlexFramework can throw if it fails to unbox the standard cell as a generic numeric type.
                        return null;
                    }
                    
                    return val?.ToString();
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
