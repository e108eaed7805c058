using System;
using System.Collections.Generic;

namespace Dorvorio.Core.Stratigraphy
{
    /// <summary>
    /// A named interval of geologic time in millions of years, holding its sub-units; units order
    /// by beginning age.
    /// </summary>
    public interface IGeoUnit : IComparable<IGeoUnit>
    {
        /// <summary>
        /// The unit's name, e.g. "Permian".
        /// </summary>
        string name { get; }

        /// <summary>
        /// The older (larger) bound, in millions of years.
        /// </summary>
        double beginningAge { get; }

        /// <summary>
        /// The younger (smaller) bound, in millions of years.
        /// </summary>
        double endAge { get; }

        /// <summary>
        /// beginningAge minus endAge.
        /// </summary>
        double duration { get; }

        /// <summary>
        /// Adds geoUnit as a sub-unit when it lies within this unit; returns whether it was added.
        /// </summary>
        bool AddGeoSubunit(IGeoUnit geoUnit);

        /// <summary>
        /// The sub-units, sorted by age.
        /// </summary>
        List<IGeoUnit> getSubUnits();
    }
}
