/*
 * Defines the value objects a prospect and its cases are built from: resource volumes split into
 * oil and gas main and associated phases, reservoir, source rock and seal descriptions, risk
 * probabilities, and a table of reservoir and fluid parameters. Each default constructor fills
 * every field with an unset value, NaN for numbers and empty strings for text, so a fresh object
 * holds no null sub-objects and no zeros that could pass for real data. Numeric defaults come from
 * NpdProspect.DefaultNullDoubleValue, except in the nested parameter Phase, which uses double.NaN
 * directly.
 */
namespace Dorvorio.Shared.Models.NOD.Prospect
{
    /// <summary>
    /// Four Phase estimates, one for each combination of oil or gas with main or associated phase,
    /// each starting all-NaN.
    /// </summary>
    public class Resources
    {
        public Phase OilMainPhase { get; set; }
        public Phase OilAssociatedPhase { get; set; }
        public Phase GasMainPhase { get; set; }
        public Phase GasAssociatedPhase { get; set; }

        public Resources()
        {
            OilMainPhase = new Phase();
            OilAssociatedPhase = new Phase();
            GasMainPhase = new Phase();
            GasAssociatedPhase = new Phase();
        }
    }

    /// <summary>
    /// Four estimates of one quantity. The base case carries both a mode and a mean, while low and
    /// high carry P90 and P10 in their names.
    /// </summary>
    public class Phase
    {
        public double LowP90 { get; set; }        // Low
        public double BaseMode { get; set; }     // Base
        public double BaseMean { get; set; }           // Base
        public double HighP10 { get; set; }      // High

        public Phase()
        {
            // Reads NpdProspect's public static sentinel at construction time, so any Phase
            // created after that field is reassigned gets the new default.
            LowP90 = NpdProspect.DefaultNullDoubleValue;
            BaseMode = NpdProspect.DefaultNullDoubleValue;
            BaseMean = NpdProspect.DefaultNullDoubleValue;
            HighP10 = NpdProspect.DefaultNullDoubleValue;
        }
    }

    /// <summary>
    /// Text descriptions: From/To pairs for the reservoir, Primary/Secondary pairs for the source
    /// rock, and single values for the seal. The default constructor uses empty strings, not null
    /// and not DefaultNullStringValue.
    /// </summary>
    public class ReservoirInfo
    {
        public string ReservoirChronoFrom { get; set; }
        public string ReservoirChronoTo { get; set; }
        public string ReservoirLithoFrom { get; set; }
        public string ReservoirLithoTo { get; set; }
        public string SourceRockChronoPrimary { get; set; }
        public string SourceRockChronoSecondary { get; set; }
        public string SourceRockLithoPrimary { get; set; }
        public string SourceRockLithoSecondary { get; set; }
        public string SealChrono { get; set; }
        public string SealLitho { get; set; }

        public ReservoirInfo()
        {
            ReservoirChronoFrom = "";
            ReservoirChronoTo = "";
            ReservoirLithoFrom = "";
            ReservoirLithoTo = "";
            SourceRockChronoPrimary = "";
            SourceRockChronoSecondary = "";
            SourceRockLithoPrimary = "";
            SourceRockLithoSecondary = "";
            SealChrono = "";
            SealLitho = "";
        }

        public ReservoirInfo(string reservoirChronoFrom, string reservoirChronoTo, string reservoirLithoFrom, string reservoirLithoTo, string sourceRockChronoPrimary, string sourceRockChronoSecondary, string sourceRockLithoPrimary, string sourceRockLithoSecondary, string sealChrono, string sealLitho)
        {
            ReservoirChronoFrom = reservoirChronoFrom;
            ReservoirChronoTo = reservoirChronoTo;
            ReservoirLithoFrom = reservoirLithoFrom;
            ReservoirLithoTo = reservoirLithoTo;
            SourceRockChronoPrimary = sourceRockChronoPrimary;
            SourceRockChronoSecondary = sourceRockChronoSecondary;
            SourceRockLithoPrimary = sourceRockLithoPrimary;
            SourceRockLithoSecondary = sourceRockLithoSecondary;
            SealChrono = sealChrono;
            SealLitho = sealLitho;
        }
    }

    /// <summary>
    /// Probabilities default to NaN rather than 0, so an unset value can be told apart from a real
    /// zero chance.
    /// </summary>
    public class Probability
    {
        public double TotalCase { get; set; }
        public double OilCase { get; set; }
        public double GasCase { get; set; }
        public double OilAndGasCase { get; set; }
        public double ReservoirP1 { get; set; }
        public double TrapP2 { get; set; }
        public double ChargeP3 { get; set; }
        public double RetentionP4 { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public Probability()
        {
            TotalCase = NpdProspect.DefaultNullDoubleValue;
            OilCase = NpdProspect.DefaultNullDoubleValue;
            GasCase = NpdProspect.DefaultNullDoubleValue;
            OilAndGasCase = NpdProspect.DefaultNullDoubleValue;
            ReservoirP1 = NpdProspect.DefaultNullDoubleValue;
            TrapP2 = NpdProspect.DefaultNullDoubleValue;
            ChargeP3 = NpdProspect.DefaultNullDoubleValue;
            RetentionP4 = NpdProspect.DefaultNullDoubleValue;
        }

        /// <summary>
        /// Stores the values as given; no range check is made here.
        /// </summary>
        public Probability(double totalCase, double oilCase, double gasCase, double oilAndGasCase, double reservoirP1, double trapP2, double chargeP3, double retentionP4)
        {
            TotalCase = totalCase;
            OilCase = oilCase;
            GasCase = gasCase;
            OilAndGasCase = oilAndGasCase;
            ReservoirP1 = reservoirP1;
            TrapP2 = trapP2;
            ChargeP3 = chargeP3;
            RetentionP4 = retentionP4;
        }

        /// <summary>
        /// Returns true for values outside 0 to 1 inclusive: 1.2 and -0.1 are invalid, while 0 and
        /// 1 are valid. NaN fails both comparisons, so the NaN default counts as valid.
        /// </summary>
        private bool InvalidNumber(double numberToValidate)
        {
            return numberToValidate < 0 || numberToValidate > 1;
        }

        /// <summary>
        /// Always throws an ArgumentException naming the field and value, with the same 0 to 1
        /// range that InvalidNumber tests.
        /// </summary>
        private void ThrowException(string name, double value)
        {
            throw new System.ArgumentException($"Input value {name} has an illegal value: {value}. Must be between 0 and 1.");
        }
    }

    /// <summary>
    /// Seventeen reservoir and fluid parameters, each held as a low, base and high estimate.
    /// </summary>
    public class ProspectParameters
    {
        /// <summary>
        /// Phase here resolves to the nested ProspectParameters.Phase with three values, not the
        /// outer four-value Phase, because C# finds the nested type first inside this class.
        /// </summary>
        public Phase DepthToTopOfProspect { get; set; }
        public Phase AreaOfClosure { get; set; }
        public Phase ReservoirThickness { get; set; }
        public Phase HcColumnInProspect { get; set; }
        public Phase GrossRockVol { get; set; }
        public Phase NetGross { get; set; }
        public Phase Porosity { get; set; }
        public Phase Permeability { get; set; }
        public Phase WaterSaturation { get; set; }
        public Phase Bg { get; set; }
        public Phase Bo { get; set; }
        public Phase GorFreeGas { get; set; }
        public Phase GorOil { get; set; }
        public Phase RecovOilMain { get; set; }
        public Phase RecovGasAss { get; set; }
        public Phase RecovGasMain { get; set; }
        public Phase RecovLiquidAss { get; set; }

        public ProspectParameters()
        {
            DepthToTopOfProspect = new Phase();
            AreaOfClosure = new Phase();
            ReservoirThickness = new Phase();
            HcColumnInProspect = new Phase();
            GrossRockVol = new Phase();
            NetGross = new Phase();
            Porosity = new Phase();
            Permeability = new Phase();
            WaterSaturation = new Phase();
            Bg = new Phase();
            Bo = new Phase();
            GorFreeGas = new Phase();
            GorOil = new Phase();
            RecovOilMain = new Phase();
            RecovGasAss = new Phase();
            RecovGasMain = new Phase();
            RecovLiquidAss = new Phase();
        }

        /// <summary>
        /// Unlike the outer Phase, the base case is a single value, and the default is double.NaN
        /// directly rather than NpdProspect's sentinel.
        /// </summary>
        public class Phase
        {
            public double Low { get; set; }
            public double Base { get; set; }
            public double High { get; set; }

            public Phase()
            {
                Low = double.NaN;
                Base = double.NaN;
                High = double.NaN;
            }
        }
    }
}
