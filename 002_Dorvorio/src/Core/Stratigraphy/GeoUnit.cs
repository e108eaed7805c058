/*
 * Models a time interval with a name and two ages that holds child intervals, so units nest into a
 * tree such as period, epoch and stage. Ages count back from the present, so beginningAge is the
 * larger number. AddGeoSubunit admits only children whose span lies inside the parent's span.
 * getSubUnits sorts the children in place by beginningAge before returning them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Dorvorio.Core.Stratigraphy
{
    public class GeoUnit : IGeoUnit, IComparable<IGeoUnit>, IEnumerable<IGeoUnit>
    {
        public string name { get { return _name; } }
        public double beginningAge { get { return _beginningAge; } }
        public double endAge { get { return _endAge; } }
        public double duration
        {
            // Older age minus younger, e.g. Permian 298.9 − 252.17 = 46.73.
            get { return (beginningAge - endAge); }
        }
        private string _name;
        private double _beginningAge;
        private double _endAge;
        private List<IGeoUnit> _subunits;
        private IComparer<IGeoUnit> comparer;

        public GeoUnit(string name, double beginningAge, double endAge, IComparer<IGeoUnit> comparer):this(name, beginningAge, endAge)
        {
            this._subunits = new List<IGeoUnit>();
            this.comparer = comparer;
        }

        public GeoUnit(string name, double beginningAge, double endAge)
        {
            this._name = name;
            this._beginningAge = beginningAge;
            this._endAge = endAge;
            this._subunits = new List<IGeoUnit>();
        }

        public bool AddGeoSubunit(IGeoUnit geoUnit)
        {
            bool added = false;
            // Shared bounds pass. Example: Cisuralian 298.9–272.3 inside Permian 298.9–252.17
            // gives 298.9 >= 298.9 and 252.17 <= 272.3, so it is stored; a child outside the span
            // returns false and is not stored.
            if (this.beginningAge >= geoUnit.beginningAge && this.endAge <= geoUnit.endAge)
            {
                _subunits.Add(geoUnit);
                added = true;
            }
            return added;
        }

        public int CompareTo(IGeoUnit otherGeoUnit)
        {
            int result = 0;

            // Units with equal beginning ages compare as 0 whatever their end ages, and List.Sort
            // is unstable, so such units can come out in either order.
            if (this.beginningAge < otherGeoUnit.beginningAge)
            {
                result = -1;
            }
            else if (this.beginningAge > otherGeoUnit.beginningAge)
            {
                result = 1;
            }
            return result;
        }

        public List<IGeoUnit> getSubUnits()
        {
            // Without a comparer, Sort uses each element's IComparable implementation.
            if (comparer != null)
            {
                _subunits.Sort(comparer);
            }
            else
            {
                _subunits.Sort();
            }
            // The stored list itself is returned, so a caller's edits change this unit, and the
            // sorted order persists for later enumeration.
            return _subunits;
        }

        public IEnumerator<IGeoUnit> GetEnumerator()
        {
            for (int i = 0; i < _subunits.Count; i++)
            {
                yield return _subunits[i];
            }

        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
