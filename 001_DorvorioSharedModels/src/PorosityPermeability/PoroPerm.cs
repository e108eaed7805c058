/*
 * Holds one depth sample's porosity and permeability readings as a plain settable record, with no
 * validation and no derived values.
 */
namespace Dorvorio.Shared.Models.PorosityPermeability
{
    public class PoroPerm
    {
        public double Depth { get; set; }
        /// <summary>
        /// The three readings are nullable, so a sample can carry a depth without any of them; the
        /// constructor stores whatever it is given.
        /// </summary>
        public double? HeliumPorosity { get; set; }
        public double? SummationPorosity { get; set; }
        public double? BestHorizontalPermeability { get; set; }
        public string PermeabilityMethod { get; set; }

        public PoroPerm(double depth, double? heliumPorosity, double? summationPorosity, double? bestHorizontalPermeability, string permeabilityMethod)
        {
            Depth = depth;
            HeliumPorosity = heliumPorosity;
            SummationPorosity = summationPorosity;
            BestHorizontalPermeability = bestHorizontalPermeability;
            PermeabilityMethod = permeabilityMethod;
        }
    }
}
