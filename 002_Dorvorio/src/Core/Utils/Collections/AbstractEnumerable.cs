using System.Collections;
using System.Collections.Generic;

namespace Dorvorio.Core.Utils.Collections
{
    /// <summary>
    /// Base for custom sequences; derived classes provide only the generic enumerator.
    /// </summary>
    public abstract class AbstractEnumerable<T> : IEnumerable<T>
    {
        /// <summary>
        /// To be implemented by derived classes
        /// </summary>
        /// <returns>IEnumerator for the sub collection</returns>
        public abstract IEnumerator<T> GetEnumerator();

        /// <summary>
        /// The non-generic enumerator forwards to the generic one, so both enumerate the same
        /// items.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

}
