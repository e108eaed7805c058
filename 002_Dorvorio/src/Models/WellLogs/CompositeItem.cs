/*
 * A named, colored plot item with a short symbol. Equality and hashing use only Name, so two items
 * with the same name match even when their symbol or color differ. Equals(object) also requires
 * the exact same runtime type.
 */
using System;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using UnityEngine;

namespace Dorvorio.Models.WellLogs
{
	public class CompositeItem : IPlotItem, IEquatable<CompositeItem>
	{
		public string Symbol { get; }
		public string Name { get; }
		public Color Color { get; }
		public PlotItemType ItemType => PlotItemType.Composite;
		public virtual CompositeType CompositeType => CompositeType.Single;

		internal CompositeItem(string name, Color color) : this(name, name, color)
		{ }

		internal CompositeItem(string name, string symbol, Color color)
		{
			Name = name;
			Symbol = symbol;
			Color = color;
		}

		public bool Equals(CompositeItem other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			return Name == other.Name;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Because of this type check, a ComboCompositeItem never equals a plain CompositeItem
			// of the same name through Equals(object), while Equals(CompositeItem) would call them
			// equal.
			if (obj.GetType() != this.GetType()) return false;
			return Equals((CompositeItem) obj);
		}

		public override int GetHashCode()
		{
			return Name != null ? Name.GetHashCode() : 0;
		}
	}
}
