using System.Collections.Generic;
using Dorvorio.Pres.MapObjects.Tags;

namespace Dorvorio.Pres.Content.DocumentContent
{
    /// <summary>
    /// One map object's row of attribute values for the attribute table, keyed by attribute name.
    /// </summary>
    public class MapObjectRowData
    {
        public readonly IMapObjectIdentifier MapObject;
        public readonly Dictionary<string, object> Data;

        public MapObjectRowData(IMapObjectIdentifier mapObject, Dictionary<string, object> data)
        {
            MapObject = mapObject;
            Data = data;
        }
    }
}
