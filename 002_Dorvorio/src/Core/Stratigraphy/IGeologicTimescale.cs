using System.Collections.Generic;

namespace Dorvorio.Core.Stratigraphy
{
    /// <summary>
    /// A geologic timescale, read level by level.
    /// </summary>
    public interface IGeologicTimescale
    {
        /// <summary>
        /// The top-level units.
        /// </summary>
        List<IGeoUnit> GetAllEons();

        /// <summary>
        /// The eras.
        /// </summary>
        List<IGeoUnit> GetAllEras();

        /// <summary>
        /// The periods.
        /// </summary>
        List<IGeoUnit> GetAllPeriods();

        /// <summary>
        /// The epochs.
        /// </summary>
        List<IGeoUnit> GetAllEpochs();
    }
}
