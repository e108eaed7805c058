using System.Collections.Generic;
using Dorvorio.Models.Wellpath;

namespace Dorvorio.IO.Wellpath
{
    /// <summary>
    /// Reads many well paths at once, leaving out the files that cannot be read.
    /// </summary>
    public interface IWellpathCollectionIo
    {
        /// <summary>
        /// Reads every file directly in wellpathsFolder.
        /// </summary>
        IList<IWellpathRaw> Load(string wellpathsFolder);

        /// <summary>
        /// Reads the given files.
        /// </summary>
        IList<IWellpathRaw> Load(string[] wellpathFiles);
    }
}
