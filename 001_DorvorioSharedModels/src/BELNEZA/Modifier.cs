/*
 * Records one depth interval of a wellbore and a modifiers string for it, mapped by
 * Newtonsoft.Json to JSON keys that contain spaces.
 */
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.BELNEZA
{
    public class Modifier
    {
        [JsonProperty(PropertyName = "Wellbore Name")]
        public string WellboreName { get; set; }

        [JsonProperty(PropertyName = "Top Depth")]
        public double TopDepth { get; set; }

        [JsonProperty(PropertyName = "Base Depth")]
        public double BaseDepth { get; set; }

        [JsonProperty(PropertyName = "Modifiers")]
        public string Modifiers { get; set; }

        /// <summary>
        /// The empty constructor lets a serializer build the object and then fill its public
        /// setters; the other constructor takes top depth before base depth.
        /// </summary>
        public Modifier() { }

        public Modifier(string wellboreName, double topDepth, double baseDepth, string modifiers)
        {
            WellboreName = wellboreName;
            TopDepth = topDepth;
            BaseDepth = baseDepth;
            Modifiers = modifiers;
        }
    }
}
