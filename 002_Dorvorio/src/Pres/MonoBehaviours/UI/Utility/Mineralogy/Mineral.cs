using System;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy
{
    /// <summary>
    /// One mineral of the catalogue in Mineralogy: symbol, display name and colour. Equality uses
    /// the name and whether it is a group, because symbols repeat in the catalogue and a group
    /// carries the name of its leading mineral.
    /// </summary>
    public class Mineral : IPlotItem, IEquatable<Mineral>
    {
        /// <summary>Short symbol, e.g. "Qz"; may be blank or shared by several minerals.</summary>
        public string Symbol { get; }

        /// <summary>Display name, e.g. "Quartz".</summary>
        public string Name { get; }

        /// <summary>Colour of the mineral in plots and inputs.</summary>
        public Color Color { get; }

        /// <summary>Always PlotItemType.Mineral.</summary>
        public PlotItemType ItemType => PlotItemType.Mineral;

        /// <summary>True for a MineralGroup.</summary>
        public virtual bool IsGroup => false;

        /// <summary>The group this mineral was built into, or null for a top-level mineral.</summary>
        public MineralGroup Parent { get; internal set; }

        /// <summary>Creates a mineral from its symbol, name and colour.</summary>
        public Mineral(string symbol, string name, Color color)
        {
            Symbol = symbol ?? string.Empty;
            Name = name ?? string.Empty;
            Color = color;
        }

        /// <summary>
        /// The name shortened to at most maxLength characters, for labels too small for the full
        /// name.
        /// </summary>
        public string GetShortName(int maxLength) => GetShortName(Name, maxLength);

        /// <summary>
        /// Shortens a display name: the first word when the name has several, cut to maxLength
        /// characters.
        /// </summary>
        public static string GetShortName(string name, int maxLength = 10)
        {
            if (string.IsNullOrEmpty(name))
                return string.Empty;

            var trimmed = name.Trim();
            if (trimmed.Length <= maxLength)
                return trimmed;

            var firstWord = trimmed.Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries)[0];
            return firstWord.Length <= maxLength ? firstWord : firstWord.Substring(0, maxLength);
        }

        /// <summary>Same name and same kind (mineral or group).</summary>
        public bool Equals(Mineral other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return IsGroup == other.IsGroup && Name == other.Name;
        }

        public override bool Equals(object obj) => obj is Mineral other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Name, IsGroup);

        public override string ToString() => Name;
    }
}
