using System;
using System.Collections.Generic;
using Dorvorio.Models.NPD.Licences;

namespace Dorvorio.IO.NPD.Licences
{
    /// <summary>
    /// Reads licence work tasks.
    /// </summary>
    public interface ILicenceTaskIo
    {
        /// <summary>
        /// Reads every task from the file at source.
        /// </summary>
        IList<ILicenceTask> Load(string source);

        /// <summary>
        /// Writes the tasks to destination; readers that cannot write throw.
        /// </summary>
        void Save(string destination, IList<ILicenceTask> licenceTasks) => throw new NotSupportedException(GetType().Name + " does not support this operation.");
    }
}
