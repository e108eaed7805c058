/*
 * Records one depth interval of a wellbore and its facies type as text, mapped by Newtonsoft.Json
 * to JSON keys that contain spaces.
 */
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.BELNEZA
{
    public class Facies
    {
        [JsonProperty(PropertyName = "Wellbore Name")]
        public string WellboreName { get; set; }

        [JsonProperty(PropertyName = "Top Depth")]
        public double TopDepth { get; set; }

        [JsonProperty(PropertyName = "Base Depth")]
        public double BaseDepth { get; set; }

        [JsonProperty(PropertyName = "Facies Type")]
        public string FaciesType { get; set; }

        /// <summary>
        /// The empty constructor lets a serializer build the object and then fill its public
        /// setters, which leaves any missing depth at 0.
        /// </summary>
        public Facies() { }

        public Facies(string wellboreName, double topDepth, double baseDepth, string faciesType)
        {
            WellboreName = wellboreName;
            TopDepth = topDepth;
            BaseDepth = baseDepth;
            FaciesType = faciesType;
        }
    }
}
