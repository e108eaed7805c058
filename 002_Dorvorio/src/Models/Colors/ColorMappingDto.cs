using System;
using System.Collections.Generic;
using Dorvorio.Shared.Models.Internal.Colors;

namespace Dorvorio.Models.Colors
{
    /// <summary>
    /// A stored colour mapping (ColorMap content): the colours given to the values of one
    /// attribute of one data type.
    /// </summary>
    public class ColorMappingDto
    {
        public Guid ContentId { get; set; }
        public string Name { get; set; }
        public string DataType { get; set; }
        public string DataAttributeName { get; set; }
        /// <summary>The colour of each attribute value.</summary>
        public Dictionary<string, MappedColorDto> MappedValues { get; set; } = new Dictionary<string, MappedColorDto>();
    }

    /// <summary>
    /// One mapped colour: a library colour (by content id, no Color) or a colour picked by the
    /// user (Color set).
    /// </summary>
    public class MappedColorDto
    {
        public Guid ContentId { get; set; }
        public RGB? Color { get; set; }
    }
}
