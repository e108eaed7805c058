using Dorvorio.Models.Wellpath;

namespace Dorvorio.IO.Wellpath
{
    /// <summary>
    /// Gives positions along a well path at measured depths.
    /// </summary>
    public interface IWellpathInterpolator
    {
        /// <summary>
        /// X, Y and Z at one measured depth.
        /// </summary>
        double[] GetInterpolatedXYZ(double measuredDepth);

        /// <summary>
        /// X, Y and Z at each of the measured depths.
        /// </summary>
        double[][] GetInterpolatedXYZ(double[] meaduredDepths);

        /// <summary>
        /// Sets the well path the positions are taken from.
        /// </summary>
        void ChangeWellpath(IWellpathRaw newWellpath);
    }
}
