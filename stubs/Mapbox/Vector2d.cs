// Stand-in for the Mapbox Unity SDK (maps and geo utilities), written from this project's calls.
using System;
using System.Globalization;

namespace Mapbox.Utils
{
    /// <summary>
    /// A double-precision 2D vector; geographic positions keep latitude in x and longitude in y.
    /// </summary>
    [Serializable]
    public struct Vector2d : IEquatable<Vector2d>
    {
        /// <summary>First component (latitude for geographic positions).</summary>
        public double x;

        /// <summary>Second component (longitude for geographic positions).</summary>
        public double y;

        /// <summary>Creates the vector.</summary>
        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>(0, 0).</summary>
        public static Vector2d zero => new Vector2d(0d, 0d);

        /// <summary>(1, 1).</summary>
        public static Vector2d one => new Vector2d(1d, 1d);

        /// <summary>Component by index: 0 is x, 1 is y.</summary>
        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    default: throw new IndexOutOfRangeException("Invalid Vector2d index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Vector2d index!");
                }
            }
        }

        /// <summary>Length.</summary>
        public double magnitude => Math.Sqrt(x * x + y * y);

        /// <summary>Squared length.</summary>
        public double sqrMagnitude => x * x + y * y;

        /// <summary>This vector scaled to length 1 (zero stays zero).</summary>
        public Vector2d normalized
        {
            get
            {
                var v = this;
                v.Normalize();
                return v;
            }
        }

        /// <summary>Scales this vector to length 1 (a very short vector becomes zero).</summary>
        public void Normalize()
        {
            double m = magnitude;
            if (m > 9.99999974737875E-06)
            {
                x /= m;
                y /= m;
            }
            else
            {
                x = 0d;
                y = 0d;
            }
        }

        /// <summary>Sets both components.</summary>
        public void Set(double newX, double newY)
        {
            x = newX;
            y = newY;
        }

        /// <summary>Straight interpolation, t clamped to [0, 1].</summary>
        public static Vector2d Lerp(Vector2d from, Vector2d to, double t)
        {
            t = t < 0d ? 0d : (t > 1d ? 1d : t);
            return new Vector2d(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t);
        }

        /// <summary>Dot product.</summary>
        public static double Dot(Vector2d a, Vector2d b) => a.x * b.x + a.y * b.y;

        /// <summary>Distance between two points.</summary>
        public static double Distance(Vector2d a, Vector2d b) => (a - b).magnitude;

        /// <summary>Componentwise product.</summary>
        public static Vector2d Scale(Vector2d a, Vector2d b) => new Vector2d(a.x * b.x, a.y * b.y);

        /// <summary>Componentwise minimum.</summary>
        public static Vector2d Min(Vector2d a, Vector2d b) => new Vector2d(Math.Min(a.x, b.x), Math.Min(a.y, b.y));

        /// <summary>Componentwise maximum.</summary>
        public static Vector2d Max(Vector2d a, Vector2d b) => new Vector2d(Math.Max(a.x, b.x), Math.Max(a.y, b.y));

        /// <summary>Sum.</summary>
        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.x + b.x, a.y + b.y);

        /// <summary>Difference.</summary>
        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.x - b.x, a.y - b.y);

        /// <summary>Negation.</summary>
        public static Vector2d operator -(Vector2d a) => new Vector2d(-a.x, -a.y);

        /// <summary>Scaling.</summary>
        public static Vector2d operator *(Vector2d a, double d) => new Vector2d(a.x * d, a.y * d);

        /// <summary>Scaling.</summary>
        public static Vector2d operator *(double d, Vector2d a) => new Vector2d(a.x * d, a.y * d);

        /// <summary>Division by a number.</summary>
        public static Vector2d operator /(Vector2d a, double d) => new Vector2d(a.x / d, a.y / d);

        /// <summary>Equal when the squared distance is below 1e-10 (as Unity's vectors compare).</summary>
        public static bool operator ==(Vector2d lhs, Vector2d rhs) => (lhs - rhs).sqrMagnitude < 1E-10;

        /// <summary>Not equal.</summary>
        public static bool operator !=(Vector2d lhs, Vector2d rhs) => !(lhs == rhs);

        /// <inheritdoc />
        public bool Equals(Vector2d other) => x.Equals(other.x) && y.Equals(other.y);

        /// <inheritdoc />
        public override bool Equals(object other) => other is Vector2d v && Equals(v);

        /// <inheritdoc />
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);

        /// <summary>The components as an array [x, y].</summary>
        public double[] ToArray() => new[] { x, y };

        /// <summary>"x, y" with invariant digits, as Mapbox writes lat/lon strings.</summary>
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "{0:F5}, {1:F5}", x, y);
    }
}
