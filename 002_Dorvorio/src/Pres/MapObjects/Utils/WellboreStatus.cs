/*
 * Enumerates wellbore statuses; NotSet is last, so default(WellboreStatus) is Closed rather than
 * NotSet.
 */
namespace Dorvorio.Pres.MapObjects.Utils
{
    public enum WellboreStatus
    {
        Closed,
        Drilling,
        Junked,
        OnlineOperational,
        PAndA,
        Plugged,
        Predrilled,
        Suspended,
        WillNeverBeDrilled,
        NotSet
    }
}
