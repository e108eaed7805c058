/*
 * A settable record of one licence task: the licence it belongs to, the task's name, id, type,
 * category, expiry date and status, any drilled wellbore, licence validity date, activity,
 * operator, and update and sync dates.
 */
using System;

namespace Dorvorio.Models.NPD.Licences
{
    public interface ILicenceTask
    {
        string ProductionLicence { get; set; }
        string TaskName { get; set; }
        int TaskId { get; set; }
        string TaskType { get; set; }
        string Category { get; set; }
        DateTime ExpiryDate { get; set; }
        string TaskStatus { get; set; }
        string WellboreIfDrilled { get; set; }
        DateTime DateLicenceValidTo { get; set; }
        string LicencingActivity { get; set; }
        string OperatorLongName { get; set; }
        DateTime DateUpdated { get; set; }
        DateTime DateSynchedNpd { get; set; }
    }
}
