/*
 * Enumerates the kinds of well data the program distinguishes.
 */
namespace Dorvorio.Shared.Models.Internal.DataManagement
{
    public enum WellData
    {
        Wellpath,
        Welltop,
        Cpi,
        Cuttings
    }
}
