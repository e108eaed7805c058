/*
 * Base type for the stratigraphy intervals. It holds base and top depth as decimal, not double as
 * the wellbore interval models do, plus a level string.
 */
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.BELNEZA
{
    public class Stratigraphy
    {
        [JsonProperty(PropertyName = "Base Depth")]
        public decimal BaseDepth { get; set; }

        [JsonProperty(PropertyName = "Top Depth")]
        public decimal TopDepth { get; set; }

        [JsonProperty(PropertyName = "Level")]
        public string Level { get; set; }

        /// <summary>
        /// The depth order is base first and then top, and the subclasses pass their arguments
        /// through in that order.
        /// </summary>
        public Stratigraphy(decimal baseDepth, decimal topDepth, string level)
        {
            BaseDepth = baseDepth;
            TopDepth = topDepth;
            Level = level;
        }
    }
}
