/*
 * Reads a JSON or GeoJSON file and turns it into a GeoJSON.Net FeatureCollection, either to report
 * whether an import is possible or to return the features. Both public entry points parse in the
 * same order: standard FeatureCollection deserialization first, then a property scan for an array
 * of objects with "attributes" and "geometry" keys, then deserialization as one Feature.
 * CheckValidity summarizes the result (count, shape types, projection text, whether coordinates
 * look projected). ParseFile can also reproject Polygon and MultiPolygon features from an EPSG
 * code to latitude/longitude.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EGIS.ShapeFileLib;
using GeoJSON.Net;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Dorvorio.Core.Utils.GeographicConversions;
using Dorvorio.IO.utils;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.GeoJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Dorvorio.IO.Import.FileParsers
{
  public partial class JsonParser : IFileParser
  {
    public FileImportValidity CheckValidity(string path)
    {
      FileImportValidity validity = new FileImportValidity();
      // The file is read outside the try, so a missing or unreadable file throws to the caller
      // instead of producing an invalid result.
      string jsonText = File.ReadAllText(path);
      try
      {
        FeatureCollection featureCollection;
        string parseError = "";
        try
        {
          featureCollection = JsonConvert.DeserializeObject<FeatureCollection>(jsonText);
        }
        catch (Exception ex)
        {
          Debug.LogError(ex, null);
          parseError = ex.Message;
          featureCollection = TrySpecialParseToFeatureCollection(jsonText);
          // The special parser returns an empty collection rather than null on failure, so the
          // count test is what triggers the single-Feature fallback.
          if (featureCollection == null || featureCollection.Features.Count < 1)
          {
            // If this fallback throws, the outer catch turns the exception into an invalid result.
            featureCollection = TryParseSingleToFeatureCollection(jsonText);
          }
        }
        if (featureCollection == null || featureCollection.Features.Count < 1)
        {
          validity.Message = "Failed to parse the file: " + parseError;
          return validity;
        }
        validity.NumberOfEntries = featureCollection.Features.Count;
        validity.FilePath.Add(path);
        // Distinct runs on GeoJSON types, but two types can map to one ShapeType (Polygon and
        // MultiPolygon both become Polygon), so the Contains check below removes the second
        // duplicate.
        List<GeoJSONObjectType> geometryTypes = featureCollection.Features.Select((Feature x) => x.Geometry.Type).Distinct().ToList();
        if (geometryTypes.Any())
        {
          validity.GeometryTypes = new List<ShapeType>();
          foreach (GeoJSONObjectType geometryType in geometryTypes)
          {
            ShapeType shapeType = ParseShapeType(geometryType);
            if (!validity.GeometryTypes.Contains(shapeType))
            {
              validity.GeometryTypes.Add(shapeType);
            }
          }
        }
        validity.NeedCoordinateConversion = false;
        if (featureCollection.Features.Any())
        {
          foreach (Feature feature in featureCollection.Features)
          {
            UtmCoordinate midPoint = GeoJsonUtils.FindMidPointUtmPosition(feature.Geometry);
            // Any single feature whose midpoint has X outside -90..90 or Y outside -180..180 sets
            // the flag; for example an X of 500000 sets it, while 12.5 and 55.7 leave it false.
            if (midPoint.UtmX > 90.0 || midPoint.UtmX < -90.0 || midPoint.UtmY > 180.0 || midPoint.UtmY < -180.0)
            {
              validity.NeedCoordinateConversion = true;
            }
          }
        }
        if (featureCollection.CRS == null)
        {
          validity.CoordinateSystemWKT = "CoordinateSystem info missing.";
          validity.HasProjectionInfo = false;
        }
        else
        {
          string crsWkt = GeoJsonUtils.ParseCrs(featureCollection.CRS);
          validity.CoordinateSystemWKT = crsWkt;
          validity.HasProjectionInfo = true;
        }
      }
      catch (Exception ex2)
      {
        validity.HasProjectionInfo = false;
        validity.IsValid = false;
        validity.Message = "Failed to parse json file: " + ex2.Message + ".";
        Debug.LogError("JSON/GeoJSON import failed: " + ex2.Message + ".", null);
        return validity;
      }
      // Requires at least one mapped type other than NullShape, so a file whose geometries all
      // fall into the default case of ParseShapeType is reported as invalid even though it has
      // entries.
      validity.IsValid = validity.NumberOfEntries != 0 && validity.GeometryTypes.Any((ShapeType x) => !x.Equals(ShapeType.NullShape));
      return validity;
    }

    public FeatureCollection ParseFile(string path, bool isUtmCoordinates, ConversionInfo conversionInfo)
    {
      string jsonText = File.ReadAllText(path);
      try
      {
        FeatureCollection featureCollection;
        try
        {
          featureCollection = JsonConvert.DeserializeObject<FeatureCollection>(jsonText);
        }
        catch (Exception ex)
        {
          Debug.LogError(ex, null);
          featureCollection = TrySpecialParseToFeatureCollection(jsonText);
          if (featureCollection == null || featureCollection.Features.Count < 1)
          {
            featureCollection = TryParseSingleToFeatureCollection(jsonText);
          }
        }
        // With isUtmCoordinates false, the parsed collection is returned unchanged, including a
        // null result.
        if (isUtmCoordinates)
        {
          DotSpatialGeographicConversions conversions = DotSpatialGeographicConversions.CreateWithDatum(conversionInfo.Datum);
          List<Feature> convertedFeatures = new List<Feature>();
          if (featureCollection != null)
          {
            foreach (Feature feature in featureCollection.Features)
            {
              // Only Polygon and MultiPolygon are converted; features of any other geometry type
              // are not added to convertedFeatures, so they are absent from the returned
              // collection.
              GeoJSONObjectType type = feature.Geometry.Type;
              if (type == GeoJSONObjectType.Polygon)
              {
                Polygon polygon = feature.Geometry as Polygon;
                if (polygon != null)
                {
                  List<LineString> rings = new List<LineString>();
                  foreach (LineString ring in polygon.Coordinates)
                  {
                    List<IPosition> positions = ring.Coordinates.ToList();
                    // Longitude values go in as the X array and latitude values as the Y array,
                    // which matches how a projected easting/northing pair is stored in a GeoJSON
                    // position.
                    List<IPosition> convertedPositions = conversions.EpsgCodeToLatLon(conversionInfo.EpsgCode, positions.Select((IPosition x) => x.Longitude).ToArray(), positions.Select((IPosition x) => x.Latitude).ToArray()).ToList();
                    rings.Add(new LineString(convertedPositions));
                  }
                  Polygon convertedPolygon = new Polygon(rings);
                  // The converted single polygon is wrapped in a MultiPolygon, so every converted
                  // feature has the same geometry type.
                  Feature convertedFeature = new Feature(new MultiPolygon(new List<Polygon> { convertedPolygon }), feature.Properties, (string)null);
                  convertedFeatures.Add(convertedFeature);
                }
              }
              else if (type == GeoJSONObjectType.MultiPolygon)
              {
                MultiPolygon multiPolygon = feature.Geometry as MultiPolygon;
                List<Polygon> polygons = new List<Polygon>();
                if (multiPolygon != null)
                {
                  foreach (Polygon part in multiPolygon.Coordinates)
                  {
                    List<LineString> partRings = new List<LineString>();
                    foreach (LineString ring in part.Coordinates)
                    {
                      List<IPosition> positions = ring.Coordinates.ToList();
                      List<IPosition> convertedPositions = conversions.EpsgCodeToLatLon(conversionInfo.EpsgCode, positions.Select((IPosition x) => x.Longitude).ToArray(), positions.Select((IPosition x) => x.Latitude).ToArray()).ToList();
                      partRings.Add(new LineString(convertedPositions));
                    }
                    Polygon convertedPolygon = new Polygon(partRings);
                    polygons.Add(convertedPolygon);
                  }
                  Feature convertedFeature = new Feature(new MultiPolygon(polygons), feature.Properties, (string)null);
                  convertedFeatures.Add(convertedFeature);
                }
              }
            }
            // Feature IDs are not carried over, because each new Feature is built with a null id.
            featureCollection = new FeatureCollection(convertedFeatures);
          }
        }
        return featureCollection;
      }
      catch (Exception ex2)
      {
        Console.WriteLine(ex2);
        throw;
      }
    }

    /// <summary>
    /// Returns null instead of throwing, so callers can treat a non-object document as a plain
    /// failure.
    /// </summary>
    private static JObject TryParseAsJObject(string jsonText)
    {
      try
      {
        return JObject.Parse(jsonText);
      }
      catch (Exception ex)
      {
        Debug.Log("Could not parse to JObject: " + ex.Message, null);
      }
      return null;
    }

    /// <summary>
    /// Scans the top-level properties for the first one whose text contains "features" and reads
    /// its value as an array of objects with "attributes" and "geometry". The index i can be used
    /// on properties because a JObject's children are exactly its properties, in the same order.
    /// The first matching property decides the result, even if it yields no features.
    /// </summary>
    private static FeatureCollection TrySpecialParseToFeatureCollection(string jsonAsText)
    {
      try
      {
        JObject jObject = TryParseAsJObject(jsonAsText);
        if (jObject == null)
        {
          throw new NullReferenceException();
        }
        if (jObject.HasValues)
        {
          JProperty[] properties = jObject.Properties().ToArray();
          for (int i = 0; i < jObject.Children().Count(); i++)
          {
            if (HasFeatures(jObject.Children().ToArray()[i]))
            {
              JToken value = properties[i].Value;
              JToken[] attributes = value.Children().Select((JToken x) => x["attributes"]).ToArray();
              JToken[] geometries = value.Children().Select((JToken x) => x["geometry"]).ToArray();
              FeatureCollection featureCollection = new FeatureCollection();
              for (int j = 0; j < attributes.Length; j++)
              {
                // Entries that lack either key are skipped, so the returned collection can be
                // smaller than the array.
                if (attributes[j] == null || geometries[j] == null)
                {
                  continue;
                }
                Dictionary<string, object> featureProperties = TryGetProperties(attributes[j]);
                IGeometryObject geometry = TryGetGeoObject(geometries[j]);
                // Geometries without a recognized key are dropped rather than added as empty
                // features.
                if (geometry != null)
                {
                  Feature feature = new Feature(geometry, featureProperties, (string)null);
                  featureCollection.Features.Add(feature);
                }
              }
              return featureCollection;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Debug.Log("Could not parse to FeatureCollection: " + ex.Message, null);
      }
      // An empty collection rather than null is returned on every failure and when no property
      // matches.
      return new FeatureCollection();
    }

    /// <summary>
    /// Returns the geometry for the first child property named rings, point, points or paths,
    /// compared case-insensitively. It passes on the inner arrays of the first element of that
    /// property's value; for rings that is the first ring's coordinate pairs.
    /// </summary>
    private static IGeometryObject TryGetGeoObject(JToken token)
    {
      foreach (JProperty item in token.Children<JProperty>())
      {
        string name = item.Name;
        List<JArray> list = item.Value.First.Children<JArray>().ToList();
        if (name.ToLower().Equals("rings"))
        {
          return ParsePolygon(list);
        }
        if (name.ToLower().Equals("point"))
        {
          return ParsePoint(list);
        }
        if (name.ToLower().Equals("points"))
        {
          return ParseMultiPoint(list);
        }
        if (name.ToLower().Equals("paths"))
        {
          return ParseLineString(list);
        }
      }
      return null;
    }

    /// <summary>
    /// Each pair is read as [x, y], so [10.5, 59.9] becomes longitude 10.5 and latitude 59.9. The
    /// result has a single outer ring and no holes.
    /// </summary>
    private static Polygon ParsePolygon(List<JArray> value)
    {
      List<Position> list = new List<Position>();
      foreach (JArray item in value)
      {
        double latitude = double.Parse(item[1].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture);
        double longitude = double.Parse(item[0].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture);
        Position position = new Position(latitude, longitude, (double?)null);
        list.Add(position);
      }
      return new Polygon(new List<LineString> { new LineString(list) });
    }

    /// <summary>
    /// A plain substring test on the serialized token, so any property whose text mentions
    /// "features" anywhere, including in a nested value, counts as a match.
    /// </summary>
    private static bool HasFeatures(JToken token)
    {
      return token.ToString().Contains("features");
    }

    private static Dictionary<string, object> TryGetProperties(JToken token)
    {
      Dictionary<string, object> dictionary = new Dictionary<string, object>();
      // Every value is stored as its JSON text, so numbers and nested objects come back as
      // strings.
      foreach (JProperty item in token.Children<JProperty>())
      {
        string name = item.Name;
        string value = item.Value.ToString();
        dictionary.Add(name, value);
      }
      return dictionary;
    }

    /// <summary>
    /// Wraps one deserialized Feature in a one-item collection. On failure it logs and rethrows the
    /// original exception, so callers see the Feature deserialization error.
    /// </summary>
    private static FeatureCollection TryParseSingleToFeatureCollection(string jsonText)
    {
      try
      {
        Feature feature = JsonConvert.DeserializeObject<Feature>(jsonText);
        return new FeatureCollection(new List<Feature> { feature });
      }
      catch (Exception ex)
      {
        Debug.LogError("Could not parse to FeatureCollection: " + ex.Message, null);
        JObject jObject = JsonConvert.DeserializeObject<JObject>(jsonText);
        if (jObject.HasValues)
        {
          JToken first = jObject.Values().First();
          first.Values().Count();
        }
        throw;
      }
    }

    /// <summary>
    /// Maps GeoJSON types to shapefile types; MultiLineString becomes PolyLineM, and any type not
    /// listed, such as GeometryCollection, becomes NullShape.
    /// </summary>
    private static ShapeType ParseShapeType(GeoJSONObjectType type)
    {
      switch (type)
      {
        case GeoJSONObjectType.LineString:
          return ShapeType.PolyLine;
        case GeoJSONObjectType.MultiLineString:
          return ShapeType.PolyLineM;
        case GeoJSONObjectType.Point:
          return ShapeType.Point;
        case GeoJSONObjectType.MultiPoint:
          return ShapeType.MultiPoint;
        case GeoJSONObjectType.Polygon:
          return ShapeType.Polygon;
        case GeoJSONObjectType.MultiPolygon:
          return ShapeType.Polygon;
        default:
          return ShapeType.NullShape;
      }
    }
  }
}
