/*
 * A value type that pairs a sub-layer with its data source. Two items are equal when both parts
 * are equal. GetHashCode combines the same two parts, so equal items hash equally in dictionaries
 * and sets.
 */
using System;
using Dorvorio.Core.DataLayer;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Layers
{
    public class SubLayerItem : IEquatable<SubLayerItem>
    {
        public readonly IEditableDataSource DataSource;
        public readonly IEditableSublayer Layer;

        public SubLayerItem(IEditableSublayer layer, IEditableDataSource dataSource)
        {
            Layer = layer;
            DataSource = dataSource;
        }

        public bool Equals(SubLayerItem other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return Equals(DataSource, other.DataSource) && Equals(Layer, other.Layer);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Exact type matching means an instance of a derived type is never equal to a base
            // instance.
            if (obj.GetType() != GetType())
                return false;

            return Equals((SubLayerItem) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each null part counts as 0. The source hash is multiplied by 397 and combined
                // with the layer hash by XOR. Unchecked lets the multiplication wrap around
                // instead of throwing on overflow.
                return ((DataSource != null ? DataSource.GetHashCode() : 0) * 397) ^
                       (Layer != null ? Layer.GetHashCode() : 0);
            }
        }
    }
}
