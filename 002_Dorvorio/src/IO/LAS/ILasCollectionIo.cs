using System.Collections.Generic;
using Dorvorio.Models.WellLogs;

namespace Dorvorio.IO.LAS
{
    /// <summary>
    /// Reads every log file in a folder.
    /// </summary>
    public interface ILasCollectionIo
    {
        /// <summary>
        /// Reads the logs of the files in sourceFolder.
        /// </summary>
        IList<ILog> Load(string sourceFolder);
    }
}
