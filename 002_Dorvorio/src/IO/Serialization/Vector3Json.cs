/*
 * Serialisable copy of a Unity Vector3 with float X, Y and Z fields, plus static helpers that
 * convert whole arrays in either direction element by element.
 */
using UnityEngine;

namespace Dorvorio.IO.Serialization {
    public class Vector3Json : ISerializable<Vector3> {

        public float X;
        public float Y;
        public float Z;

        public Vector3Json(Vector3 source) {
            X = source.x;
            Y = source.y;
            Z = source.z;
        }

        public Vector3 ToNiceObject() {
            return new Vector3(X, Y, Z);
        }

        public static Vector3Json[] ToVector3JsonArray(Vector3[] list) {
            // Output keeps the input's length and order. An empty array gives an empty array, and
            // a null array throws.
            var vector3Json = new Vector3Json[list.Length];
            for (int i = 0; i < list.Length; i++) {
                vector3Json[i] = new Vector3Json(list[i]);
            }
            return vector3Json;
        }

        public static Vector3[] ToVector3Array(Vector3Json[] list) {
            var vector3 = new Vector3[list.Length];
            for (int i = 0; i < list.Length; i++) {
                // A null entry in the input throws here.
                vector3[i] = list[i].ToNiceObject();
            }
            return vector3;
        }

    }
}
