/*
 * Wraps a string as an identifier compared with ordinal string equality; None and default
 * instances hold a null string, equal each other only, and hash to 0.
 */
using System;

namespace Dorvorio.Pres.Layers
{
    public struct Id : IEquatable<Id>
    {
        public static readonly Id None;

        private readonly string _value;

        public Id(string value)
        {
            _value = value;
        }

        public bool Equals(Id other) => string.Equals(_value, other._value);

        public override bool Equals(object obj) => obj is Id other && Equals(other);

        public override int GetHashCode() => _value != null ? _value.GetHashCode() : 0;

        public static bool operator ==(Id a, Id b) => a.Equals(b);

        public static bool operator !=(Id a, Id b) => !(a == b);

        /// <summary>
        /// Returns null for None and default instances.
        /// </summary>
        public override string ToString() => _value;
    }
}
