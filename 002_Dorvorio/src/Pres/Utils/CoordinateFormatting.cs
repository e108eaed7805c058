namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// How coordinates are written: decimal degrees, degrees and decimal minutes, degrees minutes seconds, or UTM. The first three match the format dropdown order.
    /// </summary>
    public enum CoordinateFormatting
    {
        DD,
        DDM,
        DMS,
        UTM
    }
}
