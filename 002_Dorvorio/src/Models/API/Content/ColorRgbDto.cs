using Dorvorio.Shared.Models.API;
using Dorvorio.Shared.Models.Internal.Colors;

namespace Dorvorio.Models.API.Content
{
    /// <summary>
    /// A named colour of a colour set (Type, e.g. "Geologic timescale" or "BELNEZA Facies"), as the
    /// API stores ColorRGB content.
    /// </summary>
    public class ColorRgbDto
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public RGB Color { get; set; }
    }

    /// <summary>
    /// The API envelope of a search for ColorRGB content.
    /// </summary>
    public class GetColorRgbsModelDto : DorvorioApiResponseEnvelope<ColorRgbDto[]>
    {
    }
}
