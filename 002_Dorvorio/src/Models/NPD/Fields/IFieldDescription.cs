/*
 * A field's heading and description text; even its dates are strings.
 */
namespace Dorvorio.Models.NPD.Fields
{
    public interface IFieldDescription
    {
        string FieldName { get; }
        string Heading { get; }
        string Description { get; }
        string DateUpdated { get; }
        string DateSynchNpd { get; }
    }
}
