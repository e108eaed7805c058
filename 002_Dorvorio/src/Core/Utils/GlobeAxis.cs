namespace Dorvorio.Core.Utils
{
    /// <summary>
    /// Which angle of a geographic coordinate a value is.
    /// </summary>
    public enum GlobeAxis
    {
        Latitude,
        Longitude
    }
}
