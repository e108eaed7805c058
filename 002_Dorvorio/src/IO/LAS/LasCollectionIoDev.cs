/*
 * Loads every file in one folder as a well log, skipping zip archives, using a log reader obtained
 * once in the constructor for the Dev data format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dorvorio.Models.WellLogs;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.IO.LAS
{
    public class LasCollectionIoDev : ILasCollectionIo
    {
        private readonly ILogIo _logIo;

        public LasCollectionIoDev()
        {
            _logIo = DataManagerIoFactory.GetLasIo(DataFormat.Dev);
        }

        public IList<ILog> Load(string sourceFolder)
        {
            IList<ILog> logs = new List<ILog>();

            // Only top-level files are listed, in no guaranteed order; a missing folder makes
            // GetFiles throw rather than return an empty list.
            foreach (var lasFile in Directory.GetFiles(sourceFolder))
            {
                if (!lasFile.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    ILog log = _logIo.LoadFromDisk(lasFile);
                    logs.Add(log);
                }
            }

            return logs;
        }
    }
}
