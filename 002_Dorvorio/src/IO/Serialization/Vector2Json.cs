/*
 * Serialisable copy of a Unity Vector2 holding its two float components; ToNiceObject builds a new
 * vector from them.
 */
using UnityEngine;

namespace Dorvorio.IO.Serialization {
    public class Vector2Json : ISerializable<Vector2> {
        public float X;
        public float Y;

        public Vector2Json(Vector2 source) {
            X = source.x;
            Y = source.y;
        }

        public Vector2 ToNiceObject() {
            return new Vector2(X, Y);
        }
    }
}
