/*
 * Mutable value type for a colour with three integer channels. It is compared and hashed by value,
 * so it can serve as a dictionary key or set element.
 */
using System;

namespace Dorvorio.Shared.Models.Internal.Colors
{
    public struct RGB : IEquatable<RGB>
    {
        public int R;
        public int G;
        public int B;

        public RGB(int r, int g, int b)
        {
            R = r;
            G = g;
            B = b;
        }

        public static RGB RandomRgb()
        {
            var rnd = new Random();

            var r = rnd.Next(0, 255);
            var g = rnd.Next(0, 255);
            var b = rnd.Next(0, 255);

            return new RGB(r, g, b);
        }

        public override string ToString()
        {
            return $"RGB({R},{G},{B})";
        }

        public bool Equals(RGB other)
        {
            return R == other.R && G == other.G && B == other.B;
        }

        public override bool Equals(object obj)
        {
            if (obj is RGB rGB)
            {
                return Equals(rGB);
            }

            return false;
        }

        /// <summary>
        /// Mixes the channels with the multiplier 397 in unchecked arithmetic, so overflow wraps
        /// instead of throwing. For (1,2,3): 1*397 ^ 2 = 399, then 399*397 = 158403, and 158403 ^ 3
        /// = 158400.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = R;
                hashCode = (hashCode * 397) ^ G;
                hashCode = (hashCode * 397) ^ B;
                return hashCode;
            }
        }
    }
}
