using System.Collections.Generic;
using System.IO;
using Dorvorio.Models.NPD.Wells;

namespace Dorvorio.IO.NPD.Wells
{
    /// <summary>
    /// Reads wellbore points with their registry attributes.
    /// </summary>
    public interface IWellInfoIo
    {
        /// <summary>
        /// Reads every wellbore from reader.
        /// </summary>
        List<IWellInfo> Load(TextReader reader);
    }
}
