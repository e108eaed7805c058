using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// A colour with a name, as shown in colour legends.
    /// </summary>
    public interface INamedColor
    {
        /// <summary>The name (attribute value) the colour stands for.</summary>
        string Name { get; }

        /// <summary>The colour.</summary>
        Color Color { get; }
    }

    /// <summary>
    /// A colour legend entry: a name, its colour and, for striped entries, all stripe colours.
    /// </summary>
    public class NamedColor : INamedColor
    {
        /// <inheritdoc />
        public string Name { get; set; }

        /// <inheritdoc />
        public Color Color { get; set; }

        /// <summary>
        /// The stripe colours; a plain entry holds just its colour.
        /// </summary>
        public Color[] StrippedColor { get; set; }

        /// <summary>
        /// An entry with one plain colour.
        /// </summary>
        public NamedColor(string name, Color color)
        {
            Name = name;
            Color = color;
            StrippedColor = new[] { color };
        }
    }
}
