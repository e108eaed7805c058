using System;

namespace Dorvorio.IO.utils {
    public static class StringExtensions {
        /// <summary>
        /// Indicates whether a specified string is null, empty, or consists only of white-space characters.
        /// </summary>
        
        /// <returns>
        ///  true if the <paramref name="value"/> parameter is null or <see cref="F:System.String.Empty"/>, or if <paramref name="value"/> consists exclusively of white-space characters.
        /// </returns>
        /// <param name="value">The string to test.</param><filterpriority>1</filterpriority>
        public static bool IsNullOrWhiteSpace(this string value) {
            bool isNull = true;
            bool isEmpty = true;

            if (value != null) {
                isNull = false;
                for (int index = 0; index < value.Length; ++index) {
                    if (!char.IsWhiteSpace(value[index])) {
                        isEmpty = false;
                        break;
                    }
                }
            }

            return isNull || isEmpty;
        }

        /// <summary>
        /// Indicates whether the specified string is null or an System.String.Empty string.
        /// </summary>
        /// 
        /// <returns>
        /// true if the <paramref name="value"/> parameter is null or an empty string (""); otherwise, false.
        /// </returns>
        /// <param name="value">The string to test.</param><filterpriority>1</filterpriority>
        public static bool IsNullOrEmpty(string value) {
            bool isNull = true;
            bool isEmpty = true;

            if (value != null) {
                isNull = false;
                if (value.Length > 0) {
                    isEmpty = false;
                }
            }

            return isNull || isEmpty;
        }

    }
}
