/*
 * Base map object drawn as a single icon at its bounding-box centre, with a hit test based on
 * distance.
 */
using Dorvorio.Pres.Layers;
using GeoJSON.Net.Feature;
using Mapbox.Unity.Utilities;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.GeoJson.Models
{
    public abstract class AbstractPointMapObject: MapObject, IPointModel
    {
        public override abstract Sprite Sprite { get; }
        public Vector3 Position => BoundingBox.CenterWorld;
        public virtual float IconSizeReference { get; } = 1f;

        protected AbstractPointMapObject(Feature f, SubLayer layer) : base(f, layer)
        {
        }

        /// <summary>
        /// Counts a hit within pointSize * 32 of the centre, which is reduced to 2D with
        /// ToVector2xz; for example, pointSize 0.5 gives a radius of 16.
        /// </summary>
        public override bool IntersectsGeo(Vector2 worldPosition, float pointSize) =>
            Vector2.Distance(BoundingBox.CenterWorld.ToVector2xz(), worldPosition) <= pointSize * 32f;
    }
}
