/*
 * A navigation tag for one map object. It takes its name from the object, uses a grouping chosen
 * by the caller, and reads the object's world bounds once at construction for later zooming.
 */
using Dorvorio.Pres.MapObjects;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search
{
    public class MapObjectSearchTag : NavigationTag
    {
        public override TagGrouping TagGrouping { get; }

        protected override Rect BoundingBox { get; }

        public MapObjectSearchTag(MapObject obj, TagGrouping grouping) : base(obj.Name)
        {
            TagGrouping = grouping;
            BoundingBox = obj.BoundingBox.BoundsWorld;
        }
    }
}
