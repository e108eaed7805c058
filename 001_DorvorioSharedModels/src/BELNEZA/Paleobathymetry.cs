/*
 * Records one depth interval of a wellbore together with a numeric Min/Max pair and two
 * environment strings, all mapped by Newtonsoft.Json to named JSON keys.
 */
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.BELNEZA
{
    public class Paleobathymetry
    {
        [JsonProperty(PropertyName = "Wellbore Name")]
        public string WellboreName { get; set; }

        [JsonProperty(PropertyName = "Top Depth")]
        public double TopDepth { get; set; }

        [JsonProperty(PropertyName = "Base Depth")]
        public double BaseDepth { get; set; }

        /// <summary>
        /// Min and Max are stored as given. Neither the constructor nor the setters check that Min
        /// is less than or equal to Max.
        /// </summary>
        [JsonProperty(PropertyName = "Min")]
        public double Min { get; set; }

        [JsonProperty(PropertyName = "Max")]
        public double Max { get; set; }

        [JsonProperty(PropertyName = "Wd Environment")]
        public string WdEnvironment { get; set; }

        [JsonProperty(PropertyName = "Environment")]
        public string Environment { get; set; }

        public Paleobathymetry() { }

        /// <summary>
        /// The argument order is top depth, then base depth, then min and max, and then the two
        /// environment strings. Swapping arguments of the same type still compiles but fills the
        /// wrong fields.
        /// </summary>
        public Paleobathymetry(string wellboreName, double topDepth, double baseDepth, double min, double max, string wdEnvironment, string environment)
        {
            WellboreName = wellboreName;
            TopDepth = topDepth;
            BaseDepth = baseDepth;
            Min = min;
            Max = max;
            WdEnvironment = wdEnvironment;
            Environment = environment;
        }
    }
}
