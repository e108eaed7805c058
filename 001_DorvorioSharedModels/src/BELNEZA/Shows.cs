/*
 * Records a show observed over a depth interval of a wellbore: its type, strength, source and a
 * free-text remark, all mapped by Newtonsoft.Json to named JSON keys.
 */
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.BELNEZA
{
    public class Shows
    {
        [JsonProperty(PropertyName = "Wellbore Name")]
        public string WellboreName { get; set; }

        [JsonProperty(PropertyName = "Top Depth")]
        public double TopDepth { get; set; }

        [JsonProperty(PropertyName = "Base Depth")]
        public double BaseDepth { get; set; }

        [JsonProperty(PropertyName = "Show Type")]
        public string ShowType { get; set; }

        /// <summary>
        /// Strength is kept as text rather than as a number, so no ordering or range applies to it.
        /// </summary>
        [JsonProperty(PropertyName = "Strength")]
        public string Strength { get; set; }

        [JsonProperty(PropertyName = "Source")]
        public string Source { get; set; }

        [JsonProperty(PropertyName = "Remark")]
        public string Remark { get; set; }

        public Shows() { }

        /// <summary>
        /// The four trailing string parameters are all of type string. Passing them out of order
        /// still compiles but puts each value in the wrong property.
        /// </summary>
        public Shows(string wellboreName, double topDepth, double baseDepth, string showType, string strength, string source, string remark)
        {
            WellboreName = wellboreName;
            TopDepth = topDepth;
            BaseDepth = baseDepth;
            ShowType = showType;
            Strength = strength;
            Source = source;
            Remark = remark;
        }
    }
}
