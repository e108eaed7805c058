/*
 * Reads one log file from disk, works out its log type from the path, and parses it into a model
 * that the import modal can summarise and preview. The constructor does all the work. A CPI file
 * is parsed only when the well-log manager accepts its name. An XRF file is parsed only when its
 * name matches the upload constant, or when it is a .las file whose name contains "xrf". If the
 * name check fails, LogModel stays null and IsValid reports false.
 */
using System;
using System.IO;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.IO.LAS;
using Dorvorio.Models.WellLogs;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Startup;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public class LogFileImport
    {
        public LogFileImport(string path)
        {
            string fileName = System.IO.Path.GetFileName(path);
            // The type is decided from the path alone, before any file content is read.
            var logType = path.GetLogTypeByFile();

            FilePath = path;
            LogType = logType;

            switch (logType)
            {
                case LogType.Cpi:
                    // If the name check fails, nothing is read and LogModel stays null, so the
                    // import counts as invalid rather than throwing.
                    if (WellLogManager.CpiFileNameMatchesCriteria(path))
                    {
                        string fileContent = File.ReadAllText(path);
                        // The whole file is read into memory as text, and that text is passed to
                        // the parser.
                        var log = new LogIoDev().LoadFromStream(fileContent);
                        string wellboreName = log.WellboreName;

                        var logRaw = new CpiLogRaw(System.IO.Path.GetFileName(path), wellboreName, log.NullValues,
                            log.Units, log.Values, log.DepthUnitSystem);
                        LogModel = new CpiLogModel
                        {
                            WellboreName = log.WellboreName,
                            Log = log,
                            LogRaw = logRaw
                        };
                    }

                    break;
                
                case LogType.Xrf:
                    // Because && binds tighter than ||, this accepts either the exact upload file
                    // name, or any name ending in ".las" that contains "xrf" in any letter case.
                    if (fileName.Equals(FileNameConstants.CuttingsXrfRawUploadName) ||
                        fileName.ToLower().EndsWith(".las", StringComparison.OrdinalIgnoreCase) &&
                        fileName.ToLower().Contains("xrf", StringComparison.OrdinalIgnoreCase))
                    {

                        string fileContent = File.ReadAllText(path);
                        var log = new LogIoDev().LoadFromStream(fileContent);
                        string wellboreName = log.WellboreName;

                        var xrf = new CuttingsXrfLog(System.IO.Path.GetFileName(path), wellboreName, log.NullValues,
                            log.Units, log.Values, null, log.DepthUnitSystem);
                        LogModel = new XrfLogModel
                        {
                            WellboreName = wellboreName,
                            Log = log,
                            XrfLog = xrf
                        };
                    }

                    break;
                    
                default:
                    // Any type other than Cpi or Xrf throws out of the constructor, so the caller
                    // gets no LogFileImport object at all.
                    throw new NotSupportedException();
            }
        }

        public string FilePath { get; set; }
        /// <summary>
        /// This is false both when no model was built and when the model fails its own checks.
        /// </summary>
        public bool IsValid => LogModel?.IsValid == true;
        public LogType LogType { get; set; }
        public LogModel LogModel { get; set; }
    }
}
