/*
 * One field's investment amount for one year.
 */
namespace Dorvorio.Models.NPD.Fields
{
    public interface IFieldInvestment
    {
        string FieldName { get; }
        double Investment { get; }
        int Year { get; }
    }
}
