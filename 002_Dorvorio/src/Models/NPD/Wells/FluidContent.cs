/*
 * Fluid kinds; WATER is the first member, so it is the default value.
 */
namespace Dorvorio.Models.NPD.Wells
{
    public enum FluidContent
    {
        WATER,
        CUTTINGS,
        NOT_AVAILABLE,
        OIL,
        GAS_CONDENSATE,
        OIL_GAS,
        CO2,
        GAS,
        WATER_GAS,
        NOT_APPLICABLE
    }
}
