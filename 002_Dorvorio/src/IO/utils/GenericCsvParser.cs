/*
 * Turns CSV text into JSON and recognises cells that hold WKT geometry. CsvHelper reads the rows
 * and WktParser types each cell. Attribute cells become properties keyed by header name, and
 * geometry cells are parsed by GeoJsonParsingUtils. Once any row has held geometry, the result is
 * a GeoJSON FeatureCollection with one feature per row read; otherwise it is a JSON array of the
 * rows' property dictionaries. Read and parse errors are logged rather than thrown, and the rows
 * collected before the error are still serialised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Dorvorio.IO.WKT;
using Dorvorio.Shared.Models.GeoJson;
using Newtonsoft.Json;
using Sirenix.Utilities;
using UnityEngine;


namespace Dorvorio.IO.utils
{
    public static class GenericCsvParser
    {
        public static string ParseCsv(TextReader reader, string delimiter = ",",
            bool hasHeader = true)
        {
            // Comment lines are allowed, and field values are trimmed of surrounding whitespace.
            var csvConfig = new Configuration()
            {
                AllowComments = true,
                Delimiter = delimiter,
                HasHeaderRecord = hasHeader,
                TrimOptions = TrimOptions.Trim
            };

            var csvParser = new CsvParser(reader, csvConfig);
            var csv = new CsvReader(csvParser);
            // Set by the first geometry cell and never cleared, so it decides the shape of the
            // output for every later row.
            var isShappeTypeValide = false;

            var fc = new FeatureCollection();
            var featureList = new List<Dictionary<string, dynamic>>();
            // Counts data rows from 1, leaving out the header, and is used only in the error
            // message.
            var lineCounter = 1;
            try
            {
                if (hasHeader)
                {
                    csv.Read();
                    csv.ReadHeader();
                }
                // Without a header this stays null and properties are keyed by column index, so
                // the first column becomes "0".
                var headerRecords = csv.Context.HeaderRecord;
                while (csv.Read())
                {
                    //find geometry type and parse it
                    IGeometryObject geometryObject = null;
                    var properties = new Dictionary<string, dynamic>();
                    var rows = csv.Context.Record;
                    for (var i = 0; i < rows.Length; i++)
                    {
                        var row = rows[i];
                        var shapeType = WktParser.GetShapeTypeFromWkt(row);

                        if (shapeType.Equals("NullShape"))
                        {
                            //its an attribute data , assign it to properties without parsing
                            var attributeName = headerRecords != null ? headerRecords[i] : i.ToString();
                            // Columns with a blank header name are dropped; a repeated header name
                            // makes Add throw, which ends parsing through the outer catch.
                            if (!attributeName.IsNullOrWhitespace())
                            {
                                var attributeValue = rows[i] ?? string.Empty;
                                properties.Add(attributeName, attributeValue);
                            }

                            continue;
                        }

                        //its probably a geometry type , parse it
                        isShappeTypeValide = true;
                        var data = WktParser.ParseData(row);
                        // If a row holds more than one geometry cell, the last one parsed becomes
                        // the row's geometry.
                        switch (shapeType)
                        {
                            case "Point":
                            {
                                geometryObject = GeoJsonParsingUtils.ParsePoint(data);
                                break;
                            }
                            case "MultiPoint":
                            {
                                geometryObject = GeoJsonParsingUtils.ParseMultiPoint(data);
                                break;
                            }
                            case "LineString":
                            {
                                geometryObject = GeoJsonParsingUtils.ParseLineString(data);
                                break;
                            }
                            case "MultiLineString":
                            {
                                geometryObject = GeoJsonParsingUtils.ParseMultiLineString(data);
                                break;
                            }
                            case "Polygon":
                            {
                                geometryObject = GeoJsonParsingUtils.ParsePolygon(data);
                                break;
                            }
                            case "MultiPolygon":
                            {
                                geometryObject = GeoJsonParsingUtils.ParseMultiPolygon(data);
                                break;
                            }
                            default:
                                // An unrecognised type aborts the whole parse; the outer handler
                                // logs it with the current row count.
                                throw new ArgumentException("Type not found: " + shapeType);
                        }
                    }

                    // Rows read before the first geometry were buffered as plain properties, and
                    // they are added first as features with null geometry to keep file order.
                    // Later rows with no geometry cell also become features, because
                    // geometryObject was reset to null for the row.
                    if (isShappeTypeValide)
                    {
                        try
                        {
                            //every csv layer have a unique geometry type . so we can add all data relevant to its geometry type into the new geojson
                            foreach (var earlierProperties in featureList)
                                fc.Features.Add(new Feature(null, earlierProperties));
                            featureList.Clear();
                            var newFeature = new Feature(geometryObject, properties);
                            fc.Features.Add(newFeature);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e);
                            // The exception is logged here and again by the outer handler, which
                            // then stops reading.
                            throw;
                        }
                    }
                    else
                        featureList.Add(properties);

                    lineCounter++;
                }
            }
            catch (DirectoryNotFoundException e)
            {
                Debug.LogError("Error reading CSV file: " + e.Message);
            }
            catch (FileNotFoundException e)
            {
                Debug.LogError("Error reading CSV file: " + e.Message);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error reading CSV file at line {lineCounter} : {e.Message}");
            }

            if (isShappeTypeValide) return JsonConvert.SerializeObject(fc);
            return JsonConvert.SerializeObject(featureList);
        }
    }
}
