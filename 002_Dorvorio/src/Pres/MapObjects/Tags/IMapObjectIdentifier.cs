/*
 * Identifies a map object by content id, content type, data type and name, holds a MapObject
 * reference that TryRefreshReference renews with a success flag, and compares and sorts against
 * other identifiers.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.Tags
{
    public interface IMapObjectIdentifier : IContentReference, IComparer<IMapObjectIdentifier>, IComparable<IMapObjectIdentifier>
    {
        Guid ContentId { get; }
        string ContentType { get; }
        DataType DataType { get; }
        string NameRef { get; }
        Sprite Sprite { get; }
        MapObject Reference { get; }

        bool TryRefreshReference();
    }
}
