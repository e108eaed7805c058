/*
 * Enumerates wellbore purposes; Injection, not NotAvailable, is the zero default.
 */
namespace Dorvorio.Pres.MapObjects.Utils
{
    public enum WellborePurpose
    {
        Injection,
        NotAvailable,
        Observation,
        Pilot,
        Production,
        ShallowGas,
        Wildcat
    }
}
