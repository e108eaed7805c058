/*
 * A plot item for a major element or compound, identified only by its symbol. Its colour is either
 * given directly or blended from constituent trace elements weighted by their counts. Equality and
 * hashing use the symbol alone, so two instances with the same symbol but different colours are
 * equal and share a hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements
{
    public class MajorElement : IEquatable<MajorElement>, IElement
    {
        public string Symbol { get; }
        public string Name => Symbol;
        public Color Color { get; }
        public PlotItemType ItemType => PlotItemType.MajorElement;

        public MajorElement(string symbol, Dictionary<TraceElement, int> elements) : this(symbol, GetColor(elements)) {}
        
        /// <summary>
        /// Weighted average per channel. For example, red (1,0,0) with weight 1 and blue (0,0,1)
        /// with weight 2 give (1/3, 0, 2/3). Alpha comes out as 1 because the three-argument Color
        /// constructor sets it. An empty dictionary or weights summing to 0 give 0/0, which is NaN
        /// in every channel.
        /// </summary>
        private static Color GetColor(Dictionary<TraceElement, int> elements)
        {
            float sum = elements.Values.Sum(), r = 0f, g = 0f, b = 0f;
            foreach (var pair in elements)
            {
                float weight = pair.Value;
                r += pair.Key.Color.r * weight;
                g += pair.Key.Color.g * weight;
                b += pair.Key.Color.b * weight;
            }

            return new Color(r / sum, g / sum, b / sum);
        }
        
        public MajorElement(string symbol, Color color)
        {
            Symbol = symbol;
            Color = color;
        }

        public bool Equals(MajorElement other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;
            
            // Ordinal, case-sensitive comparison, so "SiO2" and "sio2" are different elements.
            return Symbol == other.Symbol;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Requires the exact runtime type, so a derived instance is never equal to a base
            // instance even when the symbols match.
            if (obj.GetType() != GetType())
                return false;

            return Equals((MajorElement) obj);
        }

        public override int GetHashCode()
        {
            // Null symbols hash to 0, which matches Equals treating two null symbols as equal.
            if (Symbol == null)
                return 0;
            
            return Symbol.GetHashCode();
        }
    }
}
