/*
 * Models the JSON settings document: contact and website text, a licence link, and macro
 * assumptions holding two info strings plus a yearly OilPriceColumn deck of prices, percentages
 * and an exchange rate.
 */
using Newtonsoft.Json;

namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// Deserialized from the first JallatorProperties cosmos item. JsonProperty attributes map source
    /// keys that differ from the field names.
    /// </summary>
    public class JallatorProperties
    {
        public string ModalDisclaimer;
        public string ContactEmail;
        public string WebsiteUrl;

        [JsonProperty("BdBookUrl")]
        public string LicenceBdBookUrl;

        [JsonProperty("MacroAssumptions")]
        public MacroAssumptions MacroAssumptionsData;
        
        public class MacroAssumptions
        {
            public OilPriceColumn[] OilPriceDeck;
            
            [JsonProperty("Info_item_1")]
            public string Info1;

            [JsonProperty("Info_item_2")]
            public string Info2;
        }

        public class OilPriceColumn
        {
            public int Year;
            public float OilPriceUdsBbl;

            /// <summary>
            /// These keys contain parentheses and percent signs, which C# names cannot hold.
            /// </summary>
            [JsonProperty("GasOilPriceBoe(%)")]
            public float GasOilPriceBoePercentage;

            [JsonProperty("NglOilPriceBoe(%)")]
            public float NglOilPriceBoePercentage;

            public float ExchangeRateNokUsd;
            public float GasPriceUsdMmbtu;

            [JsonProperty("InflationRate(%)")]
            public float? InflationRatePercentage;
        }
    }
}
