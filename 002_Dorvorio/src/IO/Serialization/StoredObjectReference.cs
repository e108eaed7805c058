/*
 * Keeps a single object under a storage key. ChangeTo stores the subclass's JSON form, and Value
 * reads it back through the storage's GetObject with an identity transform. Subclasses can reach
 * the same storage through Values.
 */
using System;
using Dorvorio.IO.ValueStorage;

namespace Dorvorio.IO.Serialization {
    public abstract class StoredObjectReference<TValue, TValueJson> : IReferenceTo<TValue> where TValue : class where TValueJson : ISerializable<TValue>, new() {
        readonly IValueStorage _values;
        readonly string _key;

        protected abstract TValueJson ToJson(TValue value);

        protected IValueStorage Values { get { return _values; } }

        protected StoredObjectReference(IValueStorage values, string key) {
            _values = values;
            _key = key;
        }

        public TValue Value() {
            // The cast turns the method group into the exact delegate type, so the call binds to
            // the GetObject overload that takes a transform. Transform returns its input, so the
            // JSON is used as read.
            return _values.GetObject<TValue, TValueJson>(_key, (Func<TValueJson, TValueJson>) Transform);
        }

        TValueJson Transform(TValueJson json) {
            return json;
        }

        public void ChangeTo(TValue value) {
            _values.SetObject(_key, ToJson(value));
        }
    }
}
