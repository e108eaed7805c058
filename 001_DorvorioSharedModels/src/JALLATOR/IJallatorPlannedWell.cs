/*
 * Read-only contract for a planned well record. It holds an integer id, licence, block numbers,
 * owners and location, with dates and volumes kept as strings, so callers parse them, and chance
 * of success as a double.
 */
namespace Dorvorio.Shared.Models.JALLATOR;

public interface IJallatorPlannedWell
{
    int NPDid { get; }
    string Wellname { get; }
    string Licence { get; }
    string[] BlockNumbers { get; }
    string Owners { get; }
    string AwardRound { get; }
    string ValidDate { get; }
    string Status { get; }
    string DrillDate { get; }
    string NameOfLocation { get; }
    string PreDrillVolumes { get; }
    double ChanceOfSuccess { get; }
    string RigUse { get; }
    string WellType { get; }
}
