using System.Globalization;
using System.Linq;

namespace Dorvorio.Pres.Utils
{
    public static class InputValidation
    {
        public const char Comma = ',';
        public const char Punct = '.';
        public const char Negative = '-';
        public const char Empty = '\0';
        public const char Tab = '\t';

        /// <summary>
        /// Uses the first character of the installed UI culture's separator, not the current thread
        /// culture.
        /// </summary>
        public static char CultureDecimalSeparator => CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator.First();

        public static char DateSeparator => '/';

        /// <summary>
        /// Validates decimal input, and treats comma and punctuation as the same.
        /// Numbers are displayed according to user's culture settings.
        /// Example: 1.12 & decimal comma causes 1,12
        /// Example 2: 1.12 & decimal punct causes 1.12
        /// Any culture is accepted as the different .NET dictates, but on reselect causes real usage issues if not converted.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="index"></param>
        /// <param name="addedChar"></param>
        /// <returns></returns>
        public static char DecimalValidation(string text, int index, char addedChar)
        {
            return DecimalValidation(text, index, addedChar, null);
        }

        /// <summary>
        /// Validates decimal input, and treats comma and punctuation as the same.
        /// Numbers are displayed according to user's culture settings.
        /// Example: 1.12 & decimal comma causes 1,12
        /// Example 2: 1.12 & decimal punct causes 1.12
        /// Any culture is accepted as the different .NET dictates, but on reselect causes real usage issues if not converted.
        /// </summary>
        /// <param name="text">current text</param>
        /// <param name="index">index where new character would a be placed</param>
        /// <param name="addedChar">to be added character</param>
        /// <param name="maxDecimals">null or -1 -> unlimited</param>
        /// <returns></returns>
        public static char DecimalValidation(string text, int index, char addedChar, int? maxDecimals)
        {
            if (maxDecimals.HasValue && maxDecimals.Value < 0)
            {
                maxDecimals = null;
            }

            // Only single digits 0-9 pass this parse.
            var isValidNumber =
                int.TryParse(addedChar.ToString(CultureInfo.InvariantCulture), out int _);
            //Allowed inputs
            if (!isValidNumber && addedChar != Comma && addedChar != Punct && addedChar != Negative)
            {
                return Empty;
            }

            //Only one '-' char
            if (addedChar == Negative && text.Contains(Negative))
            {
                return Empty;
            }

            //'-' char only at the start
            if (index == 0 && addedChar == Negative)
            {
                return addedChar;
            }

            //Prepare text to allow decimal separator
            text = text.Replace(Comma, CultureDecimalSeparator);
            // After both replacements, a comma or a full stop is treated as the one culture
            // separator.
            text = text.Replace(Punct, CultureDecimalSeparator);

            var indexOfSeparator = text.IndexOf(CultureDecimalSeparator);
            var hasDecimalSeparator = indexOfSeparator >= 0;
            if (isValidNumber)
            {
                // Only digits typed to the right of the separator count towards the limit; digits
                // in the integer part are always allowed.
                if (hasDecimalSeparator && index > indexOfSeparator && maxDecimals.HasValue)
                {
                    //How many decimals input already has
                    var decimalsInInput = text.Split(CultureDecimalSeparator)[1].Length;
                    //Only allow same decimals as user can see as accuracy
                    if (decimalsInInput >= maxDecimals)
                    {
                        return Empty;
                    }
                }

                return addedChar;
            }

            //Allow only one decimal mark of the culture
            if (!hasDecimalSeparator && addedChar != Negative)
            {
                // A typed comma or full stop is swapped for the culture separator.
                return (CultureDecimalSeparator); //If there is no decimal in the original, let user place one.
            }

            return Empty;
        }

        /// <summary>
        /// Removes tabs from input text.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="index"></param>
        /// <param name="addedChar"></param>
        /// <returns></returns>
        public static char IgnoreTab(string text, int index, char addedChar)
        {
            if (addedChar == Tab)
            {
                return (Empty);
            }

            return addedChar;
        }

        public static char DateValidation(string text, int index, char addedChar)
        {
            // Allows at most two slashes, as in dd/mm/yyyy; digit counts and positions are not
            // checked.
            var howMuchSeparator = text.Count(c => c == DateSeparator);

            var isValidNumber =
                int.TryParse(addedChar.ToString(CultureInfo.InvariantCulture), out int _);

            if (isValidNumber)
            {
                return addedChar;
            }

            if (DateSeparator == addedChar && howMuchSeparator < 2)
            {
                return addedChar;
            }

            return Empty;
        }
    }
}
