namespace Dorvorio.Pres.MonoBehaviours.Map.MapTools
{
    /// <summary>
    /// Map measuring tool kind; this enum is separate from Input.Tools.ToolType.
    /// </summary>
    public enum ToolType
    {
        Polygon,
        LinearRuler,
        RadiusRuler,

        /// <summary>
        /// Map pins (which the tools list skips).
        /// </summary>
        Tag,
    }
}
