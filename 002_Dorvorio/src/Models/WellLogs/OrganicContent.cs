using System;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using UnityEngine;

namespace Dorvorio.Models.WellLogs
{
    /// <summary>
    /// The one item a TOC log plots: its total organic carbon column. Equality is by symbol.
    /// </summary>
    public class OrganicContent : IPlotItem, IEquatable<OrganicContent>
    {
        /// <summary>The column of the TOC log.</summary>
        public string Symbol { get; } = "TOC";
        /// <summary>The name shown for the item.</summary>
        public string Name { get; } = "Total organic carbon";
        /// <summary>Dark brown.</summary>
        public Color Color { get; } = new Color(0.36f, 0.25f, 0.2f);
        /// <summary>Always Organic.</summary>
        public PlotItemType ItemType { get; } = PlotItemType.Organic;

        private OrganicContent() { }

        /// <summary>The organic content item of a TOC log.</summary>
        public static IPlotItem Nuts { get; } = new OrganicContent();

        /// <summary>Every organic item: Nuts alone.</summary>
        public static IPlotItem[] All => new[] { Nuts };

        public bool Equals(OrganicContent other) => other is not null && Symbol == other.Symbol;

        public override bool Equals(object obj) => obj is OrganicContent other && Equals(other);

        public override int GetHashCode() => Symbol.GetHashCode();
    }
}
