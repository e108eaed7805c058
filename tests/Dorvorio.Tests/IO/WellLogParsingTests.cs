/*
 * Checks GenericLog.Parse on LAS 2.0 and CSV text held in strings, passing a file name whose
 * extension decides how the text is read. Each test builds its own text, calls Parse once and
 * asserts on the resulting log: file name, wellbore, depth unit system, per-curve units and the
 * value arrays. The tests also cover two failure paths. A short LAS row gives an empty log rather
 * than an exception. Blank text or an unsupported extension throws.
 */
using Dorvorio.Core.Utils;
using Dorvorio.Models.WellLogs;
using Xunit;

namespace Dorvorio.Tests.IO
{
    /// <summary>
    /// GenericLog.Parse, which every log type's Parse goes through: LAS text by LogIoDev, CSV by LogIoCsv.
    /// </summary>
    public class WellLogParsingTests
    {
        [Fact]
        public void LasTextBecomesCurvesWithUnitsAndNulls()
        {
            const string las =
                "~Version information\n" +
                " VERS.   2.0 : CWLS LAS version 2.0\n" +
                " WRAP.   NO  : One line per depth step\n" +
                "~Well information\n" +
                " STRT.M  1000.0 : Start depth\n" +
                " STOP.M  1001.0 : Stop depth\n" +
                " STEP.M  0.5    : Step\n" +
                " NULL.   -999.25 : Null value\n" +
                " WELL.   15/9-F-11 : Well name\n" +
                "~Curve information\n" +
                " DEPT.M     : Depth\n" +
                " GR  .GAPI  : Gamma ray\n" +
                "# data follows\n" +
                "~A  DEPT  GR\n" +
                " 1000.0  55.5\n" +
                " 1000.5  -999.25\n" +
                " 1001.0  61.0\n";

            var log = GenericLog.Parse("well.A.LAS", las);

            // FileName is kept exactly as passed, including the upper-case .LAS extension.
            Assert.Equal("well.A.LAS", log.FileName);
            // WellboreName comes from the WELL line's value, which sits between the mnemonic's dot
            // and the colon.
            Assert.Equal("15/9-F-11", log.WellboreName);
            // The .M unit on the depth lines gives Metric, and the next test's .F gives Imperial.
            Assert.Equal(UnitSystem.Metric, log.DepthUnitSystem);
            // Units are keyed by the trimmed mnemonic, so " GR  .GAPI" gives the key GR with the
            // unit GAPI.
            Assert.Equal("GAPI", log.Units["GR"]);
            // Every row after the ~A line adds one value to each curve's array, in file order.
            Assert.Equal(new[] { 1000.0, 1000.5, 1001.0 }, log.Values["DEPT"]);
            Assert.Equal(55.5, log.Values["GR"][0]);
            // The file's null value becomes NaN.
            Assert.True(double.IsNaN(log.Values["GR"][1]));
            // The NaN in the middle does not shift later rows, so the third row still lands at
            // index 2.
            Assert.Equal(61.0, log.Values["GR"][2]);
        }

        [Fact]
        public void LasTextWithBlankAndCommentLinesAndFeetStepKeepsAllRows()
        {
            // Adds a blank header line, a '#' line inside the data and a blank data line; none of
            // these may become a row or end the data section.
            const string las =
                "~Version information\n" +
                " VERS.   2.0 : CWLS LAS version 2.0\n" +
                " WRAP.   NO  : One line per depth step\n" +
                "\n" +
                "~Well information\n" +
                " STRT.F  3280.0 : Start depth\n" +
                " STOP.F  3281.0 : Stop depth\n" +
                " STEP.F  0.5    : Step\n" +
                " NULL.   -999.25 : Null value\n" +
                " WELL.   15/9-F-11 : Well name\n" +
                "~Curve information\n" +
                " DEPT.F     : Depth\n" +
                " GR  .GAPI  : Gamma ray\n" +
                "~A  DEPT  GR\n" +
                " 3280.0  55.5\n" +
                "# tool change\n" +
                " 3280.5  58.0\n" +
                "\n" +
                " 3281.0  61.0\n";

            var log = GenericLog.Parse("well.A.LAS", las);

            Assert.Equal("15/9-F-11", log.WellboreName);
            // The depths stay in feet as written, with no conversion to metres.
            Assert.Equal(UnitSystem.Imperial, log.DepthUnitSystem);
            Assert.Equal(new[] { 3280.0, 3280.5, 3281.0 }, log.Values["DEPT"]);
            // There are three values for the three real rows, so the comment and blank lines were
            // skipped.
            Assert.Equal(new[] { 55.5, 58.0, 61.0 }, log.Values["GR"]);
        }

        [Fact]
        public void LasTextWithAShortDataRowGivesNoCurvesRatherThanZeros()
        {
            // The middle data row holds one value for two curves.
            const string las =
                "~Version information\n" +
                " VERS.   2.0 : CWLS LAS version 2.0\n" +
                " WRAP.   NO  : One line per depth step\n" +
                "~Well information\n" +
                " NULL.   -999.25 : Null value\n" +
                " WELL.   15/9-F-11 : Well name\n" +
                "~Curve information\n" +
                " DEPT.M     : Depth\n" +
                " GR  .GAPI  : Gamma ray\n" +
                "~A  DEPT  GR\n" +
                " 1000.0  55.5\n" +
                " 1000.5\n" +
                " 1001.0  61.0\n";

            // Parse returns normally here, and the failure shows only as an empty Values.
            var log = GenericLog.Parse("well.A.LAS", las);

            // The row missing its GR value fails the read, as a bad header does, instead of
            // giving curves whose later rows are 0.
            Assert.Empty(log.Values);
        }

        [Fact]
        public void CsvTextBecomesNumericCurvesAndTextTypes()
        {
            // Wellbore, D_unit and Ltype hold text, while Depth, GR and Qtz hold numbers; there is
            // no unit row.
            const string csv =
                "Wellbore,Depth,D_unit,GR,Ltype,Qtz\n" +
                "25/8-C-20,1500.5,m,80.25,Sandstone,45\n" +
                "25/8-C-20,1501.5,m,90.5,Shale,12.5\n";

            var log = GenericLog.Parse("cuttings.csv", csv);

            Assert.Equal("25/8-C-20", log.WellboreName);
            // With D_unit 'm' on every row, the depth system is Metric.
            Assert.Equal(UnitSystem.Metric, log.DepthUnitSystem);
            Assert.Equal(new[] { 1500.5, 1501.5 }, log.Values["Depth"]);
            Assert.Equal(new[] { 80.25, 90.5 }, log.Values["GR"]);
            // The units are not in the text, so they are given by column name: GR gets GAPI and
            // Qtz gets %.
            Assert.Equal("GAPI", log.Units["GR"]);
            Assert.Equal("%", log.Units["Qtz"]);
            // Non-numeric columns go to ValuesString, not to Values.
            Assert.Equal(new[] { "Sandstone", "Shale" }, log.ValuesString["Ltype"]);
            // The wellbore column supplies WellboreName and is not kept as a curve.
            Assert.False(log.Values.ContainsKey("Wellbore"));
        }

        [Fact]
        public void EmptyTextOrAnUnknownFileTypeIsRefused()
        {
            // Whitespace-only text counts as empty and raises Unity's MissingReferenceException.
            Assert.Throws<UnityEngine.MissingReferenceException>(() => GenericLog.Parse("a.las", "  "));
            // An extension with no reader throws NotImplementedException even when the text is
            // non-empty.
            Assert.Throws<System.NotImplementedException>(() => GenericLog.Parse("a.txt", "x"));
        }
    }
}
