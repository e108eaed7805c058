/*
 * Holds one immutable production row for a field or discovery. The yearly constructor forwards to
 * the monthly one with month 0, so both build their fields through one path.
 */
namespace Dorvorio.Models.NPD.Fields
{
    /// <summary>
    /// Saleable volumes of a field or discovery in one year; Month is 0 for yearly figures.
    /// </summary>
    public class FieldProduction : IFieldProduction
    {
        public string FieldDiscovery { get; }
        public int Year { get; }
        public int Month { get; }
        public double OilSaleable { get; }
        public double GasSaleable { get; }
        public double NglSaleable { get; }
        public double CondensateSaleable { get; }
        /// <summary>
        /// All volumes are stored as given; nothing here checks that the oil equivalents agree with
        /// the other columns.
        /// </summary>
        public double OilEquivalentsSaleable { get; }
        public double ProducedWater { get; }

        /// <summary>
        /// A yearly row.
        /// </summary>
        public FieldProduction(string fieldDiscovery, int year, double oil, double gas, double ngl,
            double condensate, double oilEquivalents, double producedWater)
            : this(fieldDiscovery, year, 0, oil, gas, ngl, condensate, oilEquivalents, producedWater)
        {
        }

        /// <summary>
        /// A monthly row.
        /// </summary>
        public FieldProduction(string fieldDiscovery, int year, int month, double oil, double gas, double ngl,
            double condensate, double oilEquivalents, double producedWater)
        {
            // This constructor is the only place the properties are set, so a new property must be
            // assigned here for yearly rows to get it too.
            FieldDiscovery = fieldDiscovery;
            Year = year;
            Month = month;
            OilSaleable = oil;
            GasSaleable = gas;
            NglSaleable = ngl;
            CondensateSaleable = condensate;
            OilEquivalentsSaleable = oilEquivalents;
            ProducedWater = producedWater;
        }
    }
}
