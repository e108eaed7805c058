/*
 * Enumerates the units prospect values are stated in, including lengths, volumes, area,
 * temperature, pressure and ratios.
 */
namespace Dorvorio.Shared.Models.NOD.Prospect;

public enum ProspectUnitType
{
    Meter,
    Fraction,
    Millidarcy,
    MillSm3,
    BillSm3,
    BillM3,
    Km2,
    DegreeCelsius,
    Bar,
    Rm3Sm3,
    Sm3Rm3,
    Sm3Sm3,
    Boe
}
