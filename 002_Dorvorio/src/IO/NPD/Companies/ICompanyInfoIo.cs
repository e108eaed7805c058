using System;
using System.Collections.Generic;
using Dorvorio.Models.NPD.Companies;

namespace Dorvorio.IO.NPD.Companies
{
    /// <summary>
    /// Reads company contact and profile details.
    /// </summary>
    public interface ICompanyInfoIo
    {
        /// <summary>
        /// Reads every company info record from the file at source.
        /// </summary>
        IList<ICompanyInfo> Load(string source);

        /// <summary>
        /// Writes the records to destination; readers that cannot write throw.
        /// </summary>
        void Save(string destination, IList<ICompanyInfo> companyInfos) => throw new NotSupportedException(GetType().Name + " does not support this operation.");
    }
}
