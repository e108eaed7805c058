/*
 * A log carrying porosity, water saturation and shale values plus coal flags as parallel arrays.
 * The Has flags let callers check whether a curve exists before reading its array.
 */
namespace Dorvorio.Models.WellLogs
{
    public interface ICpiLog : ILog
    {
        double[] PorosityValues { get; }
        double[] WaterSaturationValues { get; }
        double[] ShaleValues { get; }
        bool[] CoalFlags { get; }

        bool HasPorosity { get; }
        bool HasWaterSaturation { get; }
        bool HasShale { get; }
    }
}
