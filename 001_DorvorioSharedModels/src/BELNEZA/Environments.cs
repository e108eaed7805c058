/*
 * Records one depth interval of a wellbore with an environment type as free text, mapped by
 * Newtonsoft.Json to JSON keys that contain spaces.
 */
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.BELNEZA
{
    public class Environments
    {
        [JsonProperty(PropertyName = "Wellbore Name")]
        public string WellboreName { get; set; }

        [JsonProperty(PropertyName = "Top Depth")]
        public double TopDepth { get; set; }

        [JsonProperty(PropertyName = "Base Depth")]
        public double BaseDepth { get; set; }

        [JsonProperty(PropertyName = "Environment Type")]
        public string EnvironmentType { get; set; }

        /// <summary>
        /// The empty constructor lets a serializer build the object and then fill its public
        /// setters; the other constructor takes top depth before base depth.
        /// </summary>
        public Environments() { }

        public Environments(string wellboreName, double topDepth, double baseDepth, string environmentType)
        {
            WellboreName = wellboreName;
            TopDepth = topDepth;
            BaseDepth = baseDepth;
            EnvironmentType = environmentType;
        }
    }
}
