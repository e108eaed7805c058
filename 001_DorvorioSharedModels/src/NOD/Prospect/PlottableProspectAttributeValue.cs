/*
 * Wraps one named prospect attribute for plotting. The value is kept boxed, its runtime type name
 * is recorded, and GetUnitSymbol turns the unit enum into a display label.
 */
namespace Dorvorio.Shared.Models.NOD.Prospect
{
    public class PlottableProspectAttributeValue : Generic.Plotting.IPlottableAttributeValue
    {
        public string AttributeName { get; }

        public string AttributeValueType { get; }

        public object AttributeValue { get; }

        public ProspectUnitType AttributeUnit { get; }
        
        public PlottableProspectAttributeValue(string attributeName, object attributeValue, ProspectUnitType attributeUnit)
        {
            AttributeName = attributeName;
            AttributeValue = attributeValue;
            // GetType needs a non-null value, so a null attributeValue throws here.
            AttributeValueType = attributeValue.GetType().FullName;
            AttributeUnit = attributeUnit;
        }

        public string GetUnitSymbol()
        {
            // The switch has no default arm, so any ProspectUnitType not listed here throws at run
            // time. Boe is shown as mmboe.
            var unitSym = AttributeUnit switch
            {
                ProspectUnitType.Meter => "m",
                ProspectUnitType.Fraction => "fraction",
                ProspectUnitType.Millidarcy => "mD",
                ProspectUnitType.MillSm3 => "Mill Sm3",
                ProspectUnitType.BillSm3 => "Bill Sm3",
                ProspectUnitType.Bar => "Bar",
                ProspectUnitType.DegreeCelsius => "degrees C",
                ProspectUnitType.Km2 => "Km2",
                ProspectUnitType.BillM3 => "Bill m3",
                ProspectUnitType.Rm3Sm3 => "Rm3/Sm3",
                ProspectUnitType.Sm3Rm3 => "Sm3/Rm3",
                ProspectUnitType.Sm3Sm3 => "Sm3/Sm3",
                ProspectUnitType.Boe => "mmboe"
            };

            return unitSym;
        }
    }
}
