using System;
using System.Collections.Generic;
using Dorvorio.Models.NPD.Fields;

namespace Dorvorio.IO.NPD.Fields
{
    /// <summary>
    /// Reads and writes FieldTaxBalance records; the FieldManager picks one through DataManagerIoFactory.
    /// </summary>
    public interface IFieldTaxBalanceIo
    {
        /// <summary>
        /// Reads every record from the file at source.
        /// </summary>
        IList<IFieldTaxBalance> Load(string source);

        /// <summary>
        /// Writes the records to destination; readers that cannot write throw.
        /// </summary>
        void Save(string destination, IList<IFieldTaxBalance> fieldTaxBalances) => throw new NotSupportedException(GetType().Name + " does not support this operation.");
    }
}
