using Dorvorio.Models.Wellpath;

namespace Dorvorio.IO.Wellpath
{
    /// <summary>
    /// Reads one well path; a file that cannot be read gives WellpathRaw.NoneExisting.
    /// </summary>
    public interface IWellpathIo
    {
        /// <summary>
        /// Parses a well path from its whole text.
        /// </summary>
        IWellpathRaw LoadFromStream(string source);

        /// <summary>
        /// Reads the well path file at source.
        /// </summary>
        IWellpathRaw LoadFromFile(string source);
    }
}
