using Dorvorio.Models.WellLogs;

namespace Dorvorio.IO.LAS
{
    /// <summary>
    /// Reads one well log, from its text or from a file.
    /// </summary>
    public interface ILogIo
    {
        /// <summary>
        /// Parses a log from its whole text.
        /// </summary>
        ILog LoadFromStream(string text);

        /// <summary>
        /// Reads and parses the log file at path.
        /// </summary>
        ILog LoadFromDisk(string path);
    }
}
