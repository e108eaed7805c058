/*
 * Enumerates the kinds of plot input a log can accept; IPlotDataLog.InputTypes returns these, and
 * None is the zero default.
 */
namespace Dorvorio.Models.WellLogs
{
    public enum PlotInputType
    {
        None,
        Selection,
        SingleValue,
        MineralByLithotype,
        GrainSizeByLithotype,
        LithotypeByCutNumber,
        LithotypeByCutSize,
        LithotypeByCutSizePercentage,
        GammaByLithotype,
        Cpi
    }
}
