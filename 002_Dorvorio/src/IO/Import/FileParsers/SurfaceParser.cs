/*
 * Imports a surface file and turns it into a GeoJSON outline. ParseSurfaceFile chooses a loading
 * path from the datum and the file extension and hands the file to the surface manager. On success
 * it stores a zipped copy of the raw file and runs UpdateSurface. UpdateSurface may shrink the
 * heightmap image, ExtractBoundary traces the outline into FeatureCollection,
 * GenerateSurfacePolygon builds the Surface from that outline, and GenerateFeatureCollection wraps
 * the Surface in a single-feature collection with a CRS. These steps pass data through static
 * properties, so they must run in this order, and all imports share one set of state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CoordinateSharp;
using Dorvorio.Pres.Surfaces;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Surfaces;
using GeoJSON.Net.CoordinateReferenceSystem;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Dorvorio.Core.Managers;
using Dorvorio.IO.utils;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.GeoJson.Models;
using Dorvorio.Shared.Models.Internal;
using Newtonsoft.Json;
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using OpenCVForUnity.UnityUtils;
using UnityEngine;
using Dorvorio.Pres.Utils;
using GeoJSON.Net;
using LogType = UnityEngine.LogType;
using Mathf = UnityEngine.Mathf;
using Rect = OpenCVForUnity.CoreModule.Rect;
using Size = OpenCVForUnity.CoreModule.Size;
using Utils = OpenCVForUnity.UnityUtils.Utils;

namespace Dorvorio.IO.Import.FileParsers
{
    /// <summary>
    /// Implements IFileParser only in part: ParseFile throws, and surfaces go through
    /// ParseSurfaceFile with a completion callback instead.
    /// </summary>
    public class SurfaceParser : IFileParser
    {
        /// <summary>
        /// Static state is shared by every instance and every import. Each step below reads what
        /// the previous step wrote, and the callbacks reset the import values through
        /// RestoreImportState.
        /// </summary>
        private static Dorvorio.Shared.Models.Surfaces.ISurface Surface { get; set; }
        private static GdalMetaData SurfaceTiffMetadata { get; set; }
        private static Dorvorio.Shared.Models.Surfaces.SurfaceCoordinateUtilities SurfaceCoordinateUtilities { get; set; }
        private static Domain Domain { get; set; }
        private static string GeodeticDatum { get; set; }
        private static string SurfaceName { get; set; }
        private static int UtmZone { get; set; }
        private static Guid ContentId { get; set; }
        private static FeatureCollection FeatureCollection { get; set; }

        /// <summary>
        /// Checks the validity of a file to import
        /// </summary>
        /// <param name="path">The path to the file</param>
        /// <returns>Returns the import validity of the file</returns>
        public FileImportValidity CheckValidity(string path)
        {
            // Reports a fixed result without opening the file: one polygon entry, always valid,
            // needing coordinate conversion, with placeholder coordinate system text. The
            // collection initializer adds path to the existing FilePath collection.
            return new FileImportValidity
            {
                NumberOfEntries = 1,
                FilePath = {path},
                GeometryTypes = new List<EGIS.ShapeFileLib.ShapeType> {EGIS.ShapeFileLib.ShapeType.Polygon},
                NeedCoordinateConversion = true,
                CoordinateSystemWKT = "CoordinateSystem info missing.",
                IsValid = true
            };
        }


        /// <summary>
        /// Not supported for surfaces, use ParseSurfaceFile instead
        /// </summary>
        public FeatureCollection ParseFile(string path, bool isUtmCoordinates, ConversionInfo conversionInfo)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Results come back through onComplete as a collection and an error string. On success the
        /// string is empty; on failure the collection is empty. Each call draws a new ContentId.
        /// </summary>
        public void ParseSurfaceFile(string rawFilePath,ConversionInfo conversionInfo, Domain depthUnit, Action<FeatureCollection, string> onComplete)
        {
            Domain = depthUnit;
            GeodeticDatum = conversionInfo.Datum;
            UtmZone = conversionInfo.Zone;
            SurfaceName = Path.GetFileNameWithoutExtension(rawFilePath);
            var extension = Path.GetExtension(rawFilePath);
            ContentId = Guid.NewGuid();
            // Snapshot of this call's values, captured by the callbacks below so they can write
            // them back into the shared static fields before continuing.
            var importState = (depthUnit, GeodeticDatum, UtmZone, SurfaceName, ContentId);
            if (GeodeticDatum == "WGS84")
            {
                // WGS84 accepts only .tif or .tiff. The comparison is case-sensitive, so a file
                // ending in .TIF gets the unsupported-format message.
                if (extension.Equals(".tif")||extension.Equals(".tiff"))
                {
                    using (var br = new BinaryReader(new FileStream(rawFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)))
                    {
                        long numBytes = br.BaseStream.Length;
                        // ReadBytes takes an int count, so files of 2 GiB or more are rejected
                        // before the cast could overflow.
                        if (numBytes > int.MaxValue)
                        {
                            throw new InvalidOperationException("Stream is too large.");
                        }
                        var bytes = br.ReadBytes((int)numBytes);
                        DataManagerFactory.GetSurfaceManager().GetSurfaceMetaImageFile(ContentId, bytes, SurfaceName, UtmZone, false, GeodeticDatum, (surfaceCloudService,  success) =>
                        {
                            if (success)
                            {
                                // The callback may run after another import has replaced the
                                // static fields, so this import's values are restored before
                                // UpdateSurface and its helpers read them.
                                RestoreImportState(importState);
                                // The raw-data key is the id returned by the service, not the
                                // local ContentId.
                                CreateAndAddZipFileDataToSurfaceManager(surfaceCloudService.ContentId, rawFilePath);
                                onComplete?.Invoke(UpdateSurface(surfaceCloudService, true), "");
                            }
                            else
                            {
                                onComplete?.Invoke(new FeatureCollection(), surfaceCloudService.ErrorMessage);
                            }
                        });
                        br.Close();
                    }
                }
                else
                {
                    onComplete?.Invoke(new FeatureCollection(),"The provided file format for WGS84 datum is not supported.Try uploading a tiff file.");
                }
                // WGS84 files never reach the extension switch below.
                return;
            }
            switch (extension)
            {
                // ZMAP files load through a direct call that returns null on failure. This path
                // has no callback, so the statics set at the top of this method are used as they
                // are.
                case ".dat" or ".zmap":
                {
                    var surfaceCloudService = DataManagerFactory.GetSurfaceManager()
                        .LoadZmapPlusSurface(rawFilePath, ContentId);
                    if (surfaceCloudService != null)
                    {
                        CreateAndAddZipFileDataToSurfaceManager(surfaceCloudService.ContentId, rawFilePath);
                        onComplete?.Invoke(UpdateSurface(surfaceCloudService, true),"");
                    }
                    else
                    {
                        onComplete?.Invoke(new FeatureCollection(),"The provided file could not be loaded.");
                    }

                    break;
                }
                case ".xyz":
                {

                    // The metadata is stripped from .xyz files first, and the remaining data goes
                    // to the same image service as the tiff path.
                    var dataWithoutMetadata =
                        DataManagerFactory.GetSurfaceManager().RemoveMetadataFromXyzFile(rawFilePath);

                    DataManagerFactory.GetSurfaceManager().GetSurfaceMetaImageFile(ContentId, dataWithoutMetadata, SurfaceName, UtmZone, false,
                        GeodeticDatum, (xyzSurfaceCloudService, success) =>
                        {
                            if (success)
                            {
                                RestoreImportState(importState);
                                CreateAndAddZipFileDataToSurfaceManager(xyzSurfaceCloudService.ContentId, rawFilePath);
                                onComplete?.Invoke(UpdateSurface(xyzSurfaceCloudService, true),"");
                            }
                            else
                            {
                                onComplete?.Invoke(new FeatureCollection(), xyzSurfaceCloudService.ErrorMessage);
                            }
                        });
                    break;
                }
                // Any other extension is sent as raw bytes to the image service, including .tif
                // under a datum other than WGS84.
                default:
                {
                    using (var br = new BinaryReader(new FileStream(rawFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)))
                    {
                        long numBytes = br.BaseStream.Length;
                        if (numBytes > int.MaxValue)
                        {
                            throw new InvalidOperationException("Stream is too large.");
                        }
                        var bytes = br.ReadBytes((int)numBytes);
                        DataManagerFactory.GetSurfaceManager().GetSurfaceMetaImageFile(ContentId, bytes, SurfaceName, UtmZone, false, GeodeticDatum, (surfaceCloudService,  success) =>
                        {
                            if (success)
                            {
                                RestoreImportState(importState);
                                CreateAndAddZipFileDataToSurfaceManager(surfaceCloudService.ContentId, rawFilePath);
                                onComplete?.Invoke(UpdateSurface(surfaceCloudService, true), "");
                            }
                            else
                            {
                                onComplete?.Invoke(new FeatureCollection(), surfaceCloudService.ErrorMessage);
                            }
                        });
                        br.Close();
                    }
                    break;
                }

            }
        }
        /// <summary>
        /// Writes a captured snapshot back into the static properties. The tuple order matches the
        /// importState built in ParseSurfaceFile.
        /// </summary>
        private static void RestoreImportState((Domain domain, string datum, int zone, string name, Guid id) state)
        {
            Domain = state.domain;
            GeodeticDatum = state.datum;
            UtmZone = state.zone;
            SurfaceName = state.name;
            ContentId = state.id;
        }

        /// <summary>
        /// Updates the current surface, its Metadata, its coordinate utilities based on the original surface cloud service.
        /// The heightmap picture might get resized in order to make it compatible with opencv.
        /// </summary>
        /// <param name="surfaceCloudService">The original image</param>
        /// <param name="success">Specifies if the original image was originally successfully retrieved</param>
        /// <returns></returns>
        private static FeatureCollection UpdateSurface(SurfaceCloudServices surfaceCloudService, bool success)
        {
            // The cast requires the service object to be a SurfaceOriginalPng and throws
            // InvalidCastException otherwise. SurfaceTiffMetadata and SurfaceCoordinateUtilities
            // are assigned before the checks below, so they change even when this method returns
            // early.
            var surfaceOriginalPng = ((SurfaceOriginalPng)surfaceCloudService);
            SurfaceTiffMetadata = surfaceOriginalPng.Metadata;
            SurfaceCoordinateUtilities =
                new SurfaceCoordinateUtilitiesClient(SurfaceTiffMetadata);
            // Each failed check logs and returns an empty collection, leaving Surface and
            // FeatureCollection as an earlier import left them.
            if (string.IsNullOrEmpty(surfaceOriginalPng.OriginalPngImage))
            {
                Debug.LogError("The original image in updateSurface is null.");
                return new FeatureCollection();
            }
            if (surfaceOriginalPng.Metadata == null)
            {
                Debug.LogError("The metadata in updateSurface is null.");
                return new FeatureCollection();
            }

            if (SurfaceCoordinateUtilities == null)
            {
                Debug.LogError("The SurfaceCoordinateUtilities in updateSurface is null.");
                return new FeatureCollection();
            }

            var texture = surfaceOriginalPng.GetOriginalImagePngTexture();
            var originalMat = new Mat(texture.height, texture.width, CvType.CV_8UC4);
            OpenCVForUnity.UnityUtils.Utils.texture2DToMat(texture, originalMat);
            // An image wider or taller than 4999 pixels is shrunk and re-encoded. The base64 PNG
            // then replaces the original on the service object, so the boundary below is traced
            // from the reduced image.
            if (originalMat.width() > 4999 || originalMat.height() > 4999)
            {
                surfaceOriginalPng.OriginalPngImage=ReduceHeightmapResolution(originalMat);
            }
            if (string.IsNullOrEmpty(surfaceOriginalPng.OriginalPngImage))
            {
                Debug.LogError("The original image in updateSurface is null after reducing resolution.");
            }
            ExtractBoundary(surfaceOriginalPng.GetOriginalImagePngTexture());
            // The domain and datum passed on are read back from the Surface that
            // GenerateSurfacePolygon has just built.
            return GenerateFeatureCollection(Surface.Domain, Surface.GeodeticDatum);
        }

        /// <summary>
        /// Fits the image to 4999 pixels on its longer side, keeps the aspect ratio, and returns it
        /// as a base64 PNG. For 8000 by 2000 the ratio is 4, so the width becomes 4999 and the
        /// height RoundToInt(4999 / 4) = 1250. For 2000 by 8000 the ratio is 0.25, giving width
        /// 1250 and height 4999. A square image takes the rounding branch in both lines and becomes
        /// 4999 by 4999.
        /// </summary>
        private static string ReduceHeightmapResolution(Mat src)
        {
            var ratio = (float)src.width() / (float)src.height();
            var resultWidth = src.width() > src.height() ? 4999 :  Mathf.RoundToInt(4999 * ratio);
            var resultHeight = src.height() > src.width() ? 4999 :  Mathf.RoundToInt(4999 / ratio);
            var resultMat = new Mat(resultHeight, resultWidth, CvType.CV_8UC4);
            Imgproc.resize(src,resultMat,new Size(resultMat.width(),resultMat.height()));
            var texture = new Texture2D(resultMat.width(), resultMat.height(), TextureFormat.RGBA32, false);
            OpenCVForUnity.UnityUtils.Utils.matToTexture2D(resultMat, texture);
            return Convert.ToBase64String(texture.EncodeToPNG());
        }
        /// <summary>
        /// Creates  a feature collection from the current surface with its properties and the CRS.
        /// The outline holds latitude and longitude, so the CRS is the datum's geographic one.
        /// </summary>
        /// <param name="domain">The surface domain</param>
        /// <param name="datum">The surface datum</param>
        /// <returns></returns>
        private static FeatureCollection GenerateFeatureCollection(Domain domain, string datum)
        {
            var fc = new FeatureCollection();
            var surfacePolygon = new Feature(
                Surface.GetMultiPolygon(),
                Surface.SurfaceProperty);
            Surface.Domain = domain;
            Surface.GeodeticDatum = datum;
            // ED50 outlines were converted from UTM to ED50 latitude and longitude, EPSG:4230.
            surfacePolygon.CRS = datum == "WGS84"
                ? new NamedCRS("EPSG:4326")
                : new NamedCRS("EPSG:4230");
            fc.Features.Add(surfacePolygon);
            // This replaces the boundary collection that ExtractBoundary stored, so
            // GenerateSurfacePolygon must run before this point.
            FeatureCollection = fc;
            return fc;
        }

        /// <summary>
        /// Takes the MultiPolygon that contains the surface polygon and extracts it to a surface.Polygon
        /// </summary>
        private static void GenerateSurfacePolygon()
        {
            // Rebuilds each outline polygon ring by ring into a new MultiPolygon. Features whose
            // geometry is not a Polygon are logged and skipped, and an empty result is still used
            // to build the Surface.
            var polygonList = new List<Polygon>();
            foreach (var feature in FeatureCollection.Features)
            {
                if (feature.Geometry is not Polygon polygon)
                {
                    Debug.LogError("The geometry in polygon is null in GenerateSurfacePolygon");
                    continue;
                }
                var lineStringList = new List<LineString>();
                foreach (var ls in polygon.Coordinates)
                {
                    var positions = new List<IPosition>();
                    foreach (var cs in ls.Coordinates)
                    {
                        // For ED50, the Longitude and Latitude fields are passed to the converter
                        // as easting and northing, with the stored UtmZone and the northern
                        // hemisphere. Positions for any other datum are kept unchanged.
                        if (GeodeticDatum=="ED50")
                        {
                            //The positions are converted to latitude and longitude
                            var latLngUtmConverter = new LatLngUTMConverter(GeodeticDatum);
                            var position = latLngUtmConverter.convertUtmToLatLng(cs.Longitude, cs.Latitude, UtmZone, "N");
                            positions.Add(new Position(position.Lat, position.Lng));
                        }
                        else
                        {
                            positions.Add(cs);
                        }
                    }
                    lineStringList.Add(new LineString(positions));
                }

                polygonList.Add(new Polygon(lineStringList));
            }

            if (polygonList.Count == 0)
            {
                Debug.LogError("The polygonList is empty in GenerateSurfacePolygon");
            }
            // Every import that gets this far replaces Surface, and its multipolygon holds the
            // converted outline.
            Surface = new Dorvorio.Shared.Models.Surfaces.Surface(SurfaceName, ContentId, "Surface",
                DataType.Surface, UtmZone, GeodeticDatum, new MultiPolygon(polygonList));
            // The UtmPosition property stores the corner at minimum X and Y together with the
            // minimum depth value, serialized as JSON next to the domain and the serialized
            // coordinate utilities.
            var minUtmCornerValues = new UtmCoordinate(SurfaceCoordinateUtilities.MinX, SurfaceCoordinateUtilities.MinY,
                SurfaceCoordinateUtilities.MinValueDepth, UtmZone);
            Surface.SurfaceProperty.Add("UtmPosition",JsonConvert.SerializeObject(minUtmCornerValues));
            Surface.SurfaceProperty.Add("Domain", Domain);
            Surface.SurfaceProperty.Add("SurfaceCoordinateUtilities",
                JsonConvert.SerializeObject(SurfaceCoordinateUtilities));
        }

        /// <summary>
        /// Parses a GeoJSONObjectType to a shapeType
        /// </summary>
        /// <param name="type">The GeoJSON type of the feature</param>
        /// <returns>The corresponding ShapeType</returns>
        private static EGIS.ShapeFileLib.ShapeType ParseShapeType(GeoJSONObjectType type)
        {
            // MultiLineString maps to PolyLineM, and both Polygon and MultiPolygon map to Polygon.
            // Any other GeoJSON type becomes NullShape.
            switch (type)
            {
                case GeoJSONObjectType.LineString:
                    return EGIS.ShapeFileLib.ShapeType.PolyLine;
                case GeoJSONObjectType.MultiLineString:
                    return EGIS.ShapeFileLib.ShapeType.PolyLineM;
                case GeoJSONObjectType.Point:
                    return EGIS.ShapeFileLib.ShapeType.Point;
                case GeoJSONObjectType.MultiPoint:
                    return EGIS.ShapeFileLib.ShapeType.MultiPoint;
                case GeoJSONObjectType.MultiPolygon:
                    return EGIS.ShapeFileLib.ShapeType.Polygon;
                case GeoJSONObjectType.Polygon:
                    return EGIS.ShapeFileLib.ShapeType.Polygon;
                default:
                    return EGIS.ShapeFileLib.ShapeType.NullShape;
            }
        }

        /// <summary>
        /// Traces the outline from the heightmap texture, which may have been reduced, using the
        /// current SurfaceCoordinateUtilities. It stores the outline in FeatureCollection and then
        /// builds the Surface from it.
        /// </summary>
        private static void ExtractBoundary(Texture2D texture)
        {
            BoundaryGeneratorOpencv boundaryGeneratorOpencv = new BoundaryGeneratorOpencv();
            FeatureCollection = boundaryGeneratorOpencv.GenerateBoundary(texture, SurfaceCoordinateUtilities);
            GenerateSurfacePolygon();
        }
        
        /// <summary>
        /// Stores a zip of the raw file under contentId at most once. It does nothing when the
        /// manager is not a SurfaceManager or already holds data for that id. The whole file is
        /// read with the same 2 GiB limit, and the zip is named after the file name without its
        /// extension.
        /// </summary>
        internal static void CreateAndAddZipFileDataToSurfaceManager(Guid contentId, string rawFilePath)
        {
            var surfaceManager = DataManagerFactory.GetSurfaceManager() as SurfaceManager;
            if (surfaceManager is null)
            {
                return;
            }

            if (surfaceManager.SurfaceRawData.ContainsKey(contentId))
            {
                return;
            }

            using var br = new BinaryReader(new FileStream(rawFilePath, FileMode.Open, FileAccess.Read, FileShare.Read));
            var numBytes = br.BaseStream.Length;
            if (numBytes > int.MaxValue)
            {
                throw new InvalidOperationException("Stream is too large.");
            }

            var bytes = br.ReadBytes((int)numBytes);
            surfaceManager.SurfaceRawData.Add(contentId,
                DataManagerFactory.GetSurfaceManager().CreateZipFromByteArray(bytes,
                    Path.GetFileNameWithoutExtension(rawFilePath)));
            br.Close();
        }
    }
}
