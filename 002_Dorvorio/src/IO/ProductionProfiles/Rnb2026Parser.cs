/*
 * Parses the 2026 RNB workbook layout into production profiles, one for each distinct pair of
 * discovery and well licensee in the NodProfiles sheet. Parse first builds a lookup from the
 * C8RNBScopeOutput sheet that maps production profile IDs to a resource class and a project
 * category. It then walks NodProfiles from row 7, creating a profile the first time a pair appears
 * and appending yearly production, cash flow and emission values to it. Both the profile ID and
 * the year come from the %-separated LookupID in column I. Cell reads fall back to empty strings
 * or 0.0, and failing rows become ImportError entries so one bad row does not stop the import.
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
namespace Dorvorio.IO.ProductionProfiles
{
    /// <summary>
    /// Handles parsing of the updated RNB Excel format (2026).
    /// Uses a joined two-sheet architecture (NodProfiles and C8RNBScopeOutput) 
    /// to accurately group and map resource class parameters.
    /// </summary>
    public class Rnb2026Parser : IExcelParserStrategy
    {
        /// <summary>
        /// A missing NodProfiles sheet ends the parse with an empty list. A missing template sheet
        /// only leaves every classification as Unknown. All errors collected along the way are
        /// returned with the profiles that pass the final check.
        /// </summary>
        public (List<IProductionProfile> Profiles, List<ImportError> Errors) Parse(WorkBook workBook, string fileName, string source)
        {
            var errors = new List<ImportError>();
            var parsedProfiles = new Dictionary<string, IProductionProfile>();

            if (!workBook.Contains("NodProfiles"))
            {
                errors.Add(new ImportError("N/A", "N/A", "Required sheet 'NodProfiles' not found."));
                return (new List<IProductionProfile>(), errors);
            }

            var mainSheet = workBook["NodProfiles"];
            int dataStartRow = 7; // The first row containing data

            // Temporary cache to track last year processed per profile
            Dictionary<string, int> lastYearProc = new Dictionary<string, int>();

            // Template Sheet Mapping (Production ID -> Metadata)
            var templateMapping = new Dictionary<string, (ResourceClass Resource, ProjectCategory Category)>();
            
            if (workBook.Contains("C8RNBScopeOutput"))
            {
                var templateSheet = workBook["C8RNBScopeOutput"];
                // Template rows run from row 3 to the sheet's row count. The first row seen for an
                // ID wins and later duplicates are ignored. A row that throws is logged and the
                // loop goes on.
                for (int i = 3; i <= templateSheet.Rows.Count; i++)
                {
                    try
                    {
                        string id = SafeParseString(templateSheet, $"F{i}"); // Column F: Production profile ID
                        if (!string.IsNullOrEmpty(id))
                        {
                            string resClassRaw = SafeParseString(templateSheet, $"J{i}"); // Resource class
                            string catRaw = SafeParseString(templateSheet, $"K{i}");      // Project category
                            
                            var resClass = ExcelParsingUtils.ParseResourceClass(resClassRaw);
                            var cat = ExcelParsingUtils.ParseProjectCategory(catRaw);
                            
                            if (!templateMapping.ContainsKey(id))
                            {
                                templateMapping.Add(id, (resClass, cat));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new ImportError("C8RNBScopeOutput", $"Row {i}", $"Error processing template row: {ex.Message}"));
                    }
                }
            }
            else
            {
                errors.Add(new ImportError("N/A", "N/A", "Required sheet 'C8RNBScopeOutput' not found. ResourceClass and ProjectCategory will be 'Unknown'."));
            }

            // Process main iteration loop (row continuous)
            for (int r = dataStartRow; r <= mainSheet.Rows.Count; r++)
            {
                try
                {
                    string discovery = SafeParseString(mainSheet, $"E{r}");
                    string wellLicensee = SafeParseString(mainSheet, $"G{r}");

                    // Header rows are often split across rows or merged, so skip if missing critical identifiers
                    if (string.IsNullOrWhiteSpace(discovery) || string.IsNullOrWhiteSpace(wellLicensee))
                        continue;

                    // composite key for grouping
                    string groupKey = $"{discovery}_{wellLicensee}";

                    // The group key joins discovery and licensee with an underscore, so E = "A"
                    // and G = "B" give "A_B". Every row with that pair adds years to the same
                    // profile.
                    IProductionProfile profile;
                    
                    string lookupIdRaw = SafeParseString(mainSheet, $"I{r}");
                    string profileIdSig = ExtractIdFromLookupId(lookupIdRaw);
                    
                    var resClass = ResourceClass.Unknown;
                    var cat = ProjectCategory.Unknown;

                    // An ID missing from the map, or a LookupID with fewer than three fields,
                    // leaves both values Unknown. Classification is applied only when the profile
                    // is created, so later rows of the same group cannot change it.
                    if (!string.IsNullOrEmpty(profileIdSig) && templateMapping.ContainsKey(profileIdSig))
                    {
                        resClass = templateMapping[profileIdSig].Resource;
                        cat = templateMapping[profileIdSig].Category;
                    }
                    
                    #region new profile or existing profile
                    if (!parsedProfiles.ContainsKey(groupKey))
                    {
                        // Using generic defaults mirroring RnbLegacyParser
                        var s = FlexReaderUtils.TryParseString(mainSheet["AC1"]).Split();
                        // Cell AC1 is split on whitespace. The first word, title-cased, names the
                        // CurrencyUnit and the second the CurrencyCode, so "MILLIONS NOK" gives
                        // Millions and NOK. An unknown first word falls back to Millions, and a
                        // missing or unknown second word to NOK. The same sheet-wide cell is read
                        // for every new profile.
                        if (!Enum.TryParse(CultureInfo.CurrentCulture.TextInfo.ToTitleCase(s[0].ToLower()), out CurrencyUnit CurrencyUnitParsed))
                        {
                            CurrencyUnitParsed = CurrencyUnit.Millions;
                        }

                        if (s.Length < 2 || !Enum.TryParse(s[1], out CurrencyCode CurrencyCodeParsed))
                        {
                            CurrencyCodeParsed = CurrencyCode.NOK;
                        }
                        
                        // The time unit is fixed to Days; nothing in the sheet sets it.
                        TimeUnit TimeUnitParsed = TimeUnit.Days;
   
                        // The profile is named after the well licensee, not the discovery, and
                        // each profile gets a fresh Guid.
                        profile = new ProductionProfile(
                            "Not set",
                            Guid.Empty,                  // UserId
                            "Not set",                   // UserName
                            "Not set",                   // BusinessArea
                            source,         
                            fileName,
                            mainSheet.Name,              // SheetName
                            wellLicensee,                 // ProductionProfileName
                            TimeUnitParsed,
                            CurrencyCodeParsed,
                            CurrencyUnitParsed,
                            resClass,
                            cat,
                            AuditInfoUtils.GetCurrent(),
                            Guid.NewGuid()
                        );
                       
                        // The discovery text becomes the asset reference, with an empty Guid and
                        // type NotSet.
                        profile.AssignAsset(new ContentReference(null, Guid.Empty, DataType.NotSet, discovery));
                        
                        parsedProfiles.Add(groupKey, profile);
                        // -1 marks a group with no year written yet, so its first row never
                        // triggers backfill.
                        lastYearProc.Add(groupKey, -1);
                    }
                    else
                    {
                        profile = parsedProfiles[groupKey];
                    }
                    
                    #endregion

                    // Get Year safely
                    int year = 0;
                    // A blank LookupID, one with fewer than four fields, or a non-numeric fourth
                    // field leaves year at 0, and the row is logged and skipped. A profile created
                    // for that row remains and is dropped at the end if it never gets values.
                    if (!string.IsNullOrWhiteSpace(lookupIdRaw))
                    {
                        var lookupParts = lookupIdRaw.Split('%');
                        if (lookupParts.Length >= 4)
                        {
                            int.TryParse(lookupParts[3].Trim(), out year);
                        }
                    }
                    
                    if (year == 0)
                    {
                        errors.Add(new ImportError(mainSheet.Name, $"I{r}", $"Could not parse year from LookupID: '{lookupIdRaw}'"));
                        continue;
                    }

                    // PARSE MAPPED COLUMNS
                    double oilSt = SafeParseDouble(mainSheet, $"K{r}");
                    // SafeParseDouble returns 0.0 for blank or unparseable cells, so a missing
                    // value reads as zero.
                    double gasOth = SafeParseDouble(mainSheet, $"P{r}");
                    double gasInj = SafeParseDouble(mainSheet, $"Q{r}");
                    double gasFl = SafeParseDouble(mainSheet, $"R{r}");
                    double gasFuel = SafeParseDouble(mainSheet, $"S{r}");
                    double gasSold = SafeParseDouble(mainSheet, $"T{r}");
                    double gasEx = SafeParseDouble(mainSheet, $"U{r}");
                    double nglSt = SafeParseDouble(mainSheet, $"V{r}");
                    double waterOth = SafeParseDouble(mainSheet, $"W{r}");

                    // Replace NaN with 0 for math purposes during addition
                    gasInj = double.IsNaN(gasInj) ? 0 : gasInj;
                    nglSt = double.IsNaN(nglSt) ? 0 : nglSt;
                    gasSold = double.IsNaN(gasSold) ? 0 : gasSold;
                    gasFuel = double.IsNaN(gasFuel) ? 0 : gasFuel;
                    
                    // Summary gas is injected + NGL + sold + 1.9 × fuel. For example, 2 + 1 + 5 +
                    // 1.9 × 10 = 27.
                    double gasTotalCalc = gasInj + nglSt + gasSold + (gasFuel * 1.9);

                    // Cash Flow
                    double capexDev = SumColumnRange(mainSheet, r, "AD", "AP", errors);
                    // Capex sums the 13 cells AD through AP, opex sums the 14 cells AQ through BD,
                    // and tax adds BE and BF, all from this row.
                    double opex = SumColumnRange(mainSheet, r, "AQ", "BD", errors);
                    double tax = SafeParseDouble(mainSheet, $"BE{r}") + SafeParseDouble(mainSheet, $"BF{r}");

                    // These cash flow components have no source column in this layout and are
                    // always written as 0.
                    double opexFixed = 0; // Placeholder
                    double opexWell = 0;  // Placeholder
                    double opexTrans = 0; // Placeholder
                    double opexFa = 0;    // Placeholder
                    double royalty = 0;   // Placeholder
                    // ARO comes from BR and EIA tracking from BX; both are written as emission
                    // values below.
                    double aro = SafeParseDouble(mainSheet, $"BR{r}");
                    double eiaTracking = SafeParseDouble(mainSheet, $"BX{r}");

                    // Check if row is completely empty (no meaningful data)
                    if (oilSt == 0 && double.IsNaN(gasOth) && double.IsNaN(gasInj) && double.IsNaN(gasFl) && double.IsNaN(gasEx) && double.IsNaN(nglSt) && double.IsNaN(waterOth) && double.IsNaN(gasSold) && double.IsNaN(gasFuel) && capexDev == 0 && opex == 0 && tax == 0 && royalty == 0 && aro == 0 && eiaTracking == 0)
                    {
                        continue; // Skip completely blank rows
                    }

                    // Backfill missing years per profile
                    int prev = lastYearProc[groupKey];
                    // If this group's previous year was 2028 and this row is 2031, zero entries
                    // for 2029 and 2030 are added first. A year equal to or earlier than the
                    // previous one gets no backfill and is written as it is.
                    if (prev != -1 && year > prev + 1)
                    {
                        for (int missingYear = prev + 1; missingYear < year; missingYear++)
                        {
                            profile.AddProductionValues(missingYear, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d);
                            profile.AddCashFlowValues(missingYear, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d, 0.0d);
                            profile.AddEmissionValues(missingYear, 0.0d, 0.0d);
                        }
                    }

                    // Map to Profile data containers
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
                        nglValue: double.IsNaN(nglSt) ? 0 : nglSt,
                        waterValue: double.IsNaN(waterOth) ? 0 : waterOth, 
                        summaryValue: gasTotalCalc
                    );

                    // The cash flow arguments are positional, so their order must match the
                    // parameter order of AddCashFlowValues.
                    profile.AddCashFlowValues(
                        year, 
                        double.IsNaN(opex) ? 0 : opex, 
                        double.IsNaN(capexDev) ? 0 : capexDev, 
                        double.IsNaN(tax) ? 0 : tax, 
                        double.IsNaN(royalty) ? 0 : royalty, 
                        opexFa, 
                        opexTrans, 
                        opexWell, 
                        opexFixed
                    );

                    // The group's backfill point moves only after all three writes succeed, so a
                    // row that throws partway leaves it where it was.
                    profile.AddEmissionValues(
                        year, 
                        double.IsNaN(aro) ? 0 : aro, 
                        double.IsNaN(eiaTracking) ? 0 : eiaTracking
                    );
                    
                    // Update last year proc
                    lastYearProc[groupKey] = year;
                }
                catch (Exception ex)
                {
                    // A failure anywhere in a row is logged with its row number and the next row
                    // is processed. Values already added for that row stay on the profile.
                    errors.Add(new ImportError(mainSheet.Name, $"Row {r}", $"Error processing row: {ex.Message}"));
                }
            }

            // Final pass cleanup (similar to LegacyParser)
            var finalProfiles = new List<IProductionProfile>();
            foreach (var p in parsedProfiles.Values)
            {
                // Only profiles with at least one entry in each of the gas, oil and NGL base
                // series are returned. Groups whose rows were all skipped are dropped without an
                // error.
                if (p.ProductionValues.GasValuesBase.Count > 0 && p.ProductionValues.OilValuesBase.Count > 0 && p.ProductionValues.NglValuesBase.Count > 0)
                {
                    finalProfiles.Add(p);
                }
            }

            return (finalProfiles, errors);
        }

        /// <summary>
        /// Returns the cell text, or an empty string when the cell or its value is null or reading
        /// it throws, so callers can test with IsNullOrEmpty alone.
        /// </summary>
        private string SafeParseString(WorkSheet sheet, string address)
        {
            try
            {
                return sheet[address]?.Value?.ToString() ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Parses with double.TryParse under the current culture. Blank, non-numeric or failing
        /// cells all give 0.0, so a missing value and a real zero look the same.
        /// </summary>
        private double SafeParseDouble(WorkSheet sheet, string address)
        {
            try
            {
                string val = sheet[address]?.Value?.ToString();
                if (!string.IsNullOrWhiteSpace(val) && double.TryParse(val, out double result))
                {
                    return result;
                }
            }
            catch { }
            return 0.0;
        }

        /// <summary>
        /// Iterates over a column range (e.g. "AD" to "AP") and sums doubles.
        /// </summary>
        private double SumColumnRange(WorkSheet sheet, int rowIndex, string startCol, string endCol, List<ImportError> errors)
        {
            // Every cell from startCol to endCol inclusive is added, found by converting the
            // letters to 1-based indexes and back; for example, AD to AP covers 30 to 42. If a
            // conversion throws, an error is logged and the sum reached so far is returned.
            double sum = 0;
            try
            {
                int startIdx = ColumnLetterToIndex(startCol);
                int endIdx = ColumnLetterToIndex(endCol);

                for (int c = startIdx; c <= endIdx; c++)
                {
                    string col = IndexToColumnLetter(c);
                    string address = $"{col}{rowIndex}";
                    sum += SafeParseDouble(sheet, address);
                }
            }
            catch (Exception ex)
            {
                errors.Add(new ImportError(sheet.Name, $"Row {rowIndex} ({startCol}-{endCol})", $"Error summing range: {ex.Message}"));
            }
            return sum;
        }

        // Convert integer column index back to Excel letters (e.g. 30 -> "AD")
        private string IndexToColumnLetter(int colIndex)
        {
            // Works in bijective base 26. For 52, modulo 25 gives 'Z' and the dividend becomes 1;
            // then modulo 0 gives 'A', so the result is "AZ". Zero or negative input returns an
            // empty string.
            int dividend = colIndex;
            string columnName = String.Empty;
            int modulo;
            while (dividend > 0)
            {
                modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (dividend - modulo) / 26;
            }
            return columnName;
        }

        // "AA" -> 27, "Z" -> 26
        private int ColumnLetterToIndex(string columnName)
        {
            // A null or empty name throws here, and SumColumnRange catches it and logs it as a
            // range error.
            if (String.IsNullOrEmpty(columnName)) 
                throw new ArgumentNullException("columnName");

            columnName = columnName.ToUpperInvariant();

            // After upper-casing, each letter multiplies the total by 26 and adds its value from 1
            // to 26, so "AP" is 1 × 26 + 16 = 42.
            int sum = 0;
            foreach (char c in columnName)
            {
                sum *= 26;
                sum += (c - 'A' + 1);
            }
            return sum;
        }

        private string ExtractIdFromLookupId(string lookupId)
        {
            // Returns null for a blank LookupID or one with fewer than three fields. The field is
            // not trimmed, so it must match the template ID exactly, case included, because the
            // dictionary uses the default string comparer.
            if (string.IsNullOrWhiteSpace(lookupId)) return null;
            var parts = lookupId.Split('%');
            if (parts.Length >= 3)
            {
                // The 3rd item is the Production ID part in this string
                return parts[2];
            }
            return null;
        }
    }
}
