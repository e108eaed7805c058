namespace Dorvorio.Shared.Models.Surfaces
{
    /// <summary>
    /// The "result" of a surface content request: the id of the surface's stored item. The
    /// lowercase name matches the JSON key.
    /// </summary>
    public class SurfaceResult
    {
        public string id { get; set; }
    }
}
