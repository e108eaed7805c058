using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Colours by depth interval, in table order (e.g. the bands of a depth measure stick).
    /// </summary>
    public class ColorTable
    {
        /// <summary>One depth interval and its colour.</summary>
        public class Entry
        {
            public IntRange DepthRange { get; }
            public Color Color { get; }

            public Entry(IntRange depthRange, Color color)
            {
                DepthRange = depthRange;
                Color = color;
            }
        }

        public Entry[] Entries { get; }

        /// <summary>The entries' colours, in table order.</summary>
        public Color[] Colors => Entries.Select(e => e.Color).ToArray();

        public ColorTable(IEnumerable<Entry> entries)
        {
            Entries = entries.ToArray();
        }
    }

    /// <summary>
    /// Texture coordinates into a one-row texture holding a colour table's colours left to right,
    /// one texel each: colour i of n sits at u = (i + 0.5) / n, v = 0.5.
    /// </summary>
    public class ColorTableUvs
    {
        private readonly int _colorCount;

        public ColorTableUvs(ColorTable colorTable)
        {
            _colorCount = colorTable.Colors.Length;
        }

        public Vector2[] ForColorIndexes(int[] colorIndexes)
        {
            return colorIndexes
                .Select(i => new Vector2((i + 0.5f) / Mathf.Max(1, _colorCount), 0.5f))
                .ToArray();
        }
    }
}
