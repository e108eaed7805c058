/*
 * Turns WKT geometry text, or a bracketed "rings" array, into lists of coordinate arrays, and
 * names a shape type from a WKT label. ParseData first calls RemoveLabelAndParenteces, which
 * strips the label, marks ring or part borders with '#' and deletes the parentheses. Bracket
 * syntax is rewritten into the same comma-and-space form by TransformRingsToWtkStructure.
 * ParseData then splits on '#' into parts, on ',' into points and on ' ' into x and y.
 * CheckValidWtkStringFormat and GetShapeTypeFromWkt look only at label text and do not use the
 * parsing path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dorvorio.IO.utils;

namespace Dorvorio.IO.WKT
{
    /// <summary>
    /// Mostly static; only CheckValidWtkStringFormat needs an instance.
    /// </summary>
    public class WktParser
    {
        /// <summary>
        /// Index both the tokens of one point and the rows of each result array: row 0 holds all x
        /// values and row 1 all y values.
        /// </summary>
        private const int X = 0;
        private const int Y = 1;

        /// <summary>
        /// Returns one double[2][] per part. For example, "POLYGON ((1 2, 3 4),(5 6, 7 8))" reduces
        /// to "1 2, 3 4#5 6, 7 8", giving two parts: x {1,3}, y {2,4} and x {5,7}, y {6,8}.
        /// </summary>
        public static IList<double[][]> ParseData(string wktDataString)
        {
            var nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";

            string wktDataStringWithoutParenteces = RemoveLabelAndParenteces(wktDataString);
            // A label RemoveLabelAndParenteces does not handle, e.g. MULTIPOINT, leaves no text
            // and so gives no parts.
            if (wktDataStringWithoutParenteces.IsNullOrWhiteSpace()) return new List<double[][]>();

            string[] coord;
            string[] coordWithoutInterni = new string[1];

            // '#' is the part separator inserted by RemoveLabelAndParenteces; without one, the
            // whole text is a single part.
            if (wktDataStringWithoutParenteces.Contains("#"))
            {
                coordWithoutInterni = wktDataStringWithoutParenteces.Split('#');
            }
            else
            {
                coordWithoutInterni[0] = wktDataStringWithoutParenteces;
            }

            IList<double[][]> wktCoordinatesList = new List<double[][]>();
            foreach (string seqCoord in coordWithoutInterni)
            {
                coord = seqCoord.Split(',');

                // Sized to the comma-separated token count, so each token takes one slot even when
                // it fails to parse.
                var coordX = new double[coord.Length];
                var coordY = new double[coord.Length];
                int count = 0;

                foreach (var it in coord)
                {
                    // Only the first two space-separated tokens are read, so a third value such as
                    // z is dropped.
                    var xy = it.Trim().Split(' ');

                    try
                    {
                        // The invariant culture makes '.' the decimal mark regardless of machine
                        // locale. A token that fails to parse leaves 0 in its slot, because
                        // TryParse sets its out value to 0 on failure.
                        double.TryParse(
                            xy[X],
                            NumberStyles.Float,
                            CultureInfo.InvariantCulture,
                            out double x);
                        coordX[count] = x;

                        double.TryParse(
                            xy[Y],
                            NumberStyles.Float,
                            CultureInfo.InvariantCulture,
                            out double y);
                        coordY[count] = y;
                    }
                    catch (FormatException)
                    {
                    }

                    count++;
                }

                // Laid out by axis, not by point: polytops[0][i] and polytops[1][i] together form
                // point i.
                var polytops = new double[2][];
                polytops[X] = coordX;
                polytops[Y] = coordY;

                wktCoordinatesList.Add(polytops);
            }

            return wktCoordinatesList;
        }

        /// <summary>
        /// Removes the label and the parenteces from the WKT String
        /// </summary>
        /// <param name="wktDataString"></param>
        /// <returns></returns>
        private static string RemoveLabelAndParenteces(string wktDataString)
        {
            // Line breaks and backslashes are stripped and the text trimmed before the label
            // tests, so the label must be the first text after trimming.
            wktDataString = wktDataString.Replace("\r\n", string.Empty).Trim();
            wktDataString = wktDataString.Replace("\\", string.Empty).Trim();

            string wktDataStringWithoutLabeParenteces = "";

            // None of POLYGON, LINESTRING or POINT is a prefix of its MULTI form, so each label
            // reaches its own branch whatever the order.
            if (wktDataString.StartsWith("POLYGON"))
            {
                // Polygon ring borders are recognized as "),(" or "), (", as for MULTIPOLYGON below.
                if (wktDataString.Contains("),(") || wktDataString.Contains("), ("))
                {
                    wktDataStringWithoutLabeParenteces = wktDataString.Replace("POLYGON", "").Trim();
                    // Ring borders become '#' here, before the parentheses are removed at the end;
                    // once the parentheses are gone, the borders could no longer be found.
                    wktDataStringWithoutLabeParenteces = wktDataStringWithoutLabeParenteces.Replace("),(", "#").Trim();
                    wktDataStringWithoutLabeParenteces = wktDataStringWithoutLabeParenteces.Replace("), (", "#").Trim();
                }
                else
                {
                    wktDataStringWithoutLabeParenteces = wktDataString.Replace("POLYGON", "").Trim();
                }
            }
            else if (wktDataString.StartsWith("MULTIPOLYGON"))
            {
                wktDataStringWithoutLabeParenteces = wktDataString.Replace("MULTIPOLYGON", "").Trim();
                wktDataStringWithoutLabeParenteces = wktDataStringWithoutLabeParenteces.Replace("),(", "#").Trim();
                wktDataStringWithoutLabeParenteces = wktDataStringWithoutLabeParenteces.Replace("), (", "#").Trim();
            }
            else if (wktDataString.StartsWith("LINESTRING"))
            {
                // LINESTRING and POINT get no '#' marking, so they give a single part.
                wktDataStringWithoutLabeParenteces = wktDataString.Replace("LINESTRING", "").Trim();
            }
            else if (wktDataString.StartsWith("MULTILINESTRING"))
            {
                wktDataStringWithoutLabeParenteces = wktDataString.Replace("MULTILINESTRING", "").Trim();
                wktDataStringWithoutLabeParenteces = wktDataStringWithoutLabeParenteces.Replace("),(", "#").Trim();
                wktDataStringWithoutLabeParenteces = wktDataStringWithoutLabeParenteces.Replace("), (", "#").Trim();
            }
            else if (wktDataString.StartsWith("POINT"))
            {
                wktDataStringWithoutLabeParenteces = wktDataString.Replace("POINT", "").Trim();
            }
            else if (wktDataString.StartsWith("RINGS")
                     || wktDataString.StartsWith("rings")
                     || wktDataString.StartsWith("[[")
                     || wktDataString.StartsWith("[")
                     || wktDataString.Contains("rings"))
            {
                // Bracket-first text, or text carrying a rings key, comes back in comma-and-space
                // form with its ring borders already marked by '#'.
                wktDataStringWithoutLabeParenteces = TransformRingsToWtkStructure(wktDataString);
            }

            // Parentheses go last, after every branch has marked its borders; text that matched no
            // label stays empty.
            wktDataStringWithoutLabeParenteces = wktDataStringWithoutLabeParenteces.Replace("(", "");
            wktDataStringWithoutLabeParenteces = wktDataStringWithoutLabeParenteces.Replace(")", "");

            return wktDataStringWithoutLabeParenteces;
        }

        /// <summary>
        /// Transforms a rings structure, e.g. "rings": [[x1,y1],[x2,y2],...], into the WKT coordinate structure.
        /// </summary>
        /// <param name="ringsStructure"></param>
        /// <returns></returns>
        private static string TransformRingsToWtkStructure(string ringsStructure)
        {
            // Pair borders must become ';' before the commas inside a pair are swapped for spaces,
            // or the two kinds of comma could not be told apart. For example, "[[1,2],[3,4]]"
            // becomes "[[1,2;3,4]]", then "[[1 2;3 4]]", then "[[1 2,3 4]]" and finally "((1 2,3
            // 4))", which the caller reduces to "1 2,3 4".
            ringsStructure = ringsStructure.Replace("],[", ";");
            // Nested rings such as [[[1,2],[3,4]],[[5,6],[7,8]]] reach "(((1 2,3 4),(5 6,7 8)))",
            // and the "),(" step then turns the ring border into '#', giving two parts.
            return ringsStructure
                .Replace("],    [", ";")
                .Replace(",", "#")
                .Replace(" ", "")
                .Replace("#", " ")
                .Replace(";", ",")
                .Replace("[", "(")
                .Replace("]", ")")
                .Replace("),(", "#")
                .Replace("\"rings\":", "")
                .Replace("RINGS", "")
                .Replace("rings", "");
        }

        /// <summary>
        /// Checks if the input WKT string is in a valid format. It evaluates the WKT string by evaluating the WKt string label.
        /// </summary>
        /// <param name="wkt"></param>
        /// <param name="requiredWtkLabel"></param>
        public void CheckValidWtkStringFormat(string wkt, string requiredWtkLabel)
        {
            // Checks only that the label appears somewhere in the text, case-sensitively, and
            // parses no coordinates. For example, "POLYGON ((0 0, 1 1))" passes for "POLYGON",
            // while "polygon ((0 0, 1 1))" throws.
            if (wkt.IsNullOrWhiteSpace() || !wkt.Contains(requiredWtkLabel))
            {
                throw new ArgumentException("Invalid format of WellKnownText");
            }
        }

        /// <summary>
        /// Gets the name of the input shape type from the input WKT label.
        /// </summary>
        /// <param name="wkt"></param>
        /// <returns></returns>
        public static string GetShapeTypeFromWkt(string wkt)
        {
            // Returns "NullShape" when no label matches. The Z and M labels are tested before the
            // shorter prefixes they start with, so "pointz" gives "PointZ", not "Point".
            string shapeName = "NullShape";
            // Lowercasing makes the match case-insensitive, so "MultiPolygon ((...))" gives
            // "MultiPolygon".
            String wktLabel = wkt.ToLower().Trim();

            if (wktLabel.StartsWith("pointz"))
            {
                shapeName = "PointZ";
            }
            else if (wktLabel.StartsWith("polylinez"))
            {
                shapeName = "PolyLineZ";
            }
            else if (wktLabel.StartsWith("polygonz"))
            {
                shapeName = "PolygonZ";
            }
            else if (wktLabel.StartsWith("multipointz"))
            {
                shapeName = "MultiPointZ";
            }
            else if (wktLabel.StartsWith("pointm"))
            {
                shapeName = "PointM";
            }
            else if (wktLabel.StartsWith("polylinem"))
            {
                shapeName = "PolyLineM";
            }
            else if (wktLabel.StartsWith("polygonm"))
            {
                shapeName = "PolygonM";
            }
            else if (wktLabel.StartsWith("multipointm"))
            {
                shapeName = "MultiPointM";
            }
            else if (wktLabel.StartsWith("point"))
            {
                shapeName = "Point";
            }
            else if (wktLabel.StartsWith("multipoint"))
            {
                shapeName = "MultiPoint";
            }
            else if (wktLabel.StartsWith("polyline"))
            {
                shapeName = "PolyLine";
            }
            else if (wktLabel.StartsWith("linestring"))
            {
                shapeName = "LineString";
            }
            else if (wktLabel.StartsWith("multilinestring"))
            {
                shapeName = "MultiLineString";
            }
            else if (wktLabel.StartsWith("polygon"))
            {
                shapeName = "Polygon";
            }
            else if (wktLabel.StartsWith("multipolygon"))
            {
                shapeName = "MultiPolygon";
            }
            else if (wktLabel.StartsWith("multipatch"))
            {
                shapeName = "MultiPatch";
            }

            return shapeName;
        }
    }
}
