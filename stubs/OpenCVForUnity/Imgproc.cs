// Stand-in for OpenCV for Unity (image processing), written from this project's calls.
using System;
using System.Collections.Generic;
using OpenCVForUnity.CoreModule;

namespace OpenCVForUnity.ImgprocModule
{
    /// <summary>
    /// Image processing: thresholds, resizing, contour finding (Suzuki-Abe border following),
    /// contour areas and drawing.
    /// </summary>
    public static class Imgproc
    {
        /// <summary>Value above the threshold becomes maxval, the rest 0.</summary>
        public const int THRESH_BINARY = 0;
        /// <summary>Value above the threshold becomes 0, the rest maxval.</summary>
        public const int THRESH_BINARY_INV = 1;
        /// <summary>Outer contours only.</summary>
        public const int RETR_EXTERNAL = 0;
        /// <summary>All contours with their full nesting.</summary>
        public const int RETR_TREE = 3;
        /// <summary>Every border point.</summary>
        public const int CHAIN_APPROX_NONE = 1;
        /// <summary>Straight runs reduced to their end points.</summary>
        public const int CHAIN_APPROX_SIMPLE = 2;

        private static readonly int[] Dy = { 0, -1, -1, -1, 0, 1, 1, 1 };
        private static readonly int[] Dx = { 1, 1, 0, -1, -1, -1, 0, 1 };

        /// <summary>Applies a fixed threshold to every value; returns the threshold.</summary>
        public static double threshold(Mat src, Mat dst, double thresh, double maxval, int type)
        {
            var values = (double[])src.Data.Clone();
            dst.Create(src.rows(), src.cols(), src.type());
            // Every type other than THRESH_BINARY_INV is treated as THRESH_BINARY in this stub.
            // OpenCV also has truncate and to-zero types and the Otsu and triangle flags, and with
            // those flags it returns the threshold it computed rather than thresh.
            bool inverse = type == THRESH_BINARY_INV;
            for (int i = 0; i < values.Length; i++)
            {
                bool above = values[i] > thresh;
                dst.Data[i] = dst.Saturate(above != inverse ? maxval : 0);
            }
            return thresh;
        }

        /// <summary>Resizes with bilinear interpolation to <paramref name="dsize"/>.</summary>
        public static void resize(Mat src, Mat dst, Size dsize)
        {
            int w = (int)dsize.width, h = (int)dsize.height, c = src.channels();
            int sw = src.cols(), sh = src.rows();
            var source = (double[])src.Data.Clone();
            dst.Create(h, w, src.type());
            double sx = (double)sw / w, sy = (double)sh / h;
            for (int y = 0; y < h; y++)
            {
                double fy = Math.Max(0, Math.Min(sh - 1, (y + 0.5) * sy - 0.5));
                int y0 = (int)fy, y1 = Math.Min(y0 + 1, sh - 1);
                double ty = fy - y0;
                for (int x = 0; x < w; x++)
                {
                    double fx = Math.Max(0, Math.Min(sw - 1, (x + 0.5) * sx - 0.5));
                    int x0 = (int)fx, x1 = Math.Min(x0 + 1, sw - 1);
                    double tx = fx - x0;
                    for (int k = 0; k < c; k++)
                    {
                        double top = source[(y0 * sw + x0) * c + k] * (1 - tx) + source[(y0 * sw + x1) * c + k] * tx;
                        double bottom = source[(y1 * sw + x0) * c + k] * (1 - tx) + source[(y1 * sw + x1) * c + k] * tx;
                        dst.Data[(y * w + x) * c + k] = dst.Saturate(top * (1 - ty) + bottom * ty);
                    }
                }
            }
        }

        /// <summary>The area inside a contour (absolute shoelace area).</summary>
        public static double contourArea(Mat contour)
        {
            var points = ((MatOfPoint)contour).Points;
            double sum = 0;
            for (int i = 0; i < points.Count; i++)
            {
                var a = points[i];
                var b = points[(i + 1) % points.Count];
                sum += a.x * b.y - b.x * a.y;
            }
            return Math.Abs(sum) / 2;
        }

        /// <summary>
        /// Finds the borders of the non-zero regions of a single-channel image. With RETR_TREE the
        /// hierarchy is a 1 x N matrix of [next, previous, first child, parent] per contour.
        /// </summary>
        public static void findContours(Mat image, List<MatOfPoint> contours, Mat hierarchy, int mode, int method)
        {
            int w = image.cols() + 2, h = image.rows() + 2;
            var f = new int[h, w];
            for (int y = 0; y < image.rows(); y++)
            {
                for (int x = 0; x < image.cols(); x++)
                {
                    f[y + 1, x + 1] = image.Data[y * image.cols() + x] != 0 ? 1 : 0;
                }
            }

            // Border 1 is the image frame, a hole border with no parent.
            var isHole = new List<bool> { false, true };
            var parent = new List<int> { -1, -1 };
            var borders = new List<List<Point>> { null, null };
            int nbd = 1;

            for (int i = 1; i < h - 1; i++)
            {
                int lnbd = 1;
                for (int j = 1; j < w - 1; j++)
                {
                    int fij = f[i, j];
                    bool outer = fij == 1 && f[i, j - 1] == 0;
                    bool hole = !outer && fij >= 1 && f[i, j + 1] == 0;
                    if (outer || hole)
                    {
                        nbd++;
                        if (hole && fij > 1)
                        {
                            lnbd = fij;
                        }
                        int p = isHole[lnbd] == hole ? parent[lnbd] : lnbd;
                        isHole.Add(hole);
                        parent.Add(p);
                        borders.Add(Follow(f, i, j, outer ? j - 1 : j + 1, nbd));
                    }
                    if (f[i, j] != 0 && f[i, j] != 1)
                    {
                        lnbd = Math.Abs(f[i, j]);
                    }
                }
            }

            // Output order is the discovery order; RETR_EXTERNAL keeps the outermost borders only.
            var index = new int[borders.Count];
            contours.Clear();
            var kept = new List<int>();
            for (int b = 2; b < borders.Count; b++)
            {
                index[b] = -1;
                // Only RETR_EXTERNAL is told apart in this stub, so RETR_LIST and RETR_CCOMP both
                // get the full tree nesting. OpenCV gives RETR_LIST contours no parents and gives
                // RETR_CCOMP only two levels.
                if (mode == RETR_EXTERNAL && parent[b] != 1)
                {
                    continue;
                }
                index[b] = kept.Count;
                kept.Add(b);
                // Any method but CHAIN_APPROX_SIMPLE keeps every border point in this stub,
                // including the TC89 approximations, which OpenCV reduces differently.
                var points = method == CHAIN_APPROX_SIMPLE ? Simplify(borders[b]) : borders[b];
                contours.Add(new MatOfPoint(points.ToArray()));
            }

            hierarchy.Create(contours.Count == 0 ? 0 : 1, contours.Count, CvType.CV_32SC4);
            var lastChild = new Dictionary<int, int>();
            for (int n = 0; n < kept.Count; n++)
            {
                int b = kept[n];
                int par = parent[b] >= 2 ? index[parent[b]] : -1;
                hierarchy.put(0, n, -1, -1, -1, par);
                if (lastChild.TryGetValue(par, out int previous))
                {
                    hierarchy.Data[previous * 4] = n;
                    hierarchy.Data[n * 4 + 1] = previous;
                }
                else if (par >= 0)
                {
                    hierarchy.Data[par * 4 + 2] = n;
                }
                lastChild[par] = n;
            }
        }

        /// <summary>
        /// Draws contour <paramref name="contourIdx"/> (-1: all): filled when
        /// <paramref name="thickness"/> is negative, else as closed lines.
        /// </summary>
        public static void drawContours(Mat image, List<MatOfPoint> contours, int contourIdx, Scalar color, int thickness = 1)
        {
            for (int n = 0; n < contours.Count; n++)
            {
                if (contourIdx >= 0 && n != contourIdx)
                {
                    continue;
                }
                var points = contours[n].Points;
                if (thickness < 0)
                {
                    Fill(image, points, color);
                }
                for (int k = 0; k < points.Count; k++)
                {
                    Line(image, points[k], points[(k + 1) % points.Count], color, Math.Max(1, thickness));
                }
            }
        }

        private static List<Point> Follow(int[,] f, int i, int j, int startJ, int nbd)
        {
            var points = new List<Point>();
            int start = Direction(i, j, i, startJ);
            // 3.1: clockwise from the start neighbour, find a non-zero pixel.
            int found = -1;
            for (int k = 0; k < 8; k++)
            {
                int d = (start - k + 8) % 8;
                if (f[i + Dy[d], j + Dx[d]] != 0)
                {
                    found = d;
                    break;
                }
            }
            if (found < 0)
            {
                f[i, j] = -nbd;
                points.Add(new Point(j - 1, i - 1));
                return points;
            }

            int i1 = i + Dy[found], j1 = j + Dx[found];
            int i2 = i1, j2 = j1, i3 = i, j3 = j;
            while (true)
            {
                points.Add(new Point(j3 - 1, i3 - 1));
                // 3.3: counter-clockwise from the neighbour after (i2, j2), find a non-zero pixel.
                int from = Direction(i3, j3, i2, j2);
                bool rightExamined = false;
                int i4 = i3, j4 = j3;
                for (int k = 1; k <= 8; k++)
                {
                    int d = (from + k) % 8;
                    int yi = i3 + Dy[d], xj = j3 + Dx[d];
                    if (d == 0)
                    {
                        rightExamined = true;
                    }
                    if (f[yi, xj] != 0)
                    {
                        i4 = yi;
                        j4 = xj;
                        break;
                    }
                }
                // 3.4: mark the pixel.
                if (rightExamined && f[i3, j3 + 1] == 0)
                {
                    f[i3, j3] = -nbd;
                }
                else if (f[i3, j3] == 1)
                {
                    f[i3, j3] = nbd;
                }
                // 3.5: back at the start.
                if (i4 == i && j4 == j && i3 == i1 && j3 == j1)
                {
                    break;
                }
                i2 = i3;
                j2 = j3;
                i3 = i4;
                j3 = j4;
            }
            return points;
        }

        private static int Direction(int i, int j, int ni, int nj)
        {
            for (int d = 0; d < 8; d++)
            {
                if (Dy[d] == ni - i && Dx[d] == nj - j)
                {
                    return d;
                }
            }
            throw new ArgumentException("Not a neighbour.");
        }

        private static List<Point> Simplify(List<Point> points)
        {
            if (points.Count < 3)
            {
                return points;
            }
            var result = new List<Point>();
            int n = points.Count;
            for (int k = 0; k < n; k++)
            {
                var prev = points[(k - 1 + n) % n];
                var cur = points[k];
                var next = points[(k + 1) % n];
                double dx1 = cur.x - prev.x, dy1 = cur.y - prev.y, dx2 = next.x - cur.x, dy2 = next.y - cur.y;
                if (dx1 != dx2 || dy1 != dy2)
                {
                    result.Add(cur);
                }
            }
            return result.Count == 0 ? new List<Point> { points[0] } : result;
        }

        private static void Fill(Mat image, IReadOnlyList<Point> points, Scalar color)
        {
            if (points.Count < 3)
            {
                return;
            }
            for (int y = 0; y < image.rows(); y++)
            {
                var crossings = new List<double>();
                double yc = y;
                for (int k = 0; k < points.Count; k++)
                {
                    var a = points[k];
                    var b = points[(k + 1) % points.Count];
                    if ((a.y <= yc && b.y > yc) || (b.y <= yc && a.y > yc))
                    {
                        crossings.Add(a.x + (yc - a.y) / (b.y - a.y) * (b.x - a.x));
                    }
                }
                crossings.Sort();
                for (int k = 0; k + 1 < crossings.Count; k += 2)
                {
                    int x0 = Math.Max(0, (int)Math.Ceiling(crossings[k]));
                    int x1 = Math.Min(image.cols() - 1, (int)Math.Floor(crossings[k + 1]));
                    for (int x = x0; x <= x1; x++)
                    {
                        Set(image, x, y, color);
                    }
                }
            }
        }

        private static void Line(Mat image, Point a, Point b, Scalar color, int thickness)
        {
            int x0 = (int)Math.Round(a.x), y0 = (int)Math.Round(a.y), x1 = (int)Math.Round(b.x), y1 = (int)Math.Round(b.y);
            int dx = Math.Abs(x1 - x0), dy = -Math.Abs(y1 - y0), sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1;
            int err = dx + dy;
            // Thickness rounds down to an odd square stamp in this stub: thickness 2 gives r = 0,
            // a one-pixel line, and thickness 3 gives a 3 x 3 square at each point. OpenCV draws
            // lines of the full thickness with rounded ends.
            int r = (thickness - 1) / 2;
            while (true)
            {
                for (int oy = -r; oy <= r; oy++)
                {
                    for (int ox = -r; ox <= r; ox++)
                    {
                        Set(image, x0 + ox, y0 + oy, color);
                    }
                }
                if (x0 == x1 && y0 == y1)
                {
                    break;
                }
                int e2 = 2 * err;
                if (e2 >= dy)
                {
                    err += dy;
                    x0 += sx;
                }
                if (e2 <= dx)
                {
                    err += dx;
                    y0 += sy;
                }
            }
        }

        private static void Set(Mat image, int x, int y, Scalar color)
        {
            if (x < 0 || y < 0 || x >= image.cols() || y >= image.rows())
            {
                return;
            }
            int c = image.channels();
            for (int k = 0; k < c; k++)
            {
                image.Data[(y * image.cols() + x) * c + k] = image.Saturate(color.val[Math.Min(k, 3)]);
            }
        }
    }
}
