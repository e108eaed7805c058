/*
 * Records one depth interval of a wellbore and the cement text for that span, mapped by
 * Newtonsoft.Json to JSON keys that contain spaces.
 */
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.BELNEZA
{
    public class Cements
    {
        [JsonProperty(PropertyName = "Wellbore Name")]
        public string WellboreName { get; set; }

        [JsonProperty(PropertyName = "Top Depth")]
        public double TopDepth { get; set; }

        [JsonProperty(PropertyName = "Base Depth")]
        public double BaseDepth { get; set; }

        [JsonProperty(PropertyName = "Cement")]
        public string Cement { get; set; }

        /// <summary>
        /// The empty constructor lets a serializer create the object first and then assign each
        /// public setter.
        /// </summary>
        public Cements() { }

        public Cements(string wellboreName, double topDepth, double baseDepth, string cement)
        {
            WellboreName = wellboreName;
            TopDepth = topDepth;
            BaseDepth = baseDepth;
            Cement = cement;
        }
    }
}
