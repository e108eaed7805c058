/*
 * Immutable snapshot of loading progress as a current and total count, deriving a rounded-up
 * percentage and text such as "34% (1/3)"; equality and hashing use both counts.
 */
using System;
using UnityEngine;

namespace Dorvorio.IO.DataSources
{
    public readonly struct LoadingProgress : IEquatable<LoadingProgress>
    {
        public readonly int TotalCount;
        public readonly int CurrentCount;

        /// <summary>
        /// Requiring a positive total keeps GetPercentage from dividing by zero.
        /// </summary>
        public bool HasValidValues => TotalCount > 0 && CurrentCount > 0;
        public int Percent => GetPercentage();

        private int GetPercentage()
        {
            if (HasValidValues == false)
                return 0;

            float percentage = ((float) CurrentCount / TotalCount) * 100;
            // Rounds up, so 1 of 3 (33.3) reports 34; a current count above the total exceeds 100.
            return Mathf.CeilToInt(percentage);
        }

        public LoadingProgress(int totalCount, int currentCount)
        {
            TotalCount = totalCount;
            CurrentCount = currentCount;
        }

        public override string ToString()
        {
            return $"{Percent}% ({CurrentCount}/{TotalCount})";
        }

        #region Equality

        public bool Equals(LoadingProgress other)
        {
            return TotalCount == other.TotalCount && CurrentCount == other.CurrentCount;
        }

        public override bool Equals(object obj)
        {
            return obj is LoadingProgress other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply wrap silently instead of throwing under checked
                // arithmetic.
                return (TotalCount * 397) ^ CurrentCount;
            }
        }

        #endregion
    }
}
