/*
 * Serialisable copy of a Mapbox Vector2d that keeps both coordinates as doubles, so the round trip
 * through ToNiceObject keeps full double precision.
 */
using Mapbox.Utils;

namespace Dorvorio.IO.Serialization {
    public class Vector2DJson : ISerializable<Vector2d> {
        public double X;
        public double Y;

        public Vector2DJson(Vector2d source) {
            X = source.x;
            Y = source.y;
        }

        public Vector2d ToNiceObject() {
            return new Vector2d(X, Y);
        }
    }
}
