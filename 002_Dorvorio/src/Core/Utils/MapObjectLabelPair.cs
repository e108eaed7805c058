using Dorvorio.Pres.MapObjects.Tags;

namespace Dorvorio.Core.Utils
{
    /// <summary>
    /// A row naming a map object (an asset in a tooltip or a table cell); the map object it names
    /// gives the row its hover highlight.
    /// </summary>
    public class MapObjectLabelPair : ILabelPair
    {
        /// <summary>The map object named.</summary>
        public MapObjectIdentifier MapObject { get; }

        /// <inheritdoc />
        public string Label => MapObject?.NameRef ?? string.Empty;

        /// <inheritdoc />
        public LabelPairType Type => LabelPairType.MapObject;

        /// <summary>A row naming the map object.</summary>
        public MapObjectLabelPair(MapObjectIdentifier mapObject)
        {
            MapObject = mapObject;
        }

        /// <inheritdoc />
        public bool IsEmpty() => string.IsNullOrWhiteSpace(Label);

        /// <inheritdoc />
        public override string ToString() => Label;
    }
}
