/*
 * Reads an ESRI shapefile and its sibling .prj file to either report import readiness or build a
 * GeoJSON FeatureCollection. CheckValidity opens the file, counts records, samples coordinates for
 * a conversion hint and parses the .prj through ParseProjectFile. ParseProjectFile leaves its
 * result in the static _coordinateSystem, which CheckValidity reads right after. ParseFile turns
 * each record's parts into positions through GetGeometry, either converting them from an EPSG code
 * or taking them as longitude/latitude. The ring helpers then assemble the matching point, line or
 * polygon type. Both static fields are shared by every instance, so concurrent calls see each
 * other's values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EGIS.ShapeFileLib;
using Dorvorio.Core.Utils.GeographicConversions;
using Dorvorio.IO.utils;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.Utils;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using ProjNet.CoordinateSystems;

namespace Dorvorio.IO.Import.FileParsers
{
    public class ShapeParser : IFileParser
    {
        /// <summary>
        /// Text log that grows across calls; CheckValidity appends to it without resetting, while
        /// ParseFile clears it first.
        /// </summary>
        private static string _rtbShapeFileAttributes;
        /// <summary>
        /// Result of the most recent ParseProjectFile call, or null when parsing failed or gave
        /// neither a projected nor a geographic system.
        /// </summary>
        private static CoordinateSystem _coordinateSystem;

        public FileImportValidity CheckValidity(string path)
        {
            FileImportValidity fileImportValidity = new FileImportValidity();
            // Static library setting, so it applies to every ShapeFile opened after this point,
            // not only this one.
            ShapeFile.MapFilesInMemory = true;
            ShapeFile shapeFile = new ShapeFile(path);

            try
            {
                // Any exception inside this try, including one from the DBF read or an empty part,
                // lands in the catch and yields IsValid false.
                fileImportValidity.NumberOfEntries = shapeFile.RecordCount;
                fileImportValidity.FilePath.Add(path);
                fileImportValidity.GeometryTypes = new List<ShapeType> { shapeFile.ShapeType };
                // The reader's value is discarded; only the property access happens here.
                _ = shapeFile.RenderSettings.DbfReader;
                _rtbShapeFileAttributes += "\n--- DBF Field Descriptions ---\n";
                
                for (int i = 0; i < shapeFile.RecordCount; i++)
                {
                    var recordAttributes = new Dictionary<string, object>();
                    string[] fieldNames = shapeFile.GetAttributeFieldNames();
                    string[] fieldValues = shapeFile.GetAttributeFieldValues(i);
                    
                    for (int j = 0; j < fieldNames.Length; j++)
                        recordAttributes.Add(fieldNames[j], fieldValues[j].Trim());
                        
                    var shapeData = shapeFile.GetShapeData(i);
                    
                    for (int k = 0; k < shapeData.Count; k++)
                    {
                        var geo = shapeData[k];
                        // Assigned on every part, so the value left is the one from the first
                        // point of the last part of the last record. Example: if that point has X
                        // = 500000, the hint is true; at X = 12.5, Y = 48.1 it is false. Zero
                        // records leave the default.
                        fileImportValidity.NeedCoordinateConversion = geo.First().X > 180 || geo.First().Y > 180;
                    }
                }

                if (FolderHasProjectFile(path))
                {
                    var projDirectory = GetProjectFilePath(path);
                    // Parsing writes the static _coordinateSystem, which is tested on the next
                    // line, so these two steps must stay in this order.
                    ParseProjectFile(projDirectory);
                    if (_coordinateSystem != null)
                        fileImportValidity.HasProjectionInfo = true;
                }

                // A .prj that exists but fails to parse ends here with HasProjectionInfo false and
                // the placeholder WKT text.
                if (fileImportValidity.HasProjectionInfo && _coordinateSystem != null)
                    fileImportValidity.CoordinateSystemWKT = _coordinateSystem.WKT;
                else
                {
                    fileImportValidity.HasProjectionInfo = false;
                    fileImportValidity.CoordinateSystemWKT = "CoordinateSystem info missing.";
                }
            }
            catch (Exception ex)
            {
                fileImportValidity.IsValid = false;
                Debug.LogError("Shape import failed: " + ex.Message + ".");
                return fileImportValidity;
            }
            finally
            {
                // Runs on both success and failure, including after the early return in the catch.
                shapeFile.Close();
                shapeFile.Dispose();
            }

            // Reached only when the try completed, since the catch returns before this point.
            fileImportValidity.IsValid = true;
            return fileImportValidity;
        }

        /// <summary>
        /// Builds one Feature per record, pairing its geometry with a dictionary of trimmed DBF
        /// values keyed by field name. No catch here: an error from GetGeometry or the DBF read
        /// propagates to the caller after the finally closes the file.
        /// </summary>
        public FeatureCollection ParseFile(string path, bool isUtmCoordinates, ConversionInfo conversionInfo)
        {
            ShapeFile.MapFilesInMemory = true;
            // Reset so this call's log holds only this file's header, extent, record count, type
            // and field descriptions.
            _rtbShapeFileAttributes = string.Empty;
            var features = new FeatureCollection();
            ShapeFile shapeFile = new ShapeFile(path);
            try
            {
                _rtbShapeFileAttributes = _rtbShapeFileAttributes +
                                          $"File Path {shapeFile.FilePath} \n";
                
                _rtbShapeFileAttributes += $"Extent: {shapeFile.Extent}\n";
                _rtbShapeFileAttributes += $"Num Shapes: {shapeFile.RecordCount}\n";
                _rtbShapeFileAttributes += $"Shape Type: {shapeFile.ShapeType}\n";
                var dbf = shapeFile.RenderSettings.DbfReader;
                _rtbShapeFileAttributes += "\n--- DBF Field Descriptions ---\n";
                
                foreach (var field in dbf.DbfRecordHeader.GetFieldDescriptions())
                    _rtbShapeFileAttributes += field + "\n";

                for (int i = 0; i < shapeFile.RecordCount; i++)
                {
                    var recordAttributes = new Dictionary<string, object>();
                    string[] fieldNames = shapeFile.GetAttributeFieldNames();
                    string[] fieldValues = shapeFile.GetAttributeFieldValues(i);
                    
                    for (int j = 0; j < fieldNames.Length; j++)
                        recordAttributes.Add(fieldNames[j], fieldValues[j].Trim());

                    // The shape type is file-wide in a shapefile, so every record is routed
                    // through the same branch of GetGeometry.
                    var shapeType = shapeFile.ShapeType;
                    var shapeData = shapeFile.GetShapeData(i);
                    var featureGeo = GetGeometry(shapeType, shapeData, isUtmCoordinates, conversionInfo);
                    features.Features.Add(new Feature(featureGeo, recordAttributes));
                }
            }
            finally
            {
                shapeFile.Close();
                shapeFile.Dispose();
            }
            
            return features;
        }

        private static bool FolderHasProjectFile(string path)
        {
            string directory = System.IO.Path.GetDirectoryName(path);
            string mainFileName = System.IO.Path.GetFileNameWithoutExtension(path);
            // A .prj file in the folder whose file name without extension equals the base name
            // counts, matching the extension in any letter case.
            if (directory != null && System.IO.Directory.GetFiles(directory).Any(x => System.IO.Path.GetFileNameWithoutExtension(x) == mainFileName && x.EndsWith(".prj", StringComparison.OrdinalIgnoreCase)))
                return true;
            return false;
        }

        private static string GetProjectFilePath(string path)
        {
            string directory = System.IO.Path.GetDirectoryName(path);
            string mainFileName = System.IO.Path.GetFileNameWithoutExtension(path);
            // Called only after FolderHasProjectFile returned true; otherwise First would throw
            // for lack of a match.
            return System.IO.Directory.GetFiles(directory)
                .First(x => System.IO.Path.GetFileNameWithoutExtension(x) == mainFileName && x.EndsWith(".prj", StringComparison.OrdinalIgnoreCase));
        }

        private static void ParseProjectFile(string source)
        {
            // Cleared first so a failed parse cannot leave a system from an earlier file in place.
            _coordinateSystem = null;
            // Reading the file sits outside the try, so an I/O error here reaches the caller
            // instead of the retry path.
            var projectText = System.IO.File.ReadAllText(source);
            var factory = new CoordinateSystemFactory();
            try
            {
                var info = factory.CreateFromWkt(projectText);
                if (info is ProjectedCoordinateSystem projectedCoordinateSystem)
                {
                    _coordinateSystem = projectedCoordinateSystem;
                    Debug.Log("Parsed ProjectedCoordinateSystem: " + projectedCoordinateSystem.Name);
                }
                else if (info is GeographicCoordinateSystem geographicCoordinateSystem)
                {
                    _coordinateSystem = geographicCoordinateSystem;
                    Debug.Log("Parsed GeographicCoordinateSystem: " + geographicCoordinateSystem.Name);
                }
                else
                {
                    Debug.LogWarning("Parsed coordinate system is neither projected nor geographic.");
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to parse .prj file: " + ex.Message);
                try
                {
                    // Retried once with the rewritten text; if the second parse also throws,
                    // _coordinateSystem stays null.
                    projectText = TryFixEpsgCode(projectText);
                    var fixedInfo = factory.CreateFromWkt(projectText);
                    if (fixedInfo is ProjectedCoordinateSystem projectedCoordinateSystem)
                    {
                        _coordinateSystem = projectedCoordinateSystem;
                        Debug.Log("Parsed fixed ProjectedCoordinateSystem.");
                    }
                    else if (fixedInfo is GeographicCoordinateSystem geographicCoordinateSystem)
                    {
                        _coordinateSystem = geographicCoordinateSystem;
                        Debug.Log("Parsed fixed GeographicCoordinateSystem.");
                    }
                    else
                    {
                        Debug.LogWarning("Fixed coordinate system is neither projected nor geographic.");
                    }
                }
                catch (Exception fixEx)
                {
                    Debug.LogError("Retry with fixed EPSG failed: " + fixEx.Message);
                }
            }
        }

        /// <summary>
        /// Rewrites the EPSG code in a WKT string so that it is quoted. Example: splitting on '['
        /// yields the piece "EPSG",4326]]; its last comma field 4326]] trimmed of ']' gives 4326,
        /// and replacing that with "4326" produces "EPSG","4326"]], which is joined back with '['.
        /// </summary>
        private static string TryFixEpsgCode(string projectText)
        {
            if (projectText.Contains("EPSG"))
            {
                var split = projectText.Split('[', StringSplitOptions.None);
                var epsgString = "";
                int indexOfEpsg = 0;

                foreach (var epsg in split)
                {
                    // Each matching piece overwrites epsgString and indexOfEpsg, so only the last
                    // piece containing EPSG is written back.
                    if (epsg.Contains("EPSG"))
                    {
                        // FindIndex returns the first piece equal to this text, which differs from
                        // the current position only when identical pieces repeat.
                        indexOfEpsg = Array.FindIndex(split, x => x.Equals(epsg));
                        var codeString = epsg.Split(',', StringSplitOptions.None).Last().Trim(']');
                        var correctedCode = '"' + codeString + '"';
                        // Replace acts on every occurrence of the code text inside the piece, not
                        // only on the final field.
                        epsgString = epsg.Replace(codeString, correctedCode);
                    }
                }

                split[indexOfEpsg] = epsgString;
                return string.Join("[", split);
            }

            return projectText;
        }

        /// <summary>
        /// Converts each part of a record into a list of positions and then picks the GeoJSON type
        /// from the shape type. Part count decides single or multi for lines and polygons: one part
        /// gives LineString or Polygon, more give the Multi form. Any exception is logged and
        /// rethrown unchanged.
        /// </summary>
        private static IGeometryObject GetGeometry(ShapeType geoType, System.Collections.ObjectModel.ReadOnlyCollection<System.Drawing.PointF[]> geoData, bool isUtmCoordinates, ConversionInfo conversionInfo)
        {
            try
            {
                // Created for every record, even when isUtmCoordinates is false and the converter
                // is not used.
                var geoConversion = DotSpatialGeographicConversions.CreateWithDatum(conversionInfo.Datum);
                var pointsList = new List<List<IPosition>>();
                for (int i = 0; i < geoData.Count; i++)
                {
                    var subPoints = new List<IPosition>();
                    var pts = geoData[i];
                    if (isUtmCoordinates)
                    {
                        subPoints = geoConversion.EpsgCodeToLatLon(conversionInfo.EpsgCode,
                            pts.Select(x => (double) x.X).ToArray(),
                            pts.Select(x => (double) x.Y).ToArray()).ToList<IPosition>();
                    }
                    else
                    {
                        // GeoJSON.Net's Position takes latitude first, so Y is passed before X,
                        // which treats X as longitude.
                        subPoints = pts.Select(x => new Position(x.Y, x.X)).ToList<IPosition>();
                    }
                    
                    pointsList.Add(subPoints);
                }
                
                switch (geoType)
                {
                    case ShapeType.NullShape:
                        // Null shapes produce a Feature with no geometry in ParseFile.
                        return null;
                    case ShapeType.Point:
                    case ShapeType.PointZ:
                    case ShapeType.PointM:
                        // Only the first position of the first part is used; an empty part list
                        // makes First throw.
                        return GetPoint(pointsList);
                    case ShapeType.PolyLine:
                    case ShapeType.PolyLineZ:
                    case ShapeType.PolyLineM:
                        if (pointsList.Count == 1)
                            return GetLineString(pointsList);
                        return GetMultiLineString(pointsList);
                    case ShapeType.Polygon:
                    case ShapeType.PolygonZ:
                    case ShapeType.PolygonM:
                        if (pointsList.Count == 1)
                            return GetPolygon(pointsList);
                        return GetMultiPolygon(pointsList);
                    case ShapeType.MultiPoint:
                    case ShapeType.MultiPointZ:
                    case ShapeType.MultiPointM:
                        return GetMultiPoint(pointsList);
                    default:
                        throw new ArgumentOutOfRangeException(nameof(geoType), geoType, null);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                throw;
            }
        }

        private static Point GetPoint(List<List<IPosition>> geos)
        {
            return new Point(geos.First().First());
        }
        
        // Interestingly only three valid shape file types for MultiPoints - MultiPoint, MultiPointZ and MultiPointM.
        private static MultiPoint GetMultiPoint(List<List<IPosition>> geos)
        {
            var points = new List<Point>();
            foreach (var geo in geos)
            {
                // Each part contributes only its first position to the MultiPoint.
                var point = new Point(geo.First());
                points.Add(point);
            }

            return new MultiPoint(points);
        }
        
        private static LineString GetLineString(List<List<IPosition>> geos)
        {
            return new LineString(geos.First());
        }

        private static MultiLineString GetMultiLineString(List<List<IPosition>> geos)
        {
            var lineStrings = new List<LineString>();
            foreach (var line in geos)
            {
                lineStrings.Add(new LineString(line));
            }
            return new MultiLineString(lineStrings);
        }
        
        /// <summary>
        /// The tuple field IsClockwise actually stores the negation of
        /// LineStringExtensions.IsClockwise, so outer means a ring for which that helper returned
        /// true. Rings under four positions are dropped before closing, and an unclosed ring gets
        /// its first position appended. The first ring with a false flag becomes the outer ring.
        /// Failing that, the largest ring by area is used; with no rings at all, a unit square is
        /// used.
        /// </summary>
        private static Polygon GetPolygon(List<List<IPosition>> geos)
        {
            var rings = new List<(List<IPosition> Ring, bool IsClockwise)>();
            foreach (var ring in geos)
            {
                if (ring.Count < 4) continue; // GeoJSON requires at least 4 points
                if (!FirstPointMatchesLastPoint(ring.First(), ring.Last()))
                    ring.Add(ring.First());
                var isCounterClockwise = !LineStringExtensions.IsClockwise(ring.Select(p => (p.Longitude, p.Latitude)));
                rings.Add((ring, isCounterClockwise));
            }
            // Add the first outer ring if available
            var outer = rings.FirstOrDefault(r => !r.IsClockwise).Ring;
            if (outer == null && rings.Count > 0)
                outer = rings.OrderByDescending(r => GetRingArea(r.Ring)).First().Ring;
            if (outer == null)
                outer = new List<IPosition>
                    { new Position(0, 0), new Position(0, 1), new Position(1, 1), new Position(1, 0), new Position(0, 0) };
            // Add inner rings directly after processing outer ring if appropriate
            var innerRings = rings.Where(r => r.IsClockwise && r.Ring != outer).Select(r => new LineString(r.Ring)).ToList();
            var allRings = new List<LineString> { new LineString(outer) };
            allRings.AddRange(innerRings);
            return new Polygon(allRings);
        }
        
        // Interestingly seems that shp files can only contain one exterior ring, so if we have multiple it is a 
        // MultiPolygon. GeoJSON however appears to handle it by considering each set of exterior rings as a potential
        // Polygon.
        private static MultiPolygon GetMultiPolygon(List<List<IPosition>> geos)
        {
            var polygons = new List<Polygon>();
            var rings = new List<(List<IPosition> Ring, bool IsClockwise)>();
            foreach (var ring in geos)
            {
                if (ring.Count < 4) continue;
                if (!FirstPointMatchesLastPoint(ring.First(), ring.Last()))
                    ring.Add(ring.First());
                var isCounterClockwise = !LineStringExtensions.IsClockwise(ring.Select(p => (p.Longitude, p.Latitude)));
                rings.Add((ring, isCounterClockwise));
            }
            // Group rings: outer ring followed by its inner rings
            var outerRings = new List<(List<IPosition> Outer, List<List<IPosition>> Inners)>();
            foreach (var r in rings)
            {
                var coords = r.Ring;
                if (!r.IsClockwise)
                {
                    outerRings.Add((coords, new List<List<IPosition>>()));
                }
                else
                {
                    if (outerRings.Count == 0)
                        outerRings.Add((coords, new List<List<IPosition>>()));
                    else
                        outerRings[outerRings.Count - 1].Inners.Add(coords);
                }
            }
            // Convert to polygons
            foreach (var o in outerRings)
            {
                var lineStrings = new List<LineString> { new LineString(o.Outer) };
                lineStrings.AddRange(o.Inners.Select(inner => new LineString(inner)));
                polygons.Add(new Polygon(lineStrings));
            }
            // Happens when every part had fewer than four positions; a single unit square stands
            // in so the MultiPolygon is never empty.
            if (polygons.Count == 0)
            {
                var dummyCoords = new List<IPosition>
                    { new Position(0, 0), new Position(0, 1), new Position(1, 1), new Position(1, 0), new Position(0, 0) };
                polygons.Add(new Polygon(new List<LineString> { new LineString(dummyCoords) }));
            }
            return new MultiPolygon(polygons);
        }
        
        private static bool FirstPointMatchesLastPoint(IPosition first, IPosition last)
        {
            // Relies on the Position type's Equals to compare coordinate values.
            return first.Equals(last);
        }
        
        /// <summary>
        /// Shoelace formula over consecutive vertices, so the ring must already be closed for the
        /// last edge to count. Example with (longitude, latitude) pairs
        /// (0,0),(0,1),(1,1),(1,0),(0,0): the terms sum to -2, half of that is -1, and the absolute
        /// value gives 1.
        /// </summary>
        private static double GetRingArea(List<IPosition> ring)
        {
            double area = 0.0;
            for (int i = 0; i < ring.Count - 1; i++)
            {
                area += ring[i].Longitude * ring[i + 1].Latitude;
                area -= ring[i + 1].Longitude * ring[i].Latitude;
            }
            return Math.Abs(area / 2.0);
        }
    }
}
