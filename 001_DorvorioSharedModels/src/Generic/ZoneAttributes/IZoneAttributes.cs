/*
 * Contract for zone attribute values tied to another content item through IContentReference, with
 * a source and a settable zone case.
 */
using System.Collections.Generic;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Shared.Models.Generic.ZoneAttributes;

public interface IZoneAttributes : IContentReference
{
    string Source { get; }
    string ZoneCase { get; set; }
    List<ZoneAttribute> ZoneAttributeValues { get; }
}
