/*
 * Plain string kept in value storage under one key. Value returns "" when nothing is stored, and
 * ChangeTo writes the given string back unconverted.
 */
using System;
using Dorvorio.IO.ValueStorage;
using Dorvorio.Pres.Utils;

namespace Dorvorio.IO.Serialization {
    public class StoredText : IText {
        readonly IValueStorage _values;
        readonly string _key;

        public StoredText(IValueStorage values, string key) {
            _values = values;
            _key = key;
        }

        public String Value() {
            return _values.GetString(_key, "");
        }

        public void ChangeTo(string value) {
            _values.SetString(_key, value);
        }
    }
}
