using System.Collections.Generic;

namespace Dorvorio.Models.API.Content
{
    /// <summary>
    /// An abbreviation set as the API stores Abbreviation content: its name (the dataset, e.g.
    /// "BELNEZA Facies") and the abbreviations by lower-case full name.
    /// </summary>
    public class AbbreviationsDto
    {
        public string Name { get; set; }
        public Dictionary<string, string> Abbreviations { get; set; }
    }
}
