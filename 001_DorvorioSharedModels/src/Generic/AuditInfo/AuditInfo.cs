using System;

namespace Dorvorio.Shared.Models.Generic.AuditInfo
{
    /// <summary>
    /// Who created an item and when, and who changed it last and when.
    /// </summary>
    public class AuditInfo
    {
        /// <summary>
        /// An audit with no names and all dates at DateTime.MinValue; a new instance each time, so
        /// marking one as modified leaves the others alone.
        /// </summary>
        public static AuditInfo Empty => new AuditInfo(string.Empty, DateTime.MinValue, DateTime.MinValue, string.Empty);

        public string CreatedBy { get; }
        public DateTime DateCreated { get; }
        public DateTime DateUpdated { get; private set; }
        public string LastUpdatedBy { get; private set; }

        /// <summary>
        /// A new audit: the creator is also the last to update it, at the same time.
        /// </summary>
        public AuditInfo(string createdBy, DateTime dateCreated) : this(createdBy, dateCreated, dateCreated, createdBy)
        {
        }

        [Newtonsoft.Json.JsonConstructor]
        public AuditInfo(string createdBy, DateTime dateCreated, DateTime dateUpdated, string lastUpdatedBy)
        {
            CreatedBy = createdBy;
            DateCreated = dateCreated;
            DateUpdated = dateUpdated;
            LastUpdatedBy = lastUpdatedBy;
        }

        /// <summary>
        /// Sets the update time to now; the last editor stays as it was.
        /// </summary>
        public void MarkModified()
        {
            DateUpdated = DateTime.Now;
        }

        /// <summary>
        /// Sets the update time to now and the last editor to the given user.
        /// </summary>
        public void MarkModified(string modifiedBy)
        {
            MarkModified();
            LastUpdatedBy = modifiedBy;
        }

        public override string ToString()
        {
            return $"Created by {CreatedBy} {DateCreated:g}, last updated by {LastUpdatedBy} {DateUpdated:g}";
        }
    }
}
