/*
 * Pairs an overall tag visibility mode with per-tag modes; None is the zero default.
 */
using System.Collections.Generic;

namespace Dorvorio.Pres.MapObjects.Tags
{
    public enum TagVisibilityControlType
    {
        None,
        ExclusivelyVisible,
        Hidden
    }
    
    public struct TagVisibilitySettings
    {
        public TagVisibilityControlType VisibilityType;
        /// <summary>
        /// A default-constructed struct leaves this dictionary null.
        /// </summary>
        public Dictionary<MapObjectTag, TagVisibilityControlType> VisibilitySettingsByTag;
    }
}
