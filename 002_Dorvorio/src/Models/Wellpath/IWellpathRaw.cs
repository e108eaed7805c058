/*
 * Describes raw wellpath data whose depth and X, Y, Z arrays are get-only and replaced together
 * through SetData, plus a text history and a coordinate zone and datum.
 */
namespace Dorvorio.Models.Wellpath
{
    public interface IWellpathRaw
    {
        string Wellbore { get; set; }
        double KellyBushing { get; set; }
        double[] Md { get; }
        double[] X { get; }
        double[] Y { get; }
        double[] Z { get; }
        double TD { get; }
        double[] TvdRkb { get; }
        double[] TvdMsl { get; }
        bool HasTrajectoryData {get;}
        double AvgDepthStep { get; }
        string[] HistoryLog { get; }
        void AddHistory(string newHistory);
        /// <summary>
        /// Reports through its bool result whether the data was set.
        /// </summary>
        bool SetData(double[] mdepth, double td, double[] x, double[] y, double[] z);
        int UtmZone { get; }
        string GeodeticDatum { get; }
    }
}
