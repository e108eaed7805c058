using System;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy
{
    /// <summary>
    /// A cuttings lithotype (sandstone, shale, ...) or the bulk of all cuttings. Equality uses
    /// the name.
    /// </summary>
    public class Lithotype : IPlotItem, IEquatable<Lithotype>
    {
        /// <summary>Short symbol.</summary>
        public string Symbol { get; }

        /// <summary>Display name, also the key in the QEMSCAN logs ("Bulk", "Sandstone", ...).</summary>
        public string Name { get; }

        /// <summary>Colour of the lithotype.</summary>
        public Color Color { get; }

        /// <summary>Always PlotItemType.Lithotype.</summary>
        public PlotItemType ItemType => PlotItemType.Lithotype;

        /// <summary>True for the bulk entry, which stands for all cuttings together.</summary>
        public bool IsBulk { get; }

        /// <summary>Creates a lithotype.</summary>
        public Lithotype(string symbol, string name, Color color, bool isBulk = false)
        {
            Symbol = symbol;
            Name = name;
            Color = color;
            IsBulk = isBulk;
        }

        public bool Equals(Lithotype other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Name == other.Name;
        }

        public override bool Equals(object obj) => obj is Lithotype other && Equals(other);

        public override int GetHashCode() => Name?.GetHashCode() ?? 0;

        public override string ToString() => Name;
    }
}
