using System;
using System.Linq;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Converts the capitalization of the string so that input strings like name of oil fields;
        /// 'TAKU MONOTOS UFZSE TAKU MONOTOS UFZSE TAKU MONOTOS UFZSE' and 'UPPER COCORA / HIDALGO' get formatted as;
        /// 'Taku Monotos Ufzse Taku Monotos Ufzse Taku Monotos Ufzse' and 'Upper Cocora / Hidalgo'.
        /// </summary>
        /// <param name="s">The string to be converted</param>
        /// <returns>Formatted string</returns>
        public static string ToProperNounCasing(this string s)
        {
            var result = new char[s.Length];

            for (var i = 0; i < result.Length; i++)
            {
                // The case is decided from the previous character of the result, not the source.
                // This gives the same outcome, because separators keep their case.
                var c = i == 0 || IsProperNounSeparator(result[i - 1]) ? char.ToUpperInvariant(s[i]) : char.ToLowerInvariant(s[i]);
                result[i] = c;
            }

            return new string(result);
        }

        private static bool IsProperNounSeparator(char c)
        {
            // A new array is allocated on every call, once per character of the input.
            var invalidChars = new[] { ' ', '-', '/' };

            return invalidChars.Any(s => s == c);
        }
    }
}
