/*
 * Ties a picked RGB color to the content it belongs to; the constructor always sets a color,
 * though the property also allows null.
 */
using System;
using Dorvorio.Shared.Models.Internal.Colors;

namespace Dorvorio.Models.Colors
{
    public class ColorFromColorPicker : IMappedColor
    {
        public Guid ContentId { get; set; }
        public RGB? Color { get; set; }

        public ColorFromColorPicker(Guid contentId, RGB color)
        {
            ContentId = contentId;
            Color = color;
        }
    }
}
