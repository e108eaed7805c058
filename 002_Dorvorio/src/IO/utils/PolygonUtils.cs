using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dorvorio.IO.utils {
    public class PolygonUtils {
        /// <summary>
        ///     Finds the max and min values in an array.
        /// </summary>
        /// <param name="data">[double[]] The array to parse.</param>
        /// <param name="minimum">[out double] The found minimum value.</param>
        /// <param name="maximum">[out double] The found maximum value.</param>
        public static void GetMaxMin(double[] data, out double minimum, out double maximum) {
            // Start at the opposite extremes so the first element replaces both. For an empty
            // array the outputs stay double.MaxValue and double.MinValue.
            double min = double.MaxValue;
            double max = double.MinValue;
            foreach (var d in data) {
                if (d < min) {
                    min = d;
                }

                if (d > max) {
                    max = d;
                }
            }

            minimum = min;
            maximum = max;
        }

        /// <summary>
        ///     Gets the mid value of the an array.
        /// </summary>
        /// <param name="latOrLonCoord">[double[]] The array.</param>
        /// <returns>[double] The mid value.</returns>
        public static double GetMidpoint(double[] latOrLonCoord) {
            double minValue, maxValue;
            GetMaxMin(latOrLonCoord, out minValue, out maxValue);
            // This is the centre of the bounding range, not the mean. For example {2, 4, 10} gives
            // 6.
            return (minValue + maxValue) / 2;
        }

        /// <summary>
        ///     Gets the mid point of a list of coordinates.
        /// </summary>
        /// <param name="latLonCoordList">[IList{double[][]}] The coordinates.</param>
        /// <param name="midX">[out double] The mid x.</param>
        /// <param name="midY">[out double] The mid y.</param>
        public static void GetMidpointsXY(IList<double[][]> latLonCoordList, out double midX, out double midY) {
            var count = latLonCoordList.Count;
            var midXs = new double[count];
            var midYs = new double[count];
            for (var i = 0; i < latLonCoordList.Count; i++) {
                var latLonCoordInWell = latLonCoordList[i];
                // Entries with fewer than two arrays throw IndexOutOfRangeException here.
                var lat = latLonCoordInWell[0];
                var lon = latLonCoordInWell[1];
                midXs[i] = GetMidpoint(lat);
                midYs[i] = GetMidpoint(lon);
            }

            midX = midXs.Average();
            midY = midYs.Average();
        }

        /// <summary>
        /// This runs the full midpoint calculation and discards Y. Call GetMidpointsXY directly
        /// when both are needed.
        /// </summary>
        public static double GetMidPointX(IList<double[][]> coordinates) {
            double midX, midY;
            GetMidpointsXY(coordinates, out midX, out midY);
            return midX;
        }
        
        public static double GetMidPointY(IList<double[][]> coordinates) {
            double midX, midY;
            GetMidpointsXY(coordinates, out midX, out midY);
            return midY;
        }
    }
}
