/*
 * Wraps a sequence so the source is walked at most once. Items are cached as they are first
 * pulled, and every later pass replays the cache before pulling more.
 */
using System.Collections;
using System.Collections.Generic;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search
{
    public class LazyList<T> : IEnumerable<T>
    {
        private readonly List<T> _results;

        private IEnumerator<T> _enumerator;

        public LazyList(IEnumerable<T> enumerable)
        {
            _results = new List<T>();
            _enumerator = enumerable.GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Go through the results we have
            for (var index = 0; true; index++)
            {
                // Cached items come first. For example, if an earlier pass stopped after two
                // items, a new pass yields those two from the list and then continues the source
                // at the third.
                if (_results.Count > index)
                {
                    yield return _results[index];
                }
                else if (_enumerator?.MoveNext() ?? false)
                {
                    var next = _enumerator.Current;
                    _results.Add(next);
                    yield return next;
                }
                else
                {
                    // Dropping the enumerator marks the source as finished, so later passes end
                    // with the cache and never call MoveNext again.
                    _enumerator = null;
                    break;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
