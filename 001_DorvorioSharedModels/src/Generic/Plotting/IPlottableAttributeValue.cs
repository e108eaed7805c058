/*
 * Contract for a named, typed attribute value that can report its unit symbol for plotting.
 */
namespace Dorvorio.Shared.Models.Generic.Plotting;

public interface IPlottableAttributeValue
{
    string AttributeName { get; }
    string AttributeValueType { get; }

    object AttributeValue { get; }

    string GetUnitSymbol();
}
