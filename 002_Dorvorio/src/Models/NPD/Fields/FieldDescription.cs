namespace Dorvorio.Models.NPD.Fields
{
    /// <summary>
    /// One headed section of a field's description; dates are kept as read.
    /// </summary>
    public class FieldDescription : IFieldDescription
    {
        public string FieldName { get; }
        public string Heading { get; }
        public string Description { get; }
        public string DateUpdated { get; }
        public string DateSynchNpd { get; }

        public FieldDescription(string fieldName, string heading, string description, string dateUpdated,
            string dateSynchNpd)
        {
            FieldName = fieldName;
            Heading = heading;
            Description = description;
            DateUpdated = dateUpdated;
            DateSynchNpd = dateSynchNpd;
        }
    }
}
