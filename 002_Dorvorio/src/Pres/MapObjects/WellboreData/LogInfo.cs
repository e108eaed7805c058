/*
 * Describes one cuttings data file of a well and starts downloading its text when constructed. The
 * download callback stores the raw text, then raises OnLogReady or records the failure and raises
 * OnLogLoadFailed, and clears IsLoading. Log parses the text on first access with a parser chosen
 * by log type and caches it; before text arrives it returns null.
 */
using System;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Watchables;
using Newtonsoft.Json;
using Dorvorio.Models.WellLogs;
using Sirenix.Utilities;
using UnityEngine;
using LogType = Dorvorio.Models.WellLogs.LogType;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    /// <summary>
    /// Represents all data, download URL, and DOM wrapping lookup for a JSON element found in the "uploadUrls" of a well's Cuttings "Raw Data Files" file.
    /// </summary>
    public class LogInfo : ILogInfo
    {
        public Guid WellId { get; }
        public LogType Type { get; }
        public Guid FileId { get; }
        
        public string Name => FileData.FileName;
        public string Source => FileData.Source;
        
        public readonly string FileUrl;

        private string _fileRaw;
        public readonly FileData FileData;

        private AbstractLog _log;
        /// <summary>
        /// A null parse result is not cached, so each access parses again.
        /// </summary>
        public AbstractLog Log => _log ?? ParseLog();
        public BoolWatchable IsLoading { get; } = new BoolWatchable();
        public PlotItemType[] PlotTypes => this.GetPlotItemTypes();
        public PlotInputType[] InputTypes => this.GetPlotInputTypes();

        /// <summary>
        /// Ready once a parsed log exists or non-blank raw text has been stored.
        /// </summary>
        public bool HasLogReady => _log != null || !_fileRaw.IsNullOrWhitespace();
        
        public Action OnLogReady { get; set; }
        
        public bool FailedLogLoading { get; private set; }
        public Action OnLogLoadFailed { get; set; }

        public LogInfo(Guid wellId, FileData fileData, Guid fileId, string fileUrl)
        {
            WellId = wellId;
            Type = fileData.Type;
            FileId = fileId;
            FileUrl = fileUrl;
            FileData = fileData;

            // The request is already out when the constructor returns, so LogInfoGroup checks
            // HasLogReady before adding an OnLogReady handler.
            DownloadFile();
        }

        private void DownloadFile()
        {
            // Set before the request so watchers see loading until the callback clears it.
            IsLoading.Value = true;
            
            DataManagerFactory.GetWellLogManager().GetFileDataSasTokenFix(FileUrl, FileId, Name, (data, success) =>
            {
                _fileRaw = data;

                // Blank text counts as a failure even when the request reports success.
                if (!success || _fileRaw.IsNullOrWhitespace())
                    FailedLoading();
                else
                    OnLogReady?.Invoke();

                // On success OnLogReady runs before IsLoading turns false.
                IsLoading.Value = false;
            });
        }

        private AbstractLog ParseLog()
        {
            // QemScan uses the name before its first dot: CUTTINGS_QEMSCAN_RAW_1.CSV gives
            // CUTTINGS_QEMSCAN_RAW_1 and the raw parser, CUTTINGS_QEMSCAN_1.CSV the main one; the
            // raw test comes first since _RAW_1 also ends in _1.
            Func<string, string, AbstractLog> GetParser() => Type switch
            {
                LogType.Xrf => CuttingsXrfLog.Parse,
                LogType.Xrd => CuttingsXrdLog.Parse,
                LogType.QemScan => Name.Split('.')[0].ToUpper() switch
                {
                    var s when s.EndsWith("_RAW_1") => CuttingsQemscanRawLog.Parse,
                    var s when s.EndsWith("_1") => CuttingsQemscanLogMain.Parse,
                    _ => throw new NotSupportedException($"Cannot parse qemscan: {Name}")
                },
                LogType.Toc => CuttingsTocLog.Parse,
                LogType.CompositeLog => CompositeLog.Parse,
                _ => throw new NotImplementedException(Type.ToString()) // should never happen.
            };

            // Returns null while no text has arrived.
            if (!HasLogReady)
                return null;

            if (_fileRaw.IsNullOrWhitespace())
                throw new MissingReferenceException($"{nameof(LogInfo)}.{nameof(ParseLog)}: {Name}: logRaw is empty");

            _log = GetParser()(Name, _fileRaw);
            
            return _log;
        }

        public override string ToString() => FileData.FileName;

        private void FailedLoading()
        {
            Debug.LogError($"{FileData}: failed loading data");
            IsLoading.Value = false;
            FailedLogLoading = true;
            OnLogLoadFailed?.Invoke();
        }
    }
}
