namespace Dorvorio.Shared.Models.API.Content
{
    /// <summary>
    /// The API envelope of the zone attribute items of wells.
    /// </summary>
    public class GetZoneAttributesForContentModel : DorvorioApiResponseEnvelope<ZoneAttributesDto[]>
    {
    }
}
