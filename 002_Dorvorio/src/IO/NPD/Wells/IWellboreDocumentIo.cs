using System.Collections.Generic;
using System.IO;
using Dorvorio.Models.NPD.Wells;

namespace Dorvorio.IO.NPD.Wells
{
    /// <summary>
    /// Reads the documents attached to wellbores.
    /// </summary>
    public interface IWellboreDocumentIo
    {
        /// <summary>
        /// Reads every document row from reader.
        /// </summary>
        List<IWellboreDocument> Load(TextReader reader);
    }
}
