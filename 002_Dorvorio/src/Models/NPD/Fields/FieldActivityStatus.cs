using System;

namespace Dorvorio.Models.NPD.Fields
{
    /// <summary>
    /// One dated status period of a field.
    /// </summary>
    public class FieldActivityStatus : IFieldActivityStatus
    {
        public string FieldName { get; }
        public DateTime FromDate { get; }
        public DateTime ToDate { get; }
        public string Status { get; }
        public DateTime DateUpdated { get; }
        public DateTime DateSyncedNpd { get; }

        public FieldActivityStatus(string fieldName, DateTime fromDate, DateTime toDate, string status,
            DateTime dateUpdated, DateTime dateSyncedNpd)
        {
            FieldName = fieldName;
            FromDate = fromDate;
            ToDate = toDate;
            Status = status;
            DateUpdated = dateUpdated;
            DateSyncedNpd = dateSyncedNpd;
        }

        /// <summary>
        /// Orders periods by start date, then by end date, so the latest period ranks highest.
        /// </summary>
        public int CompareTo(IFieldActivityStatus other)
        {
            if (other == null)
            {
                return 1;
            }
            int byFrom = FromDate.CompareTo(other.FromDate);
            return byFrom != 0 ? byFrom : ToDate.CompareTo(other.ToDate);
        }
    }
}
