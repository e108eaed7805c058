/*
 * Describes a point shown as a sprite at a 3D position.
 */
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.GeoJson.Models
{
    public interface IPointModel
    {
        Sprite Sprite { get; }
        float IconSizeReference { get; }
        Vector3 Position { get; }
    }
}
