using System.Collections.Generic;

namespace Dorvorio.Core.Utils.Collections
{
    /// <summary>
    /// Sequence over a given collection of items; the collection is kept, not copied.
    /// </summary>
    public class TypedEnumerable<T> : AbstractEnumerable<T>
    {
        private readonly IEnumerable<T> _items;

        public TypedEnumerable(IEnumerable<T> items)
        {
            _items = items ?? new T[0];
        }

        public override IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
