/*
 * Keeps a list persisted as one JSON array string under a storage key and lets subclasses edit it
 * through a load, mutate, save cycle. Reading turns each stored JSON element into a domain object
 * with the subclass's ToNiceObject. Writing turns each object back with the converter given to the
 * constructor.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.IO.ValueStorage;

namespace Dorvorio.IO.Serialization {
    public abstract class ModifiableList<TElement, TElementJson> where TElementJson : ISerializable<TElement>, new() {
        readonly IValueStorage _values;
        readonly string _key;
        readonly Func<TElement, TElementJson> _convert;

        protected abstract TElement ToNiceObject(TElementJson element);

        protected ModifiableList(IValueStorage values, string key, Func<TElement, TElementJson> convert) {
            _values = values;
            _key = key;
            _convert = convert;
        }

        protected void ModifyElements(Action<List<TElement>> action) {
            // Adapts the action to the generic overload; the 0 is a placeholder result that is
            // discarded.
            ModifyElements<int>(all => {
                action.Invoke(all);
                return 0;
            });
        }

        protected TResult ModifyElements<TResult>(Func<List<TElement>, TResult> action) {
            // The whole list is reread on every call, so the action sees what is stored now. If
            // the action throws, Save is never reached and the stored value stays as it was.
            var all = this.Load();
            var result = action.Invoke(all);
            Save(all);
            return result;
        }

        protected List<TElement> Load() {
            // A missing key is read as "[]", so an unset list loads as empty.
            return JsonConvert
                .DeserializeObject<IEnumerable<TElementJson>>(_values.GetString(_key, "[]"))
                .Select(ToNiceObject)
                .ToList();
        }

        void Save(IEnumerable<TElement> value) {
            _values.SetJsonEnumerable(_key, value, _convert);
        }
    }
}
