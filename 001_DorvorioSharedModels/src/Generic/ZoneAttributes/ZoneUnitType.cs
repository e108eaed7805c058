/*
 * Enumerates the units a zone attribute value can carry, with Undefined last.
 */
namespace Dorvorio.Shared.Models.Generic.ZoneAttributes;

public enum ZoneUnitType
{
    Meter,
    Fraction,
    Millidarcy,
    Boolean,
    Description,
    P10,
    P90,
    Undefined
}
