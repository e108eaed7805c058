/*
 * Records one depth interval of a wellbore and the name of the core taken there, mapped by
 * Newtonsoft.Json to JSON keys that contain spaces.
 */
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.BELNEZA
{
    public class Cores
    {
        [JsonProperty(PropertyName = "Wellbore Name")]
        public string WellboreName { get; set; }

        [JsonProperty(PropertyName = "Top Depth")]
        public double TopDepth { get; set; }

        [JsonProperty(PropertyName = "Base Depth")]
        public double BaseDepth { get; set; }

        [JsonProperty(PropertyName = "Core Name")]
        public string CoreName { get; set; }

        /// <summary>
        /// The empty constructor lets a serializer create the object first and then assign each
        /// public setter.
        /// </summary>
        public Cores() { }

        public Cores(string wellboreName, double topDepth, double baseDepth, string coreName)
        {
            WellboreName = wellboreName;
            TopDepth = topDepth;
            BaseDepth = baseDepth;
            CoreName = coreName;
        }
    }
}
