/*
 * Turns the opaque part of a Texture2D into a GeoJSON FeatureCollection of polygons in surface
 * coordinates. GenerateBoundary stores the coordinate utilities. ExtractActualBoundary then builds
 * a binary mask from the texture's alpha channel, fills small transparent specks, traces contours,
 * drops small ones and keeps only outermost contours. Each kept contour is closed, and its pixel
 * points are scaled into the MinX..MaxX and MinY..MaxY extent of the stored utilities, so those
 * must be set before extraction runs. The export helpers write indented GeoJSON, or a PNG of
 * contour outlines, to disk.
 */
using System;
using System.IO;
using System.Collections.Generic;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using OpenCVForUnity.UnityUtils;
using UnityEngine;
using Color = UnityEngine.Color;
using Dorvorio.Shared.Models.Surfaces;
using System.Linq;

namespace Dorvorio.Pres.Surfaces
{

    public class BoundaryGeneratorOpencv
    {
        /// <summary>
        /// Pixel-area threshold used twice: CreateBinaryImage fills regions enclosing less than
        /// this, and FilterContoursByArea keeps only contours larger than it. A contour of exactly
        /// 100 therefore survives the first pass and is dropped by the second.
        /// </summary>
        private int minAreaSize = 100;
        /// <summary>
        /// Set by each GenerateBoundary call and read by ConvertContourToPositions during that
        /// extraction, so the most recent call's utilities define the output extent.
        /// </summary>
        private SurfaceCoordinateUtilities _surfaceCoordinateUtilities;
        /// <summary>
        /// Logs and returns null, not an empty collection, when no polygon survives extraction, so
        /// callers must check for null.
        /// </summary>
        public FeatureCollection GenerateBoundary(Texture2D texture, 
            SurfaceCoordinateUtilities surfaceCoordinateUtilities)
        {
            _surfaceCoordinateUtilities = surfaceCoordinateUtilities;
            
            var polygons = ExtractActualBoundary(texture);
            if (polygons.Count == 0)
            {
                Debug.LogError("No boundary found in GenerateBoundary");
                return null;
            }
            
            var features = polygons.Select(polygon => new Feature(polygon)).ToList();
            if (features.Count == 0)
            {
                Debug.LogError("No features found in GenerateBoundary");
                return null;
            }

            return new FeatureCollection(features);
        }

        /// <summary>
        /// Serializes, parses the text back and serializes it again so the file is written as
        /// indented JSON; File.WriteAllText overwrites any existing file at outputPath.
        /// </summary>
        private void ExportToGeoJson(List<Polygon> polygons, string outputPath)
        {
            var geoJsonString = JsonConvert.SerializeObject(new FeatureCollection(
                    polygons.Select(polygon => new Feature(polygon)).ToList()
                )
            );
            geoJsonString = JsonConvert.SerializeObject(JsonConvert.DeserializeObject(geoJsonString), Formatting.Indented);
            File.WriteAllText(outputPath, geoJsonString);
        }
        
        /// <summary>
        /// Three-channel conversion, so alpha is not kept here, unlike in LoadImage.
        /// </summary>
        private Mat ConvertTextureToMat(Texture2D texture)
        {
            var mat = new Mat(texture.height, texture.width, CvType.CV_8UC3);
            OpenCVForUnity.UnityUtils.Utils.texture2DToMat(texture, mat);
            return mat;
        }
        private Texture2D ConvertMatToTexture(Mat material)
        {
            var texture = new Texture2D(material.cols(), material.rows());
            OpenCVForUnity.UnityUtils.Utils.matToTexture2D(material, texture);
            return texture;
        }

        /// <summary>
        /// Only contours that lie inside no other contour become polygons, each with a single
        /// exterior ring; nested contours yield neither holes nor separate features. An empty image
        /// gives an empty list.
        /// </summary>
        private List<Polygon> ExtractActualBoundary(Texture2D inputTexture)
        {
            var polygons = new List<Polygon>();

            // Step 1: Load the image
            var image = LoadImage(inputTexture);
            if (image.empty())
            {
                Debug.LogError("The image was not loaded correctly.");
                return polygons;
            }
            

            // Step 2: Create a binary image
            var binary = CreateBinaryImage(image);

            // Step 3: Find contours in the binary image
            var contours = new List<MatOfPoint>();
            var hierarchy = new Mat();
            // RETR_TREE gives one [next, previous, first child, parent] hierarchy entry per
            // contour, indexed by the contour's position in this unfiltered list.
            Imgproc.findContours(binary, contours, hierarchy, Imgproc.RETR_TREE, Imgproc.CHAIN_APPROX_SIMPLE);

            // Filter out small contours
            var allContours = contours;
            // allContours keeps the unfiltered list because hierarchy indices refer to it, and
            // filtering assigns a new list to contours, so IndexOf below can still recover each
            // contour's original index.
            contours = FilterContoursByArea(contours, minAreaSize);
            
            var t = ConvertMatToTexture(binary);

            // Step 4: Convert contours to GeoJSON polygons
            for (var i = 0; i < contours.Count; i++)
            {
                var contour = contours[i];
                // CloseContour appends to this same contour object and returns it.
                var smoothed = CloseContour(contour);
                
                // Element 3 of the hierarchy entry is the parent index; -1 marks a top-level
                // contour.
                if ((int)hierarchy.get(0, allContours.IndexOf(contour))[3] == -1)
                {
                    polygons.Add(new Polygon(new List<LineString>
                    {
                        new(ConvertContourToPositions(new List<MatOfPoint>{smoothed}, image.width(), image.height()))
                    }));
                }
            }
            return polygons;
        }
        
        /// <summary>
        /// Draws every contour (index -1) as a one-pixel white outline on a black image of the
        /// texture's size, then saves it as PNG.
        /// </summary>
        private void ExportBoundaryAsImage(Texture2D texture, List<MatOfPoint> contours, string outputPath)
        {
            // Create a new Mat with the same dimensions as the input texture
            var boundaryImage = Mat.zeros(texture.height, texture.width, CvType.CV_8UC3);

            // Draw contours on the boundary image
            Imgproc.drawContours(boundaryImage, contours, -1, new Scalar(255, 255, 255), 1);

            // Convert Mat to Texture2D
            var boundaryTexture = ConvertMatToTexture(boundaryImage);

            // Save the texture as PNG
            SaveTextureAsPNG(boundaryTexture, outputPath);
        }

        /// <summary>
        /// Four channels, so the alpha channel is available to CreateBinaryImage.
        /// </summary>
        private Mat LoadImage(Texture2D inputTexture)
        {
            var image = new Mat(inputTexture.height, inputTexture.width, CvType.CV_8UC4);
            OpenCVForUnity.UnityUtils.Utils.texture2DToMat(inputTexture, image);
            return image;
        }

        /// <summary>
        /// Returns a mask where pixels with alpha above 0 are 255 and fully transparent pixels are
        /// 0, except that transparent regions inside contours smaller than minAreaSize also end up
        /// 255.
        /// </summary>
        private Mat CreateBinaryImage(Mat image)
        {
            var channels = new List<Mat>();
            OpenCVForUnity.CoreModule.Core.split(image, channels);
            var alpha = channels[3].clone(); // Get alpha channel for contours
            
            // With threshold 0 and THRESH_BINARY_INV, alpha 0 becomes 255 and any alpha from 1 to
            // 255 becomes 0, so transparent pixels are white at this stage.
            Imgproc.threshold(alpha, alpha, 0, 255, Imgproc.THRESH_BINARY_INV);

            // Filter out small contours
            var contours = new List<MatOfPoint>();
            var hierarchy = new Mat();
            Imgproc.findContours(alpha, contours, hierarchy, Imgproc.RETR_TREE, Imgproc.CHAIN_APPROX_SIMPLE);
            for (var i = 0; i < contours.Count; i++)
            {
                // Contours of area minAreaSize or more are left untouched; smaller ones are filled
                // solid (thickness -1) with 0, merging them with the opaque pixels.
                if (!(Imgproc.contourArea(contours[i]) < minAreaSize)) continue;
                Imgproc.drawContours(alpha, contours, i, new Scalar(0), -1);
            }
            
            // Invert the binary image
            OpenCVForUnity.CoreModule.Core.bitwise_not(alpha, alpha);
            
            return alpha;
        }

        private List<MatOfPoint> FindContours(Mat binary)
        {
            var contours = new List<MatOfPoint>();
            var hierarchy = new Mat();
            Imgproc.findContours(binary, contours, hierarchy, Imgproc.RETR_TREE, Imgproc.CHAIN_APPROX_SIMPLE);
            return contours;
        }

        /// <summary>
        /// Keeps only contours with area strictly greater than minArea.
        /// </summary>
        private List<MatOfPoint> FilterContoursByArea(List<MatOfPoint> contours, double minArea)
        {
            return contours.Where(contour => Imgproc.contourArea(contour) > minArea).ToList();
        }
        
        /// <summary>
        /// Requires at least one point, since index 0 is read without a check. The passed
        /// MatOfPoint is changed in place so its ring ends on its first point, as a GeoJSON polygon
        /// ring must: points A,B,C become A,B,C,A, while A,B,C,A is returned unchanged.
        /// </summary>
        private MatOfPoint CloseContour(MatOfPoint smoothed)
        {
            // Close the contour by appending the first point to the end
            var firstPoint = smoothed.toArray()[0];
            var lastPoint = smoothed.toArray()[smoothed.toArray().Length - 1];
            if (!firstPoint.Equals(lastPoint))
            {
                smoothed.push_back(new MatOfPoint(firstPoint));
            }
            return smoothed;
        }

        /// <summary>
        /// File.WriteAllBytes overwrites any file at path.
        /// </summary>
        private void SaveTextureAsPNG(Texture2D texture, string path)
        {
            var bytes = texture.EncodeToPNG();
            File.WriteAllBytes(path, bytes);
        }
        
        /// <summary>
        /// Scales each pixel point linearly into the stored extent: x/imageWidth maps to MinX..MaxX
        /// and y/imageHeight to MinY..MaxY, so row 0 lands on MinY. Example: width 200, MinX 1000,
        /// MaxX 3000 and pixel x 50 give 50/200*2000+1000 = 1500. Points from all given contours
        /// are joined into one list; null input logs an error and returns an empty list.
        /// </summary>
        private List<IPosition> ConvertContourToPositions(List<MatOfPoint> contours, double imageWidth, double imageHeight)
        {
            var positions = new List<IPosition>();
            if(contours != null)
            {
                foreach (var contour in contours)
                {
                    var points = contour.toList();
                
                    foreach (var point in points)
                    {
                        var worldX = point.x / imageWidth * (_surfaceCoordinateUtilities.MaxX - _surfaceCoordinateUtilities.MinX) + _surfaceCoordinateUtilities.MinX;
                        var worldY = (point.y /imageHeight) * (_surfaceCoordinateUtilities.MaxY - _surfaceCoordinateUtilities.MinY) + _surfaceCoordinateUtilities.MinY;
                        // GeoJSON.Net's Position takes latitude then longitude, so worldY goes
                        // first and the serialized coordinate reads [worldX, worldY].
                        positions.Add(new Position(worldY, worldX));
                    }
                }
            }
            else
                Debug.LogError("OpenCv Contour generation failed, contours are null");
            return positions;
        }
    }
}
