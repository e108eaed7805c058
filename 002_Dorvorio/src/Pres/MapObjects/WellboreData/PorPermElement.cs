using System;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    /// <summary>
    /// One core-analysis measurement that the PorPerm plots show (a porosity or a permeability).
    /// Equality uses the symbol, which is also how plot settings store it.
    /// </summary>
    public class PorPermElement : IPlotItem, IEquatable<PorPermElement>
    {
        /// <summary>Short symbol, stored in the plot settings.</summary>
        public string Symbol { get; }

        /// <summary>Display name.</summary>
        public string Name { get; }

        /// <summary>Colour of the measurement in plots.</summary>
        public Color Color { get; }

        /// <summary>Always PlotItemType.PorPerm.</summary>
        public PlotItemType ItemType => PlotItemType.PorPerm;

        /// <summary>Creates an element.</summary>
        public PorPermElement(string symbol, string name, Color color)
        {
            Symbol = symbol;
            Name = name;
            Color = color;
        }

        public bool Equals(PorPermElement other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Symbol == other.Symbol;
        }

        public override bool Equals(object obj) => obj is PorPermElement other && Equals(other);

        public override int GetHashCode() => Symbol?.GetHashCode() ?? 0;

        public override string ToString() => Name;
    }
}
