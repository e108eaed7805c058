/*
 * Flat, serialiser-friendly copy of a Unity Color with one public float per channel. ToNiceObject
 * rebuilds an equal Color from the four stored channels.
 */
using UnityEngine;

namespace Dorvorio.IO.Serialization {
    public class ColorJson : ISerializable<Color> {
        public float R;
        public float G;
        public float B;
        public float A;

        public ColorJson(Color source) {
            R = source.r;
            G = source.g;
            B = source.b;
            A = source.a;
        }

        public Color ToNiceObject() {
            return new Color(R, G, B, A);
        }
    }
}
