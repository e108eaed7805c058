/*
 * Calls WktParser's static methods on single WKT strings and checks the shape-type names and the
 * per-part coordinate arrays they give. ParseData's result is indexed as parts[part][axis][point],
 * so X and Y come back as separate arrays.
 */
using Dorvorio.IO.WKT;
using Xunit;

namespace Dorvorio.Tests.IO
{
    /// <summary>
    /// WktParser.GetShapeTypeFromWkt, which GenericCsvParser asks for each CSV cell's shape type,
    /// and WktParser.ParseData, which splits the cell into its parts.
    /// </summary>
    public class WktShapeTypeTests
    {
        [Fact]
        public void ZAndMLabelsGiveTheirOwnShapeTypes()
        {
            Assert.Equal("PointZ", WktParser.GetShapeTypeFromWkt("POINTZ (1 2 3)"));
            Assert.Equal("PolygonM", WktParser.GetShapeTypeFromWkt("POLYGONM ((1 2 0, 3 4 0, 1 2 0))"));
            Assert.Equal("MultiPointZ", WktParser.GetShapeTypeFromWkt("MULTIPOINTZ ((1 2 3))"));
            Assert.Equal("Point", WktParser.GetShapeTypeFromWkt("POINT (1 2)"));
        }

        [Fact]
        public void PolygonRingsWrittenWithASpaceAreSeparateParts()
        {
            var parts = WktParser.ParseData("POLYGON ((0 0, 10 0, 10 10, 0 0), (2 2, 3 2, 3 3, 2 2))");

            Assert.Equal(2, parts.Count);
            // The inner ring (2 2, 3 2, 3 3, 2 2) gives the X values 2, 3, 3, 2.
            Assert.Equal(new double[] { 2, 3, 3, 2 }, parts[1][0]);
        }

        [Fact]
        public void QuotedRingsKeyIsDroppedBeforeTheFirstPoint()
        {
            // This is not WKT but a JSON-style rings entry; the key is skipped and the pairs form
            // one part.
            var parts = WktParser.ParseData("\"rings\": [[1.5,2],[3,4]]");

            Assert.Single(parts);
            Assert.Equal(new[] { 1.5, 3 }, parts[0][0]);
            Assert.Equal(new double[] { 2, 4 }, parts[0][1]);
        }

        [Fact]
        public void AnUnhandledLabelGivesNoParts()
        {
            // MULTIPOINT gives an empty list rather than an exception.
            Assert.Empty(WktParser.ParseData("MULTIPOINT ((1 2), (3 4))"));
        }

        [Fact]
        public void EachLineOfAMultiLineStringIsItsOwnPart()
        {
            var parts = WktParser.ParseData("MULTILINESTRING ((0 0, 1 1), (5 5, 6 7, 8 9))");

            Assert.Equal(2, parts.Count);
            // The Y values of the second line, read from (5 5, 6 7, 8 9).
            Assert.Equal(new double[] { 5, 7, 9 }, parts[1][1]);
        }
    }
}
