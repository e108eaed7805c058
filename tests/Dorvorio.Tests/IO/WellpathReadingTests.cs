/*
 * Feeds Petrel ASCII well-trace text into a new WellpathManager and checks the WellpathRaw it
 * returns. The checks cover the wellbore name, datum, UTM zone and the MD/X/Y/Z columns. Text
 * without the Petrel header, or with a short row, gives the shared WellpathRaw.NoneExisting
 * instead of an exception. Further tests check WithDecimation, Wellpath.InterpolateDouble below
 * the last station, and Welltops.SetData sorting tops by their Level. Each test makes its own
 * manager, so no loaded wellpath carries over between them.
 */
using System.Linq;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Models.NOD.Wells;
using Dorvorio.Models.Wellpath;
using Dorvorio.Pres.MapObjects.WellboreData;
using Xunit;

namespace Dorvorio.Tests.IO
{
    /// <summary>
    /// Petrel ASCII well traces read by WellpathManager.LoadWellpathRawFromText (WellpathIoPetrelDev), as the
    /// cloud download hands them over.
    /// </summary>
    public class WellpathReadingTests
    {
        [Fact]
        public void PetrelTraceTextBecomesAWellpathFoundByWellboreName()
        {
            // Expected: the datum line's 54.9 becomes KellyBushing, and 'Zone 31N' on the
            // coordinate-system line becomes UtmZone 31.
            const string trace =
                "# WELL TRACE FROM PETREL\n" +
                "# WELL NAME:              15/9-F-11\n" +
                "# WELL HEAD X-COORDINATE: 435050.21 (m)\n" +
                "# WELL DATUM (KB, Kelly bushing, from MSL): 54.9 m\n" +
                "# WELL OFFSET (MD ) REFERENCED TO: MAP ZERO POINT\n" +
                "# XYZ TRACE IS GIVEN IN COORDINATE SYSTEM ED50-UTM31 Zone 31N\n" +
                "#======================================================================\n" +
                "      MD              X               Y              Z\n" +
                "  0.00  435050.21  6478572.05  54.90\n" +
                "  100.50  435051.00  6478573.50  -45.60\n" +
                "  250.00  435060.75  6478590.25  -195.10\n";

            var manager = new WellpathManager();
            // The call both returns the parsed path and registers it under its wellbore name, as
            // GetWellpath at the end shows.
            var wellpath = manager.LoadWellpathRawFromText(trace);

            // NoneExisting is one shared instance, so NotSame is how a successful read is told
            // apart.
            Assert.NotSame(WellpathRaw.NoneExisting, wellpath);
            Assert.Equal("15/9-F-11", wellpath.Wellbore);
            Assert.Equal(54.9, wellpath.KellyBushing);
            Assert.Equal(31, wellpath.UtmZone);
            Assert.Equal(new[] { 0.0, 100.5, 250.0 }, wellpath.Md);
            Assert.Equal(435060.75, wellpath.X[2]);
            Assert.Equal(6478573.5, wellpath.Y[1]);
            // Z keeps the sign written in the file, so depths below sea level stay negative.
            Assert.Equal(-195.1, wellpath.Z[2]);
            Assert.Same(wellpath, manager.GetWellpath("15/9-F-11"));
        }

        [Fact]
        public void PetrelTraceWithAWordedDatumAndNoZoneKeepsItsDatumAndRows()
        {
            // The datum value sits among words and carries a unit of ft, and the coordinate system
            // names no zone.
            const string trace =
                "# WELL TRACE FROM PETREL\n" +
                "# WELL NAME:              15/9-F-12\n" +
                "# WELL DATUM: Map Zero Point instead of rotary table - 84 ft\n" +
                "# XYZ TRACE IS GIVEN IN COORDINATE SYSTEM WGS84\n" +
                "      MD              X               Y              Z\n" +
                "  0.00  435050.21  6478572.05  84.00\n" +
                "  100.50  435051.00  6478573.50  -16.50\n";

            var wellpath = new WellpathManager().LoadWellpathRawFromText(trace);

            Assert.NotSame(WellpathRaw.NoneExisting, wellpath);
            // 84 ft is kept as 84, with no conversion to metres.
            Assert.Equal(84.0, wellpath.KellyBushing);
            Assert.Equal(new[] { 0.0, 100.5 }, wellpath.Md);
        }

        [Fact]
        public void PetrelTraceWithBlankLinesAmongAndAfterTheRowsKeepsItsRows()
        {
            // Blank lines between and after the rows must neither stop reading nor count as rows.
            const string trace =
                "# WELL TRACE FROM PETREL\n" +
                "# WELL NAME:              15/9-F-12\n" +
                "      MD              X               Y              Z\n" +
                "  0.00  435050.21  6478572.05  84.00\n" +
                "\n" +
                "  100.50  435051.00  6478573.50  -16.50\n" +
                "\n";

            var wellpath = new WellpathManager().LoadWellpathRawFromText(trace);

            Assert.NotSame(WellpathRaw.NoneExisting, wellpath);
            Assert.Equal(new[] { 0.0, 100.5 }, wellpath.Md);
        }

        [Fact]
        public void DecimationKeepsTheLastSampleAtTotalDepth()
        {
            // With step 10 the expected result keeps 0, 12, 25, 31 and 37. It drops 4, and keeps
            // 37, the last sample, although 37 is only 6 past 31.
            var md = new[] { 0.0, 4.0, 12.0, 25.0, 31.0, 37.0 };
            var x = new[] { 1.0, 2.0, 3.0, 4.0, 5.0, 6.0 };
            // The same array serves as X, Y and Z, so each value equals its original index plus
            // one.
            var raw = new WellpathRaw("15/9-F-11", 54.9, md, x, x, x, "ED50", 31);

            var decimated = Dorvorio.IO.utils.WellpathExtensions.WithDecimation(raw, 10.0);

            Assert.Equal(new[] { 0.0, 12.0, 25.0, 31.0, 37.0 }, decimated.Md);
            // X[4] = 6.0 is the original sixth sample, so X is decimated in step with MD.
            Assert.Equal(6.0, decimated.X[4]);
        }

        [Fact]
        public void TextWithoutThePetrelHeaderOrWithABadRowGivesNoneExisting()
        {
            var manager = new WellpathManager();

            // Without the '# WELL TRACE FROM PETREL' line the text is refused, even though its row
            // is well-formed.
            Assert.Same(WellpathRaw.NoneExisting, manager.LoadWellpathRawFromText("MD X Y Z\n1 2 3 4\n"));
            // One data row with three of the four columns fails the whole read.
            Assert.Same(WellpathRaw.NoneExisting, manager.LoadWellpathRawFromText("# WELL TRACE FROM PETREL\n MD X Y Z\n1 2 3\n"));
        }

        [Fact]
        public void ADepthBelowTheLastStationTakesTheLastStationsValue()
        {
            // MD 300 lies past the last station at 250, so the Z at 250 (-195.1) comes back with
            // no extrapolation; the comparison uses three decimals.
            Assert.Equal(-195.1, Wellpath.InterpolateDouble(new[] { 0.0, 100.5, 250.0 }, new[] { 54.9, -45.6, -195.1 }, 300.0), 3);
        }

        [Fact]
        public void WelltopsWithAMemberAreSortedIntoGroupsAndFormations()
        {
            var welltops = new Welltops("15/9-F-11");
            var updated = false;
            // Records whether SetData raises OnDataUpdated.
            welltops.OnDataUpdated += () => updated = true;

            // Values is a JSON array of tops, and each entry's Level decides which list it joins.
            welltops.SetData(new WellMetadata
            {
                Source = "NPD",
                Values = @"[ { ""Name"": ""DRAUPNE FM"", ""Top"": 2600, ""Base"": 2650, ""MdThickness"": 50, ""Level"": ""FORMATION"" },
  { ""Name"": ""HUGIN FM UPPER MBR"", ""Top"": 2650, ""Base"": 2700, ""MdThickness"": 50, ""Level"": ""MEMBER"" },
  { ""Name"": ""VIKING GP"", ""Top"": 2600, ""Base"": 2800, ""MdThickness"": 200, ""Level"": ""GROUP"" } ]"
            });

            Assert.True(updated);
            // The MEMBER entry is in neither Formations nor Groups.
            Assert.Equal(new[] { "DRAUPNE FM" }, welltops.Formations.Select(w => w.Name));
            Assert.Equal(new[] { "VIKING GP" }, welltops.Groups.Select(w => w.Name));
        }
    }
}
