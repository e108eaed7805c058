/*
 * Orders units by beginningAge alone, smallest (youngest) first, with ties as 0;
 * GeoUnit.getSubUnits sorts with it when one is given to the constructor.
 */
using System;
using System.Collections.Generic;
namespace Dorvorio.Core.Stratigraphy
{
    public class GeoUnitAgeComparer : IComparer<IGeoUnit>
    {
        public Int32 Compare(IGeoUnit gu1, IGeoUnit gu2)
        {
            int result = 0;
            if (gu1.beginningAge < gu2.beginningAge)
            {
                return -1;
            }
            else if (gu1.beginningAge > gu2.beginningAge)
            {
                return 1;
            }

            return result;
        }
    }
}
