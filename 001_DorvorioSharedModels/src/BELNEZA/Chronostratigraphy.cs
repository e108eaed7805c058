/*
 * Adds a stage name to the shared Stratigraphy interval; the constructor takes base depth before
 * top depth, the same order as the base class.
 */
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.BELNEZA
{
    public class Chronostratigraphy : Stratigraphy
    {
        [JsonProperty(PropertyName = "Stage Name")]
        public string StageName { get; set; }

        public Chronostratigraphy(decimal baseDepth, decimal topDepth, string level, string stageName) : base(baseDepth, topDepth, level)
        {
            StageName = stageName;
        }
    }
}
