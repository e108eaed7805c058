/*
 * Enumerates wellbore types; Exploration is the zero default value.
 */
namespace Dorvorio.Pres.MapObjects.Utils
{
    public enum WellboreType
    {
        Exploration,
        Development,
        Other,
        Unclassified
    }
}
