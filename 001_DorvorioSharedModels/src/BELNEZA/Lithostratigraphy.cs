/*
 * Adds a formation name to the shared Stratigraphy interval; the constructor takes base depth
 * before top depth, the same order as the base class.
 */
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.BELNEZA
{
    public class Lithostratigraphy : Stratigraphy
    {
        [JsonProperty(PropertyName = "Formation Name")]
        public string FormationName { get; set; }

        public Lithostratigraphy(decimal baseDepth, decimal topDepth, string level, string formationName) : base(baseDepth, topDepth, level)
        {
            FormationName = formationName;
        }
    }
}
