/*
 * Holds two flags named True and False. Equals treats every toggle whose two flags match as the
 * same value, so (true,true) and (false,false) compare equal, while toggles with mixed flags equal
 * only an identical pair.
 */
using System;

namespace Dorvorio.Core.Filters
{
    public struct BooleanToggle : IEquatable<BooleanToggle>
    {
        public bool True;
        public bool False;

        public bool HasEqualValues => True == False;

        public static BooleanToggle On => new BooleanToggle(true, true);
        public static BooleanToggle Off => new BooleanToggle(false, false);


        public BooleanToggle(bool on, bool off)
        {
            True   = on;
            False = off;
        }

        /// <summary>
        /// Returns On if the true and false values are equal, else returns itself.
        /// </summary>
        public BooleanToggle Fixed()
        {
            return HasEqualValues ? On : this;
        }

        public override string ToString()
        {
            return $"True: {True}, False: {False}";
        }

        public bool Equals(BooleanToggle other)
        {
            // Example: (true,false) equals only (true,false). (false,false) fails the first clause
            // against (true,true) but passes the second clause, because both sides have matching
            // flags.
            return (True == other.True && False == other.False) || (HasEqualValues && other.HasEqualValues);
        }

        public override bool Equals(object obj)
        {
            if (obj is BooleanToggle other)
                return Equals(other);
            return false;
        }

        public override int GetHashCode()
        {
            return True.GetHashCode() * 397 ^ False.GetHashCode();
        }
    }
}
