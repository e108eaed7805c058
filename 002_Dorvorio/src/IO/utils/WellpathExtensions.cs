using Dorvorio.Models.Wellpath;

namespace Dorvorio.IO.utils {
    public static class WellpathExtensions {
        /// <summary>Returns the wellpath thinned out to roughly one point per decimation interval.</summary>
        /// <param name="decimation">[double] Decimation in meters</param>
        public static IWellpathRaw WithDecimation(this IWellpathRaw wellpath, double decimation) {
            // This tests X.Length while the loop below uses Md.Length. The Md, X, Y and Z arrays
            // are assumed to be the same length.
            if (decimation > 0 && wellpath.X.Length > 5) {
                var totalDepth = wellpath.TD;
                // decimates the wellpath.
                var depth = wellpath.Md.Length;
                var mdNew = new double[depth];
                var xNew = new double[depth];
                var yNew = new double[depth];
                var zNew = new double[depth];

                var mdOld = 0d;
                var xOld = 0d;
                var yOld = 0d;
                var zOld = 0d;
                // lower depths represents bottom.
                var mdValue = 0d;
                var xValue = 0d;
                var yValue = 0d;
                var zValue = 0d;

                var k = 0;
                // After the loop mdValue and the others hold the last sample, and the block
                // below appends it if the loop did not keep it.
                for (var i = 0; i < depth; i++) {
                    mdValue = wellpath.Md[i];
                    xValue = wellpath.X[i];
                    yValue = wellpath.Y[i];
                    zValue = wellpath.Z[i];
                    // A point is kept only once md reaches the next threshold. The threshold then
                    // rises by a fixed step rather than from the kept md. For example, with a 10 m
                    // step and md values 0, 4, 12, 25, 31, the points at 0, 12 and 25 are kept,
                    // and the next threshold is 30.
                    if (mdValue >= mdOld) // Just check of depth because this is a representation of where we've been.
                    {
                        //~ Exclude zero values
                        if (mdValue != 0 || xValue != 0 || yValue != 0 || zValue != 0) {
                            mdNew[k] = mdValue;
                            xNew[k] = xValue;
                            yNew[k] = yValue;
                            zNew[k] = zValue;
                            k += 1;
                            mdOld += decimation;
                        }
                    }
                }

                var last = k;
                // Use the last value no matter what. It's total depth as well.
                if (mdValue > 0 && (last == 0 || mdNew[last - 1] < mdValue)) {
                    mdNew[last] = mdValue;
                    xNew[last] = xValue;
                    yNew[last] = yValue;
                    zNew[last] = zValue;
                    k += 1;
                }

                // Need to copy into a fitting size array
                var md1 = new double[k];
                var x1 = new double[k];
                var y1 = new double[k];
                var z1 = new double[k];
                for (var i = 0; i < k; i++) {
                    md1[i] = mdNew[i];
                    x1[i] = xNew[i];
                    y1[i] = yNew[i];
                    z1[i] = zNew[i];
                }

                wellpath = new WellpathRaw(wellpath.Wellbore, wellpath.KellyBushing, totalDepth, md1, x1, y1, z1,
                                           wellpath.GeodeticDatum, wellpath.UtmZone,
                                           "Depth decimation =" + decimation);
            }

            return wellpath;
        }

    }
}
