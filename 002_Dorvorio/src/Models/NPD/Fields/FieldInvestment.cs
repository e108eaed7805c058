namespace Dorvorio.Models.NPD.Fields
{
    /// <summary>
    /// Investment in one field in one year.
    /// </summary>
    public class FieldInvestment : IFieldInvestment
    {
        public string FieldName { get; }
        public double Investment { get; }
        public int Year { get; }

        public FieldInvestment(string fieldName, double investment, int year)
        {
            FieldName = fieldName;
            Investment = investment;
            Year = year;
        }
    }
}
