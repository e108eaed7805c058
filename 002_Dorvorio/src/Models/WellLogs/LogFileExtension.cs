/*
 * Enumerates log file kinds, with None as the zero default member.
 */
namespace Dorvorio.Models.WellLogs
{
    public enum LogFileExtension
    {
        None,
        Las,
        Csv,
        Dev
    }
}
