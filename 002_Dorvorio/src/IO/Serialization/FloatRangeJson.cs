/*
 * Stores the two ends of a FloatRange as public fields so it can be serialised, and ToNiceObject
 * rebuilds the range from them unchanged.
 */
using Dorvorio.Pres.Utils;

namespace Dorvorio.IO.Serialization {
    public class FloatRangeJson : ISerializable<FloatRange> {
        public float From;
        public float To;

        public FloatRangeJson(FloatRange range) {
            From = range.From;
            To = range.To;
        }

        public FloatRange ToNiceObject() {
            return new FloatRange(From, To);
        }
    }
}
