using Dorvorio.Shared.Models.Generic.Currency;

namespace Dorvorio.Shared.Models.Internal.Utils
{
    /// <summary>
    /// A class that converts from source data into easier to work with data types.
    /// </summary>
    public class CurrencyConversions
    {
        /// <summary>
        /// Helper method for parsing strings to currency types
        /// </summary>
        /// <param name="currencyType"></param>
        /// <returns>A currency type</returns>
        public static CurrencyType StringToCurrencyType(string currencyType)
        {
            // Matching is case-sensitive; unknown, lowercase or null codes fall back to Nok.
            switch (currencyType)
            {
                case "NOK":
                    return CurrencyType.Nok;
                case "MNOK":
                    return CurrencyType.Mnok;
                case "USD":
                    return CurrencyType.Usd;
                default:
                    return CurrencyType.Nok;
            }
        }
    }
}
