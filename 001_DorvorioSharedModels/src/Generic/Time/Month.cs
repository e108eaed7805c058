/*
 * Enumerates calendar months with NotSet first, so January through December take the values one to
 * twelve.
 */
namespace Dorvorio.Shared.Models.Generic.Time;

public enum Month
{
    NotSet,
    January,
    February,
    March,
    April,
    May,
    June,
    July,
    August,
    September,
    October,
    November,
    December
}
