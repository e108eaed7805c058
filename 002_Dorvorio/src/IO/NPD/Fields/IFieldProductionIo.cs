using System;
using System.Collections.Generic;
using Dorvorio.Models.NPD.Fields;

namespace Dorvorio.IO.NPD.Fields
{
    /// <summary>
    /// Reads and writes FieldProduction records; the FieldManager picks one through DataManagerIoFactory.
    /// </summary>
    public interface IFieldProductionIo
    {
        /// <summary>
        /// Reads every record from the file at source.
        /// </summary>
        IList<IFieldProduction> Load(string source);

        /// <summary>
        /// Writes the records to destination; readers that cannot write throw.
        /// </summary>
        void Save(string destination, IList<IFieldProduction> data) => throw new NotSupportedException(GetType().Name + " does not support this operation.");
    }
}
