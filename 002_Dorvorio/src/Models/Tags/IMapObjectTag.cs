using System;
using System.Collections.Generic;
using Dorvorio.Pres.MapObjects.Tags;
using UnityEngine;

namespace Dorvorio.Models.Tags
{
    /// <summary>
    /// A map tag with id, name, description, icon id, Unity color and the map objects it tags.
    /// </summary>
    public interface IMapObjectTag
    {
        Guid Id { get; }
        string Name { get; }
        string Description { get; }
        int IconId { get; }
        Color Color { get; }
        IEnumerable<MapObjectIdentifier> TaggedMapObjects { get; }
    }
}
