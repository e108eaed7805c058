using System;
using System.Collections.Generic;
using System.IO;
using Dorvorio.Models.NPD.Companies;

namespace Dorvorio.IO.NPD.Companies
{
    /// <summary>
    /// Reads company records; the CompanyManager keeps it to save in the format last loaded.
    /// </summary>
    public interface ICompanyIo
    {
        /// <summary>
        /// Reads every company from reader, which the implementation closes.
        /// </summary>
        IList<ICompany> Load(TextReader reader);

        /// <summary>
        /// Writes the companies to destination; readers that cannot write throw.
        /// </summary>
        void Save(string destination, IList<ICompany> companies) => throw new NotSupportedException(GetType().Name + " does not support this operation.");
    }
}
