using System;

namespace Dorvorio.IO.utils {
    public class StringLogicalComparer {
        /// <summary>
        ///     Compares two strings.
        /// </summary>
        /// <param name="s1">The first string.</param>
        /// <param name="s2">The second string.</param>
        /// <returns>
        ///     Negative a negative number if s1 less than s2, Zero if they are logically
        ///     equivalent, and Positive if s1 is greater than s2.
        /// </returns>
        public static int Compare(string s1, string s2) {
            //** Check arguments
            //**
            if (s1 == null && s2 == null) {
                return 0;
            }
            if (s1 == null) {
                return -1;
            }
            if (s2 == null) {
                return 1;
            }
            if (s1.Equals(string.Empty) && s2.Equals(string.Empty)) {
                return 0;
            }
            if (s1.Equals(string.Empty)) {
                return -1;
            }
            if (s2.Equals(string.Empty)) {
                return 1;
            }

            //** See if alpha or numeric
            //**
            var s1IsAlphaNumeric = char.IsLetterOrDigit(s1, 0);
            var s2IsAlphaNumeric = char.IsLetterOrDigit(s2, 0);
            if (s1IsAlphaNumeric && !s2IsAlphaNumeric) {
                return 1;
            }
            if (!s1IsAlphaNumeric && s2IsAlphaNumeric) {
                return -1;
            }

            //** If numerics then cp the numbers
            //** If chars then machine comp them
            //** If one is alpha and other is numeric then do a machine comp
            var s1Ptr = 0;
            var s2Ptr = 0;

            int result;

            do {
                var c1IsNumeric = char.IsDigit(s1, s1Ptr);
                var c2IsNumeric = char.IsDigit(s2, s2Ptr);

                if (!c1IsNumeric && !c2IsNumeric) {
                    var c1IsAlpha = char.IsLetter(s1, s1Ptr);
                    var c2IsAlpha = char.IsLetter(s2, s2Ptr);

                    // Two letters compare ignoring case. Two non-letter, non-digit chars compare
                    // by raw char code.
                    if ((c1IsAlpha && c2IsAlpha) || (!c1IsAlpha && !c2IsAlpha)) {
                        if (c1IsAlpha && c2IsAlpha) {
                            result = char.ToLower(s1[s1Ptr]).CompareTo(char.ToLower(s2[s2Ptr]));
                        }
                        else {
                            result = s1[s1Ptr].CompareTo(s2[s2Ptr]);
                        }
                        if (result != 0) {
                            return result;
                        }
                    }
                    else if (!c1IsAlpha && c2IsAlpha) {
                        return -1;
                    }
                    else if (c1IsAlpha && !c2IsAlpha) {
                        return 1;
                    }
                }
                else if (c1IsNumeric && c2IsNumeric) {
                    result = CompareNum(s1, ref s1Ptr, s2, ref s2Ptr);
                    if (result != 0) {
                        return result;
                    }
                }
                else if (c1IsNumeric) {
                    return -1;
                }
                else if (c2IsNumeric) {
                    return 1;
                }

                // CompareNum leaves each pointer on the last digit of its number. This step
                // therefore moves both pointers past the number.
                s1Ptr += 1;
                s2Ptr += 1;

                if (s1Ptr >= s1.Length && s2Ptr >= s2.Length) {
                    return 0;
                }
                // When s1 runs out first it is the shorter prefix and sorts first. If s2 runs out
                // first, the loop exits and 1 is returned.
                if (s1Ptr >= s1.Length) {
                    return -1;
                }
            } while (s2Ptr < s2.Length);
            return 1;
        }

        /// <summary>
        ///     Compares two strings of numbers.
        /// </summary>
        /// <param name="s1">The first number string.</param>
        /// <param name="i1">The offset into the first string.</param>
        /// <param name="s2">The second number string.</param>
        /// <param name="i2">The offset into the second string.</param>
        /// <returns>
        ///     Negative a negative number if s1 less than s2, Zero if they are equivilant, and Positive
        ///     if s1 is greater than s2.
        /// </returns>
        private static int CompareNum(string s1, ref int i1, string s2, ref int i2) {
            //** Quick count start at i1 & i2 and count the numeric digits
            var nzStart1 = i1;
            var nzStart2 = i2;
            var end1 = i1;
            var end2 = i2;

            ScanNumEnd(s1, i1, ref end1, ref nzStart1);
            ScanNumEnd(s2, i2, ref end2, ref nzStart2);

            var startnum1 = i1;
            i1 = end1 - 1;
            var startnum2 = i2;
            i2 = end2 - 1;

            var nzLength1 = end1 - nzStart1;
            var nzLength2 = end2 - nzStart2;

            int result;

            //** If length of numbers is equal then cp
            //** else longer is greater e.g. 0012<0400
            if (nzLength1 < nzLength2) {
                return -1;
            }
            if (nzLength1 > nzLength2) {
                return 1;
            }

            //** If they are the same length then do a batch compare
            //** on the entire number or until difference is found.
            //** Note: nzStart1 & nzStart2 are used to compare 
            //** significant digits of the numbers and not indexing.

            for (; nzStart1 <= i1; ++nzStart1, ++nzStart2) {
                result = s1[nzStart1].CompareTo(s2[nzStart2]);
                if (result != 0) {
                    return result;
                }
            }

            //** If batch is equivilant then if i2 has more sig 
            //** digits it is greater
            var numDigits1 = end1 - startnum1;
            var numDigits2 = end2 - startnum2;

            if (numDigits1 == numDigits2) {
                return 0;
            }
            if (numDigits1 > numDigits2) {
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Precondition: s[start] is a digit. end stops one past the last digit or at s.Length.
        /// nzStart stops at the first non-zero digit. For the digits "000" nzStart equals end, so
        /// the significant length is 0.
        /// </summary>
        private static void ScanNumEnd(string s, int start, ref int end, ref int nzStart) {
            nzStart = start;
            end = start;

            //** Count forward stopping on the most significant digit
            //** then count to the end collecting the rest of the numerica
            //** chars as you go. Stop on first non-numeric.
            var countZeros = true;
            while (char.IsDigit(s, end)) {
                if (countZeros) {
                    if (s[end].Equals('0')) {
                        nzStart += 1;
                    }
                    else {
                        countZeros = false;
                    }
                }
                end += 1;
                if (end >= s.Length) {
                    break;
                }
            }
        }
    }
}
