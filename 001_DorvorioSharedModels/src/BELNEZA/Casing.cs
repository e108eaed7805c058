/*
 * Holds one casing interval of a named wellbore as top depth, base depth and a diameter value,
 * with JSON keys containing spaces that Newtonsoft.Json uses when reading and writing.
 */
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.BELNEZA
{
    public class Casing
    {
        [JsonProperty(PropertyName = "Wellbore Name")]
        public string WellboreName { get; set; }

        [JsonProperty(PropertyName = "Top Depth")]
        public double TopDepth { get; set; }

        [JsonProperty(PropertyName = "Base Depth")]
        public double BaseDepth { get; set; }

        [JsonProperty(PropertyName = "Casing Diameters")]
        public double CasingDiameters { get; set; }

        /// <summary>
        /// This is the only constructor, so every Casing is created with all four values supplied.
        /// </summary>
        public Casing(string wellboreName, double topDepth, double baseDepth, double casingDiameter)
        {
            WellboreName = wellboreName;
            TopDepth = topDepth;
            BaseDepth = baseDepth;
            CasingDiameters = casingDiameter;
        }
    }
}
