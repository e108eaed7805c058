/*
 * One month of saleable production for a field or discovery, keyed by integer year and month, with
 * each product and produced water as a double.
 */
namespace Dorvorio.Models.NPD.Fields
{
    public interface IFieldProduction
    {
        string FieldDiscovery { get; }
        int Year { get; }
        int Month { get; }
        double OilSaleable { get; }
        double GasSaleable { get; }
        double NglSaleable { get; }
        double CondensateSaleable { get; }
        double OilEquivalentsSaleable { get; }
        double ProducedWater { get; }
    }
}
