/*
 * Loads a field CSV and a field-area CSV through the field manager and checks the joined result.
 * Each file is written to a per-test temporary folder in its own encoding, and the folder is
 * deleted in Dispose. Fields are loaded first and outlines second, because outlines attach to
 * fields already loaded by name.
 */
using System;
using System.IO;
using Dorvorio.Core.Managers.ContentManagers;
using Xunit;

namespace Dorvorio.Tests.IO
{
    /// <summary>
    /// NPD field CSV exports read by the FieldManager through DataManagerIoFactory (Dorvorio.IO.NPD.Fields readers).
    /// </summary>
    public class FieldCsvLoadingTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps each test instance in its own folder; Dispose removes it with everything
        /// in it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dorvorio-fields-" + Guid.NewGuid().ToString("N"));

        public FieldCsvLoadingTests()
        {
            Directory.CreateDirectory(_folder);
        }

        [Fact]
        public void FieldsAndTheirOutlinesLoadFromNpdCsv()
        {
            // Written as Latin-1, so the second field's name contains a non-ASCII letter encoded
            // in one byte, and the reader has to decode it that way to find the field by name.
            var fields = Write("field.csv",
                "fldName,cmpLongName,fldCurrentActivitySatus,wlbName,wlbCompletionDate,fldMainArea,fldOwnerKind,fldOwnerName," +
                "fldMainSupplyBase,fldNpdidField,fldFactPageUrl,fldFactMapUrl,fldDateUpdated,fldDateUpdatedMax,DatesyncNPD\n" +
                "TROLL,Equinor Energy AS,Producing,31/2-1,24.10.1979,North sea,PRODUCTION LICENSE,085,Mongstad,46437,http://f/1,http://m/1,05.03.2021,06.03.2021,07.03.2021\n" +
                "ÅSGARD,Equinor Energy AS,Producing,6507/11-1,01.02.1981,Norwegian sea,PRODUCTION LICENSE,074,Kristiansund,43765,http://f/2,http://m/2,05.03.2021,06.03.2021,07.03.2021\n",
                System.Text.Encoding.Latin1);
            // Written as UTF-8. The WKT is quoted because it contains commas. The second row names
            // a field that is not in the field file.
            var outlines = Write("field_area.csv",
                "fldName,fldHcType,fldCurrentActivitySatus,cmpLongName,fldMainArea,fldDiscoveryYear,fldMainSupplyBase,wlbName," +
                "fldFactPageUrl,fldOwnerKind,fldOwnerName,fldNpdidField,wlbNpdidWellbore,cmpNpdidCompany,fldAreaGeometryWKT\n" +
                "TROLL,OIL/GAS,Producing,Equinor Energy AS,North sea,1979,Mongstad,31/2-1,http://f/1,PRODUCTION LICENSE,085,46437,1,2," +
                "\"POLYGON ((3.5 60.5, 3.8 60.5, 3.8 60.9, 3.5 60.5))\"\n" +
                "UNKNOWN,OIL,Shut down,X,North sea,1990,Dusavik,1/1-1,http://f/3,PRODUCTION LICENSE,001,1,3,4," +
                "\"POLYGON ((2 56, 2.1 56, 2.1 56.1, 2 56))\"\n",
                System.Text.Encoding.UTF8);

            var manager = new FieldManager();
            // Fields must be loaded before outlines, since outlines only attach to existing
            // fields.
            manager.LoadFields(fields);
            manager.LoadFieldOutlines(outlines);

            Assert.Equal(2, manager.GetAllFields().Count);
            var troll = manager.GetField("TROLL");
            Assert.Equal("Equinor Energy AS", troll.Operator);
            // The completion date is written day first with dots and must parse that way.
            Assert.Equal(new DateTime(1979, 10, 24), troll.CompletionDate);
            Assert.Equal(46437, troll.FieldNpdId);
            // The file is Latin-1: the name keeps its letter.
            Assert.Equal("Kristiansund", manager.GetField("ÅSGARD").MainSupplyBase);
            // Outlines join their field by name; one for an unloaded field is dropped.
            var outline = Assert.Single(troll.GetFieldOutlines());
            // An outline is found by its wellbore name and carries the hydrocarbon type from its
            // row.
            Assert.Equal("OIL/GAS", troll.GetFieldOutline("31/2-1").FieldHydrocarbonType);
            // WKT lists longitude then latitude, so the third vertex "3.8 60.9" has latitude 60.9.
            Assert.Equal(60.9, outline.GetMultiPolygon().Coordinates[0].Coordinates[0].Coordinates[2].Latitude);
            // The Latin-1 field has no outline row, so its count is zero; the outline for the
            // unloaded field was dropped.
            Assert.Equal(0, manager.GetField("ÅSGARD").GetFieldOutlineCount);
        }

        /// <summary>
        /// Writes the text into the test folder in the given encoding and returns the full path.
        /// </summary>
        private string Write(string name, string text, System.Text.Encoding encoding)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, text, encoding);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }
    }
}
