using System;

namespace Dorvorio.Shared.Models.Generic.Countries
{
    public static class CountryUtils
    {
        /// <summary>
        /// Parses a country name (any letter case); null, empty or unknown text gives NotSet.
        /// </summary>
        public static Country TryParseCountryEnum(string countryCode)
        {
            if (!string.IsNullOrWhiteSpace(countryCode)
                && Enum.TryParse(countryCode.Trim(), true, out Country country)
                && Enum.IsDefined(typeof(Country), country))
            {
                return country;
            }
            return Country.NotSet;
        }
    }
}
