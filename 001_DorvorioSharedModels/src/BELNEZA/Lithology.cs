/*
 * Records one depth interval of a wellbore and its lithology type as text, mapped by
 * Newtonsoft.Json to named JSON keys.
 */
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.BELNEZA
{
    public class Lithology
    {
        [JsonProperty(PropertyName = "Wellbore Name")]
        public string WellboreName { get; set; }

        [JsonProperty(PropertyName = "Top Depth")]
        public double TopDepth { get; set; }

        /// <summary>
        /// This key has no space, unlike "Top Depth" and the base-depth keys in the sibling models.
        /// JSON therefore has to use "BaseDepth" exactly, or the value stays 0.
        /// </summary>
        [JsonProperty(PropertyName = "BaseDepth")]
        public double BaseDepth { get; set; }

        [JsonProperty(PropertyName = "Lithology Type")]
        public string LithologyType { get; set; }

        public Lithology() { }

        public Lithology(string wellboreName, double topDepth, double baseDepth, string lithologyType)
        {
            WellboreName = wellboreName;
            TopDepth = topDepth;
            BaseDepth = baseDepth;
            LithologyType = lithologyType;
        }
    }
}
