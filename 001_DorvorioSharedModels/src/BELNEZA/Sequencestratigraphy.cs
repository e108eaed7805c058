/*
 * Adds a sequence name to the shared Stratigraphy interval; the constructor takes base depth
 * before top depth, the same order as the base class.
 */
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.BELNEZA
{
    public class Sequencestratigraphy : Stratigraphy
    {
        [JsonProperty(PropertyName = "Sequence Name")]
        public string SequenceName { get; set; }

        public Sequencestratigraphy(decimal baseDepth, decimal topDepth, string level, string sequenceName) : base(baseDepth, topDepth, level)
        {
            SequenceName = sequenceName;
        }
    }
}
