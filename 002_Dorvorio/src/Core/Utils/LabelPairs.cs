using System.Globalization;
using UnityEngine;

namespace Dorvorio.Core.Utils
{
    /// <summary>
    /// The kinds of label row a tooltip, dropdown or table cell shows.
    /// </summary>
    public enum LabelPairType
    {
        Label,
        Icon,
        Color,
        MapObject,
        Content,
        Group,
        Separator
    }

    /// <summary>
    /// A label row: a text with, depending on its type, an icon, a colour swatch, a value or
    /// nested rows.
    /// </summary>
    public interface ILabelPair
    {
        /// <summary>The text.</summary>
        string Label { get; }

        /// <summary>The kind of row.</summary>
        LabelPairType Type { get; }

        /// <summary>True when the row has nothing to show.</summary>
        bool IsEmpty();
    }

    /// <summary>
    /// A plain text label.
    /// </summary>
    public class SingleLabel : ILabelPair
    {
        /// <inheritdoc />
        public string Label { get; }

        /// <inheritdoc />
        public virtual LabelPairType Type => LabelPairType.Label;

        /// <summary>A label with the given text.</summary>
        public SingleLabel(string label)
        {
            Label = label ?? string.Empty;
        }

        /// <inheritdoc />
        public virtual bool IsEmpty() => string.IsNullOrWhiteSpace(Label);

        /// <inheritdoc />
        public override string ToString() => Label;
    }

    /// <summary>
    /// A text with an optional icon.
    /// </summary>
    public class IconLabelPair : SingleLabel
    {
        /// <summary>The icon; null for none.</summary>
        public Sprite Icon { get; }

        /// <inheritdoc />
        public override LabelPairType Type => Icon != null ? LabelPairType.Icon : LabelPairType.Label;

        /// <summary>A label with the given text and icon.</summary>
        public IconLabelPair(string label, Sprite icon = null) : base(label)
        {
            Icon = icon;
        }

        /// <inheritdoc />
        public override bool IsEmpty() => base.IsEmpty() && Icon == null;
    }

    /// <summary>
    /// A text with a colour swatch (legends, companies).
    /// </summary>
    public class ColorLabelPair : SingleLabel
    {
        /// <summary>The colour of the swatch.</summary>
        public Color Color { get; }

        /// <inheritdoc />
        public override LabelPairType Type => LabelPairType.Color;

        /// <summary>A label with the given text and colour.</summary>
        public ColorLabelPair(string label, Color color) : base(label)
        {
            Color = color;
        }

        /// <summary>
        /// Equal to a pair of the same text and colour: legends and lists find their items by a
        /// pair built anew (a saved selection, the summary item).
        /// </summary>
        public override bool Equals(object obj) => obj is ColorLabelPair other && other.Label == Label && other.Color.Equals(Color);

        /// <inheritdoc />
        public override int GetHashCode() => Label.GetHashCode();
    }

    /// <summary>
    /// A label and a value shown beside it (name: value rows).
    /// </summary>
    public class LabelContentPair : ILabelPair
    {
        /// <summary>The label part, which may carry an icon or colour.</summary>
        public ILabelPair LabelPair { get; }

        /// <inheritdoc />
        public string Label => LabelPair.Label;

        /// <summary>The value shown beside the label.</summary>
        public string Content { get; }

        /// <summary>The value as a number when it was given as one (sums of tooltip rows), else null.</summary>
        public float? ContentFloat { get; }

        /// <inheritdoc />
        public LabelPairType Type => LabelPairType.Content;

        /// <summary>A row from a label pair and a value (numbers in the current culture).</summary>
        public LabelContentPair(ILabelPair label, object content)
        {
            LabelPair = label ?? new SingleLabel(string.Empty);
            ContentFloat = content switch
            {
                float f => f,
                double d => (float)d,
                int i => i,
                _ => null
            };
            Content = content switch
            {
                null => string.Empty,
                string s => s,
                float f => f.ToString(CultureInfo.CurrentCulture),
                double d => d.ToString(CultureInfo.CurrentCulture),
                _ => content.ToString()
            };
        }

        /// <summary>A row from a label pair and a value already written as text, keeping its number.</summary>
        public LabelContentPair(ILabelPair label, string content, float? contentFloat)
        {
            LabelPair = label ?? new SingleLabel(string.Empty);
            Content = content ?? string.Empty;
            ContentFloat = contentFloat;
        }

        /// <summary>A row from a text label and a value.</summary>
        public LabelContentPair(string label, object content) : this(new SingleLabel(label), content)
        {
        }

        /// <inheritdoc />
        public bool IsEmpty() => LabelPair.IsEmpty() && string.IsNullOrWhiteSpace(Content);

        /// <inheritdoc />
        public override string ToString() => $"{Label} {Content}";
    }

    /// <summary>
    /// A group of rows shown indented under the previous row.
    /// </summary>
    public class LabelGroup : ILabelPair
    {
        /// <summary>The rows of the group.</summary>
        public ILabelPair[] Items { get; }

        /// <inheritdoc />
        public string Label => string.Empty;

        /// <inheritdoc />
        public LabelPairType Type => LabelPairType.Group;

        /// <summary>A group of the given rows.</summary>
        public LabelGroup(ILabelPair[] items)
        {
            Items = items ?? new ILabelPair[0];
        }

        /// <inheritdoc />
        public bool IsEmpty()
        {
            foreach (var item in Items)
            {
                if (item != null && !item.IsEmpty())
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// A separator line between rows.
    /// </summary>
    public class Separator : ILabelPair
    {
        /// <summary>A separator line.</summary>
        public static Separator Line => new Separator();

        /// <summary>A blank gap between rows.</summary>
        public static Separator Space => new Separator { IsSpace = true };

        /// <summary>True for a blank gap instead of a line.</summary>
        public bool IsSpace { get; private set; }

        /// <inheritdoc />
        public string Label => string.Empty;

        /// <inheritdoc />
        public LabelPairType Type => LabelPairType.Separator;

        /// <inheritdoc />
        public bool IsEmpty() => true;
    }
}
