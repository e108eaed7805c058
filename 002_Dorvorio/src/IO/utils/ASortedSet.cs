/*
 * Keeps a list of distinct strings and sorts it only when needed. Adding clears a sorted flag, and
 * the indexer getter, ToArray and enumeration sort first whenever that flag is clear. Sorting uses
 * the default string order, or NumericStringComparer when the constructor's numeric flag is set.
 */
using System.Collections;
using System.Collections.Generic;

namespace Dorvorio.IO.utils
{
    public class ASortedSet : IEnumerable<string>
    {
        private readonly bool _isNumericalData;
        private readonly List<string> _myList;
        /// <summary>
        /// Cleared by every successful addition and set by Sort, so a read re-sorts only after a
        /// change.
        /// </summary>
        private bool _isSorted;

        public ASortedSet()
        {
            _myList = new List<string>();
            _isSorted = false;
            _isNumericalData = false;
        }

        public ASortedSet(bool isNumericData)
        {
            _myList = new List<string>();
            _isSorted = false;
            _isNumericalData = isNumericData;
        }

        public void Add(string s)
        {
            // Duplicates are dropped through a linear Contains scan, so adding n items costs O(n²)
            // comparisons.
            if (_myList.Contains(s)) return;
            _myList.Add(s);
            _isSorted = false;
        }

        public string this[int index]
        {
            get
            {
                if (!_isSorted)
                {
                    Sort();
                }

                return _myList[index];
            }

            // Assignment behaves like Add: a new value is appended and takes its sorted place on
            // the next read, and an existing value is left alone.
            set
            {
                if (!_myList.Contains(value))
                {
                    _myList.Add(value);
                    _isSorted = false;
                }
            }
        }

        public string[] ToArray()
        {
            if (!_isSorted) Sort();
            return _myList.ToArray();
        }

        public IEnumerator<string> GetEnumerator()
        {
            if (!_isSorted) Sort();

            return _myList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Sort()
        {
            if (!_isNumericalData)
                _myList.Sort();
            else
                _myList.Sort(new NumericStringComparer());
            _isSorted = true;
        }

        public int Count => _myList.Count;
    }
}
