/*
 * Enumerates cuttings image kinds: two lighting types and two Speccam types.
 */
namespace Dorvorio.Pres.MapObjects.WellboreData
{
    public enum CuttingsImageType
    {
        WhiteLight,
        UvLight,
        SpeccamCca,
        SpeccamFcc
    }
}
