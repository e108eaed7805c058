using Dorvorio.Shared.Models.Generic.Plotting;

namespace Dorvorio.Shared.Models.Generic.ZoneAttributes
{
    /// <summary>
    /// A named zone value with its unit, for plots and filters.
    /// </summary>
    public class PlottableZoneAttributeValue : IPlottableAttributeValue
    {
        public string AttributeName { get; }
        public string AttributeValueType { get; }
        public object AttributeValue { get; }
        public ZoneUnitType AttributeUnit { get; }

        /// <summary>
        /// A null value gives an empty value type.
        /// </summary>
        public PlottableZoneAttributeValue(string attributeName, object attributeValue, ZoneUnitType attributeUnit)
        {
            AttributeName = attributeName;
            AttributeValue = attributeValue;
            AttributeValueType = attributeValue?.GetType().FullName ?? string.Empty;
            AttributeUnit = attributeUnit;
        }

        /// <summary>
        /// The short label shown next to a plotted value; empty for units without one.
        /// </summary>
        public string GetUnitSymbol()
        {
            return AttributeUnit switch
            {
                ZoneUnitType.Meter => "m",
                ZoneUnitType.Fraction => "fraction",
                ZoneUnitType.Millidarcy => "mD",
                _ => string.Empty
            };
        }
    }
}
