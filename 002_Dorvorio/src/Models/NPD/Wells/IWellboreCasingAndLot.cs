/*
 * A settable casing and test record for one wellbore; diameters are strings while depths and mud
 * density are doubles. CasingType is a string here, not the CasingType enum, so mapping one to the
 * other needs a conversion.
 */
using System;

namespace Dorvorio.Models.NPD.Wells
{
    public interface IWellboreCasingAndLot
    {
        string WellboreName { get; set; }
        string CasingType { get; set; }
        string CasingDiameter { get; set; }
        double CasingDepth { get; set; }
        string HoleDiameter { get; set; }
        double HoleDepth { get; set; }
        double LotMudDensity { get; set; }
        string FormationTestType { get; set; }
        int NpdIdWellbore { get; set; }
        DateTime DateUpdated { get; set; }
        DateTime DatesyncNpd { get; set; }
    }

}
