/*
 * Implements IWellpathInterpolator with no working behaviour: the constructor does nothing, and
 * both GetInterpolatedXYZ overloads and ChangeWellpath throw NotSupportedException, so
 * interpolation cannot go through this class.
 */
using Dorvorio.Models.Wellpath;

namespace Dorvorio.IO.Wellpath
{
    public class WellpathInterpolator : IWellpathInterpolator
    {
        public WellpathInterpolator()
        {
        }

        public double[] GetInterpolatedXYZ(double measuredDepth)
        {
            throw new System.NotSupportedException("Well path interpolation is not supported.");
        }

        public double[][] GetInterpolatedXYZ(double[] meaduredDepths)
        {
            throw new System.NotSupportedException("Well path interpolation is not supported.");
        }

        public void ChangeWellpath(IWellpathRaw newWellpath)
        {
            throw new System.NotSupportedException("Well path interpolation is not supported.");
        }
    }
}
