// Stand-in for OpenCV for Unity (image processing), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OpenCVForUnity.CoreModule
{
    /// <summary>Matrix element types (8-bit unsigned with 1, 3 or 4 channels; 32-bit signed).</summary>
    public static class CvType
    {
        /// <summary>8-bit, one channel.</summary>
        public const int CV_8UC1 = 0;
        /// <summary>8-bit, three channels.</summary>
        public const int CV_8UC3 = 16;
        /// <summary>8-bit, four channels.</summary>
        public const int CV_8UC4 = 24;
        /// <summary>32-bit signed, two channels (points).</summary>
        public const int CV_32SC2 = 12;
        /// <summary>32-bit signed, four channels (contour hierarchy).</summary>
        public const int CV_32SC4 = 28;

        internal static int Channels(int type) => (type >> 3) + 1;

        internal static bool IsByte(int type) => (type & 7) == 0;
    }

    /// <summary>
    /// A dense matrix of rows x cols elements, each with 1 to 4 channels; values are kept as
    /// doubles and saturated to 0..255 for 8-bit types.
    /// </summary>
    public class Mat
    {
        private int _rows;
        private int _cols;
        private int _type;
        internal double[] Data = new double[0];

        /// <summary>An empty matrix.</summary>
        public Mat()
        {
        }

        /// <summary>A matrix of zeros.</summary>
        public Mat(int rows, int cols, int type)
        {
            Create(rows, cols, type);
        }

        /// <summary>A matrix with every element set to <paramref name="s"/>.</summary>
        public Mat(int rows, int cols, int type, Scalar s)
        {
            Create(rows, cols, type);
            setTo(s);
        }

        /// <summary>A matrix of zeros.</summary>
        public static Mat zeros(int rows, int cols, int type) => new Mat(rows, cols, type);

        /// <summary>Number of rows.</summary>
        public virtual int rows() => _rows;

        /// <summary>Number of columns.</summary>
        public virtual int cols() => _cols;

        /// <summary>Width (columns).</summary>
        public int width() => cols();

        /// <summary>Height (rows).</summary>
        public int height() => rows();

        /// <summary>Element type.</summary>
        public int type() => _type;

        /// <summary>Channels per element.</summary>
        public int channels() => CvType.Channels(_type);

        /// <summary>Whether the matrix has no elements.</summary>
        public bool empty() => rows() * cols() == 0;

        /// <summary>A deep copy.</summary>
        public virtual Mat clone()
        {
            var copy = new Mat(_rows, _cols, _type);
            Array.Copy(Data, copy.Data, Data.Length);
            return copy;
        }

        /// <summary>The channel values of the element at (row, col).</summary>
        public double[] get(int row, int col)
        {
            int c = channels();
            var values = new double[c];
            Array.Copy(Data, (row * _cols + col) * c, values, 0, c);
            return values;
        }

        /// <summary>Sets the channel values of the element at (row, col); returns the count written.</summary>
        public int put(int row, int col, params double[] values)
        {
            int c = channels();
            int n = Math.Min(c, values.Length);
            for (int k = 0; k < n; k++)
            {
                Data[(row * _cols + col) * c + k] = Saturate(values[k]);
            }
            return n;
        }

        /// <summary>Sets every element to <paramref name="s"/>.</summary>
        public Mat setTo(Scalar s)
        {
            int c = channels();
            for (int i = 0; i < Data.Length; i++)
            {
                Data[i] = Saturate(s.val[i % c]);
            }
            return this;
        }

        /// <summary>Frees the data.</summary>
        public virtual void release()
        {
            Create(0, 0, _type);
        }

        /// <summary>Releases the matrix.</summary>
        public void Dispose() => release();

        /// <summary>(Re)allocates the matrix with zeros when its size or type differ.</summary>
        internal void Create(int rows, int cols, int type)
        {
            if (rows == _rows && cols == _cols && type == _type && Data.Length == rows * cols * CvType.Channels(type))
            {
                return;
            }
            _rows = rows;
            _cols = cols;
            _type = type;
            Data = new double[rows * cols * CvType.Channels(type)];
        }

        internal double Saturate(double v)
        {
            if (!CvType.IsByte(_type))
            {
                return v;
            }
            v = Math.Round(v);
            return v < 0 ? 0 : (v > 255 ? 255 : v);
        }

        /// <inheritdoc />
        public override string ToString() => "Mat [ " + _rows + "*" + _cols + "*CV_" + _type + " ]";
    }

    /// <summary>A list of integer points (a contour).</summary>
    public class MatOfPoint : Mat
    {
        private readonly List<Point> _points = new List<Point>();

        /// <summary>Creates the list from points.</summary>
        public MatOfPoint(params Point[] points)
        {
            _points.AddRange(points.Select(p => p.clone()));
        }

        /// <inheritdoc />
        public override int rows() => _points.Count;

        /// <inheritdoc />
        public override int cols() => _points.Count == 0 ? 0 : 1;

        /// <summary>The points as an array.</summary>
        public Point[] toArray() => _points.Select(p => p.clone()).ToArray();

        /// <summary>The points as a list.</summary>
        public List<Point> toList() => _points.Select(p => p.clone()).ToList();

        /// <summary>Appends the points of another list.</summary>
        public void push_back(MatOfPoint other)
        {
            _points.AddRange(other._points.Select(p => p.clone()));
        }

        /// <inheritdoc />
        public override Mat clone() => new MatOfPoint(_points.ToArray());

        /// <inheritdoc />
        public override void release() => _points.Clear();

        internal IReadOnlyList<Point> Points => _points;
    }

    /// <summary>A 2D point.</summary>
    public class Point
    {
        /// <summary>X (column).</summary>
        public double x;

        /// <summary>Y (row).</summary>
        public double y;

        /// <summary>The point (0, 0).</summary>
        public Point()
        {
        }

        /// <summary>Creates the point.</summary>
        public Point(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>A copy.</summary>
        public Point clone() => new Point(x, y);

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is Point p && p.x == x && p.y == y;

        /// <inheritdoc />
        public override int GetHashCode() => x.GetHashCode() * 31 + y.GetHashCode();

        /// <inheritdoc />
        public override string ToString() => "{" + x + ", " + y + "}";
    }

    /// <summary>Up to four channel values (a colour).</summary>
    public class Scalar
    {
        /// <summary>The four values.</summary>
        public double[] val = new double[4];

        /// <summary>All channels set to <paramref name="v0"/> for the first, 0 for the rest.</summary>
        public Scalar(double v0) : this(v0, 0, 0, 0)
        {
        }

        /// <summary>Three channels.</summary>
        public Scalar(double v0, double v1, double v2) : this(v0, v1, v2, 0)
        {
        }

        /// <summary>Four channels.</summary>
        public Scalar(double v0, double v1, double v2, double v3)
        {
            val = new[] { v0, v1, v2, v3 };
        }
    }

    /// <summary>A width and height.</summary>
    public class Size
    {
        /// <summary>Width.</summary>
        public double width;

        /// <summary>Height.</summary>
        public double height;

        /// <summary>Creates the size.</summary>
        public Size(double width, double height)
        {
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>An integer rectangle.</summary>
    public class Rect
    {
        /// <summary>Left.</summary>
        public int x;
        /// <summary>Top.</summary>
        public int y;
        /// <summary>Width.</summary>
        public int width;
        /// <summary>Height.</summary>
        public int height;

        /// <summary>Creates the rectangle.</summary>
        public Rect(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>Per-element operations.</summary>
    public static class Core
    {
        /// <summary>Splits a matrix into one single-channel matrix per channel.</summary>
        public static void split(Mat m, List<Mat> mv)
        {
            mv.Clear();
            int c = m.channels();
            int depth = m.type() & 7;
            int n = m.rows() * m.cols();
            for (int k = 0; k < c; k++)
            {
                var plane = new Mat(m.rows(), m.cols(), depth);
                for (int i = 0; i < n; i++)
                {
                    plane.Data[i] = m.Data[i * c + k];
                }
                mv.Add(plane);
            }
        }

        /// <summary>Inverts every bit of every 8-bit value (v becomes 255 - v).</summary>
        public static void bitwise_not(Mat src, Mat dst)
        {
            var values = (double[])src.Data.Clone();
            dst.Create(src.rows(), src.cols(), src.type());
            for (int i = 0; i < values.Length; i++)
            {
                dst.Data[i] = 255 - values[i];
            }
        }
    }
}
