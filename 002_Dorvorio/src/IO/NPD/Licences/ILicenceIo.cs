using System.Collections.Generic;
using System.IO;
using Dorvorio.Models.NPD.Licences;

namespace Dorvorio.IO.NPD.Licences
{
    /// <summary>
    /// Reads production licences.
    /// </summary>
    public interface ILicenceIo
    {
        /// <summary>
        /// Reads every licence from textReader.
        /// </summary>
        IList<ILicence> Load(TextReader textReader);
    }
}
