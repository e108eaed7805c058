/*
 * Turns a ZMap Plus grid file into a grayscale height-map texture, and maps a ZMap Plus header
 * onto GDAL-style metadata. LoadZmapPlusSurface reads the file with ZMapPlusReader, builds
 * coordinate utilities from its header and hands both to CreateZmapHeightMap. That method clears
 * the texture to transparent, then writes every valid depth as an opaque gray normalized between
 * the minimum and maximum depth. Bad input is logged, not thrown, and a texture is always
 * returned.
 */
using System;
using System.Globalization;
using System.IO;
using Dorvorio.Shared.Models.Surfaces;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Sirenix.Utilities;
using System.Linq;
using Dorvorio.Core.DataTypes.ZMapPlus;
namespace Dorvorio.Pres.Surfaces
{
    public class SurfaceTextureCreation
    {
        public Texture2D LoadZmapPlusSurface(string surfacePath)
        {
            // Element 0 is the name up to the first dot, e.g. "top.horizon.zmap" gives "top"; it
            // is used only in log messages.
            string[] pathSplit = Path.GetFileName(surfacePath).Split('.');
            ZMapPlusReader zMapPlusReader = new ZMapPlusReader();

            zMapPlusReader.Init(surfacePath);
            SurfaceCoordinateUtilities surfaceCoordinateUtilities = new SurfaceCoordinateUtilitiesClient(zMapPlusReader.ZmapPlusMetaData);

            return CreateZmapHeightMap(zMapPlusReader, pathSplit[0], surfaceCoordinateUtilities);
        }

        private Texture2D CreateZmapHeightMap(ZMapPlusReader zMapPlusReader, string fileName, SurfaceCoordinateUtilities surfaceCoordinateUtilities)
        {
            // Both checks only log, and the method carries on building the texture.
            if (surfaceCoordinateUtilities == null)
            {
                Debug.LogError("SurfaceCoordinateUtilities is null");
            }
            else if (surfaceCoordinateUtilities.MaxWidth == 0 || surfaceCoordinateUtilities.MaxHeight == 0 ||
                     surfaceCoordinateUtilities.MinValueDepth == 0 || surfaceCoordinateUtilities.MaxValueDepth == 0)
            {
                Debug.LogError($"SurfaceCoordinateUtilities is not initialized properly. Surface: {fileName}. \n  Surface coordinate utilities: {surfaceCoordinateUtilities}");
            }

            // Sized from the header's column and row counts, RGBA32, without mipmaps.
            Texture2D heightMap = new Texture2D(zMapPlusReader.ZmapPlusMetaData.NumColumns,
                zMapPlusReader.ZmapPlusMetaData.NumRows, TextureFormat.RGBA32, false);

            bool set = false;
            // Sign multiplier for every depth, decided once from the first valid sample.
            int flip = 1;

            int numberOfDataPoints = 0;
            Color colorData = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            int index = 0;

            double[] data = zMapPlusReader.DepthValue.ToArray();

            float lerpedHeight = 0;

            // First pass sets every pixel to transparent black, so cells without data stay
            // see-through. Rows are mirrored (y = MaxHeight - j - 1) because Unity textures start
            // at the bottom-left, so j = 0 lands on the top row.
            for (int i = 0; i < surfaceCoordinateUtilities.MaxWidth; i++)
            {
                for (int j = 0; j < surfaceCoordinateUtilities.MaxHeight; j++)
                {
                    colorData = new Color(0.0f, 0.0f, 0.0f, 0.0f);
                    heightMap.SetPixel(i, surfaceCoordinateUtilities.MaxHeight - j - 1, colorData);
                }
            }

            // The data is walked column by column: j moves fastest, so consecutive samples run
            // down one column. index advances even for NaN cells, which keeps later samples in
            // their positions.
            for (int i = 0; i < surfaceCoordinateUtilities.MaxWidth; i++)
            {
                for (int j = 0; j < surfaceCoordinateUtilities.MaxHeight; j++)
                {
                    // The bounds check stops reading when the file held fewer values than the
                    // grid; null cells were stored as NaN by the reader.
                    if (index < data.Length && !float.IsNaN((float)data[index]))
                    {
                        // Only the first valid sample is checked: if it falls outside [floor(min),
                        // ceil(max)], all depths are negated. E.g. with min 1000 and max 2000, a
                        // first value of -1500 sets flip to -1, so -1250 later becomes 1250.
                        if (!set)
                        {
                            var min = (int)Math.Floor(surfaceCoordinateUtilities.MinValueDepth);
                            var max = (int)Math.Ceiling(surfaceCoordinateUtilities.MaxValueDepth);
                            if ((int)Math.Floor(data[index]) < min || (int)Math.Ceiling(data[index]) > max)
                            {
                                flip = -1;
                            }

                            set = true;
                        }

                        // Linear position in the depth range: with min 1000 and max 2000, a depth
                        // of 1250 gives (1250 - 1000) / 1000 = 0.25.
                        lerpedHeight = (float)((flip * data[index] - surfaceCoordinateUtilities.MinValueDepth) / (surfaceCoordinateUtilities.MaxValueDepth - surfaceCoordinateUtilities.MinValueDepth));
                        colorData = new Color(lerpedHeight, lerpedHeight, lerpedHeight, 1);
                        heightMap.SetPixel(i, surfaceCoordinateUtilities.MaxHeight - j - 1, colorData);
                        numberOfDataPoints++;
                    }

                    index++;
                }
            }

            // Fewer than three valid samples is logged as missing data, but the texture is still
            // returned.
            if (numberOfDataPoints < 3)
            {
                Debug.LogError($"There was no data to create the heightmap. Surface: {fileName}. \n  Surface coordinate utilities: {surfaceCoordinateUtilities}");
            }

            // Uploads the SetPixel changes to the GPU; without it the texture would not show the
            // written pixels.
            heightMap.Apply();

            return heightMap;
        }

        /// <summary>
        /// Corners are written as "x, y" strings in invariant culture, so decimals always use a
        /// dot; e.g. MinX 0 and MaxX 10 give a center x of 5. The depth statistics come from
        /// MinDepth and MaxDepth, which the reader fills only after parsing the data.
        /// </summary>
        public GdalMetaData MapZMapPlusHeaderToGeoTiffMetadata(ZMapPlusHeaderDTO zMapPlusHeader)
        {
            var gdalMetaData = new GdalMetaData
            {
                Driver = zMapPlusHeader.FileType,
                Files = zMapPlusHeader.FileCategory,
                Size = $"{zMapPlusHeader.NumColumns},{zMapPlusHeader.NumRows}"
            };

            var cornerCoordinates = new GdalMetaData.CornerCoordinatesClass();
            cornerCoordinates.UpperLeft = $"{zMapPlusHeader.MinX.ToString(CultureInfo.InvariantCulture)}, {zMapPlusHeader.MaxY.ToString(CultureInfo.InvariantCulture)}";
            cornerCoordinates.LowerLeft = $"{zMapPlusHeader.MinX.ToString(CultureInfo.InvariantCulture)}, {zMapPlusHeader.MinY.ToString(CultureInfo.InvariantCulture)}";
            cornerCoordinates.UpperRight = $"{zMapPlusHeader.MaxX.ToString(CultureInfo.InvariantCulture)}, {zMapPlusHeader.MaxY.ToString(CultureInfo.InvariantCulture)}";
            cornerCoordinates.LowerRight = $"{zMapPlusHeader.MaxX.ToString(CultureInfo.InvariantCulture)}, {zMapPlusHeader.MinY.ToString(CultureInfo.InvariantCulture)}";
            cornerCoordinates.Center = $"{((zMapPlusHeader.MinX + zMapPlusHeader.MaxX) / 2).ToString(CultureInfo.InvariantCulture)}, {((zMapPlusHeader.MinY + zMapPlusHeader.MaxY) / 2).ToString(CultureInfo.InvariantCulture)}";

            gdalMetaData.CornerCoordinates = cornerCoordinates;

            gdalMetaData.Band1_Statistics_Min =
                zMapPlusHeader.MinDepth;
            gdalMetaData.Band1_Statistics_Max =
                zMapPlusHeader.MaxDepth;

            return gdalMetaData;
        }
    }
}
