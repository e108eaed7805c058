/*
 * Links a content id to an optional color; a null Color means none is set.
 */
using System;
using Dorvorio.Shared.Models.Internal.Colors;

namespace Dorvorio.Models.Colors
{
    public interface IMappedColor
    {
        Guid ContentId { get; set; }
        RGB? Color {get;set;}
    }
}
