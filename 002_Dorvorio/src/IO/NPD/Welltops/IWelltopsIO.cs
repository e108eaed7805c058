using System.Collections.Generic;
using System.IO;
using Dorvorio.Models.NPD.Welltops;

namespace Dorvorio.IO.NPD.Welltops
{
    /// <summary>
    /// Reads formation tops picked in wellbores.
    /// </summary>
    public interface IWelltopsIO
    {
        /// <summary>
        /// Reads every well top from textReader.
        /// </summary>
        IList<IWelltop> LoadWelltops(TextReader textReader);
    }
}
