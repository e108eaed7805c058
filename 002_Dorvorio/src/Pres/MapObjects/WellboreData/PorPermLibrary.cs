using System;
using System.Linq;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    /// <summary>
    /// The core-analysis measurements the PorPerm plots offer. Every read builds new instances;
    /// they compare by symbol. The order of All is the order of the widget's fixed layout.
    /// </summary>
    public static class PorPermLibrary
    {
        public static PorPermElement[] All => new[] { HeliumPorosity, SummationPorosity, BestHorizontalPermeability };

        public static PorPermElement HeliumPorosity => new("HELPOR", "Helium porosity", ColorTools.ToUnityColor(77, 134, 224));
        public static PorPermElement SummationPorosity => new("SUMPOR", "Summation porosity", ColorTools.ToUnityColor(98, 193, 79));
        public static PorPermElement BestHorizontalPermeability => new("HORPERM", "Best horizontal permeability", ColorTools.ToUnityColor(225, 85, 84));

        /// <summary>
        /// Looks an element up by symbol or name, ignoring case. Returns false, with element null,
        /// when nothing matches.
        /// </summary>
        public static bool TryParse(string symbolOrName, out PorPermElement element)
        {
            element = null;
            if (string.IsNullOrWhiteSpace(symbolOrName))
                return false;

            var key = symbolOrName.Trim();
            element = All.FirstOrDefault(e => string.Equals(e.Symbol, key, StringComparison.OrdinalIgnoreCase)
                                              || string.Equals(e.Name, key, StringComparison.OrdinalIgnoreCase));
            return element != null;
        }
    }
}
