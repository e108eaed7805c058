// Stand-in for TextMesh Pro (TMPro), written from this project's calls.
using System;

namespace TMPro
{
    /// <summary>Font styles (flags).</summary>
    [Flags]
    public enum FontStyles
    {
        /// <summary>Normal.</summary>
        Normal = 0x0,
        /// <summary>Bold.</summary>
        Bold = 0x1,
        /// <summary>Italic.</summary>
        Italic = 0x2,
        /// <summary>Underline.</summary>
        Underline = 0x4,
        /// <summary>Lower case.</summary>
        LowerCase = 0x8,
        /// <summary>Upper case.</summary>
        UpperCase = 0x10,
        /// <summary>Small caps.</summary>
        SmallCaps = 0x20,
        /// <summary>Strikethrough.</summary>
        Strikethrough = 0x40,
        /// <summary>Superscript.</summary>
        Superscript = 0x80,
        /// <summary>Subscript.</summary>
        Subscript = 0x100,
        /// <summary>Highlight.</summary>
        Highlight = 0x200
    }

    /// <summary>Font weights.</summary>
    public enum FontWeight
    {
        /// <summary>100.</summary>
        Thin = 100,
        /// <summary>200.</summary>
        ExtraLight = 200,
        /// <summary>300.</summary>
        Light = 300,
        /// <summary>400.</summary>
        Regular = 400,
        /// <summary>500.</summary>
        Medium = 500,
        /// <summary>600.</summary>
        SemiBold = 600,
        /// <summary>700.</summary>
        Bold = 700,
        /// <summary>800.</summary>
        Heavy = 800,
        /// <summary>900.</summary>
        Black = 900
    }

    /// <summary>Horizontal part of an alignment.</summary>
    public enum HorizontalAlignmentOptions
    {
        /// <summary>Left.</summary>
        Left = 0x1,
        /// <summary>Center.</summary>
        Center = 0x2,
        /// <summary>Right.</summary>
        Right = 0x4,
        /// <summary>Justified.</summary>
        Justified = 0x8,
        /// <summary>Flush.</summary>
        Flush = 0x10,
        /// <summary>Centred on the geometry.</summary>
        Geometry = 0x20
    }

    /// <summary>Vertical part of an alignment.</summary>
    public enum VerticalAlignmentOptions
    {
        /// <summary>Top.</summary>
        Top = 0x100,
        /// <summary>Middle.</summary>
        Middle = 0x200,
        /// <summary>Bottom.</summary>
        Bottom = 0x400,
        /// <summary>Baseline.</summary>
        Baseline = 0x800,
        /// <summary>Midline.</summary>
        Geometry = 0x1000,
        /// <summary>Capline.</summary>
        Capline = 0x2000
    }

    /// <summary>Text alignment: a horizontal and a vertical part.</summary>
    public enum TextAlignmentOptions
    {
        /// <summary>Top left.</summary>
        TopLeft = HorizontalAlignmentOptions.Left | VerticalAlignmentOptions.Top,
        /// <summary>Top.</summary>
        Top = HorizontalAlignmentOptions.Center | VerticalAlignmentOptions.Top,
        /// <summary>Top right.</summary>
        TopRight = HorizontalAlignmentOptions.Right | VerticalAlignmentOptions.Top,
        /// <summary>Top justified.</summary>
        TopJustified = HorizontalAlignmentOptions.Justified | VerticalAlignmentOptions.Top,
        /// <summary>Top flush.</summary>
        TopFlush = HorizontalAlignmentOptions.Flush | VerticalAlignmentOptions.Top,
        /// <summary>Top, centred on geometry.</summary>
        TopGeoAligned = HorizontalAlignmentOptions.Geometry | VerticalAlignmentOptions.Top,
        /// <summary>Left.</summary>
        Left = HorizontalAlignmentOptions.Left | VerticalAlignmentOptions.Middle,
        /// <summary>Center.</summary>
        Center = HorizontalAlignmentOptions.Center | VerticalAlignmentOptions.Middle,
        /// <summary>Right.</summary>
        Right = HorizontalAlignmentOptions.Right | VerticalAlignmentOptions.Middle,
        /// <summary>Justified.</summary>
        Justified = HorizontalAlignmentOptions.Justified | VerticalAlignmentOptions.Middle,
        /// <summary>Flush.</summary>
        Flush = HorizontalAlignmentOptions.Flush | VerticalAlignmentOptions.Middle,
        /// <summary>Centred on geometry.</summary>
        CenterGeoAligned = HorizontalAlignmentOptions.Geometry | VerticalAlignmentOptions.Middle,
        /// <summary>Bottom left.</summary>
        BottomLeft = HorizontalAlignmentOptions.Left | VerticalAlignmentOptions.Bottom,
        /// <summary>Bottom.</summary>
        Bottom = HorizontalAlignmentOptions.Center | VerticalAlignmentOptions.Bottom,
        /// <summary>Bottom right.</summary>
        BottomRight = HorizontalAlignmentOptions.Right | VerticalAlignmentOptions.Bottom,
        /// <summary>Bottom justified.</summary>
        BottomJustified = HorizontalAlignmentOptions.Justified | VerticalAlignmentOptions.Bottom,
        /// <summary>Bottom flush.</summary>
        BottomFlush = HorizontalAlignmentOptions.Flush | VerticalAlignmentOptions.Bottom,
        /// <summary>Bottom, centred on geometry.</summary>
        BottomGeoAligned = HorizontalAlignmentOptions.Geometry | VerticalAlignmentOptions.Bottom,
        /// <summary>Baseline left.</summary>
        BaselineLeft = HorizontalAlignmentOptions.Left | VerticalAlignmentOptions.Baseline,
        /// <summary>Baseline.</summary>
        Baseline = HorizontalAlignmentOptions.Center | VerticalAlignmentOptions.Baseline,
        /// <summary>Baseline right.</summary>
        BaselineRight = HorizontalAlignmentOptions.Right | VerticalAlignmentOptions.Baseline,
        /// <summary>Midline left.</summary>
        MidlineLeft = HorizontalAlignmentOptions.Left | VerticalAlignmentOptions.Geometry,
        /// <summary>Midline.</summary>
        Midline = HorizontalAlignmentOptions.Center | VerticalAlignmentOptions.Geometry,
        /// <summary>Midline right.</summary>
        MidlineRight = HorizontalAlignmentOptions.Right | VerticalAlignmentOptions.Geometry,
        /// <summary>Midline justified.</summary>
        MidlineJustified = HorizontalAlignmentOptions.Justified | VerticalAlignmentOptions.Geometry,
        /// <summary>Capline left.</summary>
        CaplineLeft = HorizontalAlignmentOptions.Left | VerticalAlignmentOptions.Capline,
        /// <summary>Capline.</summary>
        Capline = HorizontalAlignmentOptions.Center | VerticalAlignmentOptions.Capline,
        /// <summary>Capline right.</summary>
        CaplineRight = HorizontalAlignmentOptions.Right | VerticalAlignmentOptions.Capline,
        /// <summary>Older value, converted.</summary>
        Converted = 0xFFFF
    }

    /// <summary>What happens to text that does not fit.</summary>
    public enum TextOverflowModes
    {
        /// <summary>Drawn outside the rect.</summary>
        Overflow = 0,
        /// <summary>Cut with an ellipsis.</summary>
        Ellipsis = 1,
        /// <summary>Clipped by the rect.</summary>
        Masking = 2,
        /// <summary>Cut off.</summary>
        Truncate = 3,
        /// <summary>Scrolled inside the rect.</summary>
        ScrollRect = 4,
        /// <summary>Split in pages.</summary>
        Page = 5,
        /// <summary>Continued in a linked text.</summary>
        Linked = 6,
        /// <summary>Drawn over what follows (as Overflow).</summary>
        Overlap = 7
    }
}
