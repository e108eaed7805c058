/*
 * Holds shared rule texts and numeric checks that serve as Validate predicates for ValidationData.
 */
using System;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    public static class ValidationUtility
    {
        public const string EmptyDisplay = "[ empty ]";
        public const string NonEmptyRule = "This can't be empty";
        public const string LargerThanZeroRule = "Expecting a number larger than zero";
        public const string LargerOrEqualToZeroRule = "Expecting a number larger or equal to zero";

        public static bool RequiredNonEmptyText(string input) => !input.IsNullOrEmpty();

        /// <summary>
        /// Inclusive on both ends: 0 and 1 pass, and 1.01 fails.
        /// </summary>
        public static bool ValidateFraction(double value) => value is >= 0 and <= 1;
        public static bool ValidateLargerThanZero(double value) => value > 0;
        public static bool ValidateLessThanOne(double value) => value < 1;
        public static bool ValidateLargerOrEqualToZero(double value) => value >= 0;
        /// <summary>
        /// A value that IsValidValue rejects passes at once, so the given check applies only to
        /// values it accepts.
        /// </summary>
        public static bool ValidateWhenValidNumber(this double value, Func<double, bool> validate) => !value.IsValidValue() || validate(value);
    }
}
