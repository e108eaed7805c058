/*
 * Exposes a stored sequence as a value that is read and replaced as a whole, under the public Key.
 * Each Value call reads storage again, and ChangeTo overwrites the entire sequence, converting
 * each element with the subclass's ToJson.
 */
using System.Collections.Generic;
using Dorvorio.IO.ValueStorage;

namespace Dorvorio.IO.Serialization {
    public abstract class StoredEnumerableReference<TElement, TElementJson> : IReferenceTo<IEnumerable<TElement>> where TElement : class where TElementJson : ISerializable<TElement>, new() {
        readonly IValueStorage _values;
        public readonly string Key;

        protected abstract TElementJson ToJson(TElement value);

        protected StoredEnumerableReference(IValueStorage values, string key) {
            _values = values;
            Key = key;
        }

        public IEnumerable<TElement> Value() {
            return _values.GetJsonEnumerable<TElement, TElementJson>(Key);
        }

        public void ChangeTo(IEnumerable<TElement> value) {
            _values.SetJsonEnumerable(Key, value, ToJson);
        }
    }
}
