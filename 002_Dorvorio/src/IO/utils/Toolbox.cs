/*
 * Holds comparers that delegate to StringLogicalComparer.Compare; NumericComparer does so only
 * when both arguments are strings and otherwise returns -1, whichever argument comes first.
 */
using System.Collections;
using System.Collections.Generic;

namespace Dorvorio.IO.utils
{
    public class MyInterpolation
    {
        public MyInterpolation()
        {
        }
        
    }

    public class NumericComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x is string s && y is string)
            {
                return StringLogicalComparer.Compare(s, (string)y);
            }
            else
            {
                return -1;
            }
        }
    }

    public class NumericStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return StringLogicalComparer.Compare(x, y);
        }
    }
}
