/*
 * Pairs a Name with a string-to-string dictionary, which starts null until assigned.
 */
using System.Collections.Generic;

namespace Dorvorio.Models.Colors
{
    public class AttributeColorMapping
    {
        public Dictionary<string, string> Mappings;

        public string Name { get; set; }
    }
}
