/*
 * An immutable periodic-table entry used both as a selectable table element and as a plottable
 * item. Two entries count as the same element whenever their atomic numbers match.
 */
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils
{
    public class TraceElement : System.IEquatable<TraceElement>, IElement, IPlotItem
    {
        public int Number { get; }
        public string Symbol { get; }
        public string Name { get; }
        public Block Block { get; }
        public int Period { get; }
        public int Group { get; }
        public Category Category { get; }
        public Color Color { get; }
        public PlotItemType ItemType { get; }
        /// <summary>
        /// A group of 0 or less means the element has no group, which the details panel shows as
        /// "none".
        /// </summary>
        public bool HasGroup => Group > 0;

        internal TraceElement(int number, string symbol, string name, float mass, int group, int period, Category category, Block block, Color cpkColor)
            : this(number, symbol, name, group, period, category, block, cpkColor)
        { }
        internal TraceElement(int number, string symbol, string name, int group, int period, Category category, Block block, Color cpkColor)
        {
            Number = number;
            Symbol = symbol;
            Name = name;
            Group = group;
            Period = period;
            Block = block;
            Category = category;
            Color = cpkColor;
        }
        
        /// <summary>
        /// Only Number is compared, so two instances with the same number but different names are
        /// equal; Dictionary lookups and LINQ Except in the selection input depend on this.
        /// </summary>
        public bool Equals(TraceElement other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Number == other.Number;
        }
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The runtime type must match exactly, so an instance of a derived type is never equal
            // to a base instance.
            if (obj.GetType() != GetType())
                return false;
            return Equals((TraceElement)obj);
        }
        /// <summary>
        /// The hash is the atomic number, which keeps it consistent with Equals.
        /// </summary>
        public override int GetHashCode() => Number;
        /// <summary>
        /// For example, this gives "Fe: Iron".
        /// </summary>
        public override string ToString() => $"{Symbol}: {Name}";
    }
}
