/*
 * Holds one licence work task with its status, dates, operator and any drilled wellbore. Every
 * property is settable; one constructor fills them all and the other leaves them at their
 * defaults.
 */
using System;

namespace Dorvorio.Models.NPD.Licences
{
    /// <summary>
    /// A work task that a licence must carry out, such as a well to drill.
    /// </summary>
    public class LicenceTask : ILicenceTask
    {
        public string ProductionLicence { get; set; }
        public string TaskName { get; set; }
        /// <summary>
        /// In a task built with the empty constructor, TaskId is 0, the strings are null and the
        /// dates hold their DateTime default.
        /// </summary>
        public int TaskId { get; set; }
        public string TaskType { get; set; }
        public string Category { get; set; }
        public DateTime ExpiryDate { get; set; }
        public string TaskStatus { get; set; }
        public string WellboreIfDrilled { get; set; }
        public DateTime DateLicenceValidTo { get; set; }
        public string LicencingActivity { get; set; }
        public string OperatorLongName { get; set; }
        public DateTime DateUpdated { get; set; }
        /// <summary>
        /// The four dates are stored independently; nothing here orders them or checks one against
        /// another.
        /// </summary>
        public DateTime DateSynchedNpd { get; set; }

        /// <summary>
        /// An empty task, used as the "not found" value.
        /// </summary>
        public LicenceTask()
        {
        }

        /// <summary>
        /// Parameters follow the property order. Strings and dates sit side by side, so swapping
        /// two arguments of the same type compiles without error.
        /// </summary>
        public LicenceTask(string productionLicence, string taskName, int taskId, string taskType, string category,
            DateTime expiryDate, string taskStatus, string wellboreIfDrilled, DateTime dateLicenceValidTo,
            string licencingActivity, string operatorLongName, DateTime dateUpdated, DateTime dateSynchedNpd)
        {
            ProductionLicence = productionLicence;
            TaskName = taskName;
            TaskId = taskId;
            TaskType = taskType;
            Category = category;
            ExpiryDate = expiryDate;
            TaskStatus = taskStatus;
            WellboreIfDrilled = wellboreIfDrilled;
            DateLicenceValidTo = dateLicenceValidTo;
            LicencingActivity = licencingActivity;
            OperatorLongName = operatorLongName;
            DateUpdated = dateUpdated;
            DateSynchedNpd = dateSynchedNpd;
        }
    }
}
