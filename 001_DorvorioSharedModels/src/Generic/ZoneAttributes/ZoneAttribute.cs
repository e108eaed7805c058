using System.Collections.Generic;

namespace Dorvorio.Shared.Models.Generic.ZoneAttributes
{
    /// <summary>
    /// One zone of a well or prospect: its name, top and bottom depth, and its values.
    /// </summary>
    public class ZoneAttribute
    {
        public string ZoneName { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }
        public List<PlottableZoneAttributeValue> FilterableValues { get; set; } = new List<PlottableZoneAttributeValue>();
    }
}
