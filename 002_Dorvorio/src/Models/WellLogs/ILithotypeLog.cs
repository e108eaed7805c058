/*
 * Query methods that return per-lithotype arrays of mineral data, grain size, cut counts, cut
 * sizes, cut size percentages and gamma values. Each method takes the lithotype as a string, and
 * the two mineral methods also take a mineral name, so callers must use the exact keys the
 * implementation stores.
 */
namespace Dorvorio.Models.WellLogs
{
    public interface ILithotypeLog
    {
        double[] GetMineralDataByLithotype(string mineralName, string lithotype);
        double[] GetMineralGrainSizeByLithotype(string mineralName, string lithotype);
        int[] GetCutCountByLithotype(string lithotype);
        double[] GetCutSizeByLithotype(string lithotype);
        double[] GetCutSizePercentgeByLithotype(string lithotype);
        double[] GetGammaValuesByLithotype(string lithotype);
    }
}
