/*
 * Lists the cuttings logs available for one wellbore and tracks their download state. Load asks
 * the well log manager to fill the list, then hooks each log's IsLoading so RefreshIsLoading keeps
 * the combined IsLoading flag and DownloadProgress current. Plot sources are matched to logs by
 * type and file name with fallbacks, and WaitForData returns a DataLoadWatcher whose AllLoaded
 * turns true once the matched logs stop loading.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;
using Dorvorio.Models.WellLogs;
using Sirenix.Utilities;

#endregion

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    public class LanmedexDataCollection
    {
        public readonly Wellbore Wellbore;

        public const string DataSourceName = "Cuttings";
        private readonly List<ILogInfo> _logs = new List<ILogInfo>();
        public IEnumerable<ILogInfo> Logs => _logs;

        public readonly BoolWatchable IsLoadingDataReferences = new BoolWatchable();
        public readonly BoolWatchable IsLoading = new BoolWatchable();
        public readonly SWatchable<LoadingProgress> DownloadProgress = new SWatchable<LoadingProgress>();

        /// <summary>
        /// Counts as loaded only when the fetch has finished and produced at least one log, so an
        /// empty result lets Load run again.
        /// </summary>
        public bool HasLoadedDataReferences => !IsLoadingDataReferences.Value && _logs.HasContent();

        public bool HasFullyLoadedAllData => HasLoadedDataReferences && _logs.All(l => !l.IsLoading.Value);

        /// <summary>
        /// Progress counts finished logs against all logs, e.g. 3 of 5 done gives
        /// LoadingProgress(5, 3), and IsLoading stays true until every log is done; a well whose
        /// fetch found no logs is done too.
        /// </summary>
        private void RefreshIsLoading()
        {
            DownloadProgress.Value = new LoadingProgress(_logs.Count, _logs.Count(l => !l.IsLoading));
            IsLoading.Value = IsLoadingDataReferences.Value || _logs.Any(l => l.IsLoading.Value);
        }

        public LanmedexDataCollection(Wellbore wellbore)
        {
            Wellbore = wellbore;
            // Hooked here so the combined flag also follows the reference fetch, including the
            // failure path, which never calls RefreshIsLoading directly.
            IsLoadingDataReferences.OnValueChanged += RefreshIsLoading;
        }

        public void Load()
        {
            if (HasLoadedDataReferences)
                return;

            // The change fires RefreshIsLoading, so IsLoading turns true before the request
            // starts.
            IsLoadingDataReferences.Value = true;

            // The list is handed to the manager to fill; the first callback handles success, the
            // second failure.
            DataManagerFactory.GetWellLogManager().GetAvailableLogs(Wellbore.ContentId, _logs,
                () =>
                {
                    // Logs are subscribed only after the list is complete, so progress follows
                    // each log's own download.
                    foreach (var l in _logs)
                        l.IsLoading.OnValueChanged += RefreshIsLoading;

                    IsLoadingDataReferences.Value = false;
                    RefreshIsLoading();
                },
                () =>
                {
                    Debug.Log($"{Wellbore.Name} failed loading lanmedex logs");
                    IsLoadingDataReferences.Value = false;
                });
        }

        /// <summary>
        /// Prefers a log matching both type and name, e.g. Xrf with CUTTINGS_XRF_1.LAS; otherwise
        /// takes the first log matching either, so a renamed file of the same type still resolves.
        /// Null when nothing matches.
        /// </summary>
        public ILogInfo GetLogInfo(PlotSource source) =>
            _logs.FirstOrDefault(log => log.Type == source.FileData.Type && log.Name == source.FileData.FileName) ??
            _logs.FirstOrDefault(log => log.Type == source.FileData.Type || log.Name == source.FileData.FileName);

        /// <summary>
        /// False both when the matched log failed and when no log matches.
        /// </summary>
        public bool CheckFailedLoading(PlotSource source) => GetLogInfo(source)?.FailedLogLoading ?? false;

        /// <summary>
        /// Null when no log matches the source.
        /// </summary>
        public BoolWatchable GetIsLoading(PlotSource source) => GetLogInfo(source)?.IsLoading;

        public AbstractLog GetLog(PlotSource source) => GetLogInfo(source)?.Log;

        /// <summary>
        /// Finds the closest PlotSource based on the provided source. 
        /// This is needed since some datasets are very inconsistent, where the LogType and file name may be different (some log types change through time, etc).
        /// If we end up finding a different LogInfo than the original, we should know when it occurs and potentially update our plotsources.
        /// Returns true if a matching log was found for a source that names a log type or a file.
        /// </summary>
        public bool GetClosestLogSource(PlotSource source, out PlotSource fixedSource)
        {
            // Example: a source with type Xrd and a blank file name skips the name search and
            // takes the first Xrd log if no exact match exists.
            var hasLogType = source.FileData.Type != LogType.None;
            var hasFile = !source.FileData.FileName.IsNullOrWhitespace();

            var log = GetLogFromSpecPlotSource();
            // True for any match from a source naming a type or file, exact or not; a source
            // naming neither gets the first log but false.
            var usedFallback = (hasLogType || hasFile) && log != null;

            // With no match the fixed source keeps the original type and name.
            var type = log?.Type ?? source.FileData.Type;
            var name = log?.Name ?? source.FileData.FileName;
            // Only type and name may change; the source label, item type and input type are
            // copied.
            fixedSource = new PlotSource(type, name, source.FileData.Source, source.ItemType, source.InputType);

            return usedFallback;

            ILogInfo GetLogFromSpecPlotSource()
            {
                // Null on an empty list.
                if (!hasLogType && !hasFile)
                    return _logs.FirstOrDefault();

                var log = _logs.FirstOrDefault(l => l.Type == source.FileData.Type && l.Name == source.FileData.FileName);

                // The name is tried before the type, so a matching file name wins over a matching
                // log type.
                if (log == null && hasFile) log = _logs.FirstOrDefault(l => l.Name == source.FileData.FileName);
                if (log == null && hasLogType) log = _logs.FirstOrDefault(l => l.Type == source.FileData.Type);

                return log;
            }
        }

        /// <summary>
        /// Maps each source lazily to its closest log, dropping sources without a match and
        /// repeated logs; returns null when nothing matches, so callers must check.
        /// </summary>
        public DataLoadWatcher WaitForData(IEnumerable<PlotSource> sources)
        {
            IEnumerable<ILogInfo> results()
            {
                foreach (var source in sources)
                {
                    if (GetClosestLogSource(source, out var fixedSource))
                        yield return GetLogInfo(fixedSource);
                }
            }

            string allLogNames() => _logs.HasContent() ? string.Join("\n", _logs.Select(l => l.Name)) : string.Empty;

            var logInfos = results().Distinct().ToArray();

            Debug.Log($"Matching loginfos: {logInfos.Length}\n\n"
                      + $"Dependent sources: \n" + string.Join("\n", sources.Select(s => s.ToString())) + "\n\n"
                      + $"All ILogInfo: {allLogNames()}\n");

            return logInfos.HasContent() ? new DataLoadWatcher(Wellbore, logInfos) : null;
        }

        /// <summary>
        /// Unsubscribes itself once all its logs stop loading, so AllLoaded turns true once and
        /// then stops following them; Dispose also releases the subscriptions if waiting ends
        /// earlier.
        /// </summary>
        public class DataLoadWatcher : IDisposable
        {
            private readonly string _wellName;

            public readonly BoolWatchable AllLoaded = new BoolWatchable();
            private readonly ILogInfo[] _logInfos;

            public DataLoadWatcher(Wellbore well, ILogInfo[] logInfos)
            {
                _wellName = well.Name;
                _logInfos = logInfos;

                RefreshAllLoaded();
                // When everything is already loaded nothing is subscribed and AllLoaded is true at
                // return.
                if (AllLoaded)
                    return;

                foreach (var info in logInfos)
                    info.IsLoading.OnValueChanged += RefreshAllLoaded;

                Debug.Log($"DataLoadWatcher {_wellName}: {_logInfos.Length} pending data");
            }

            private void RefreshAllLoaded()
            {
                // Example: two logs with one still loading gives false and the subscriptions stay.
                AllLoaded.Value = _logInfos.All(li => !li.IsLoading);
                if (!AllLoaded)
                    return;

                Debug.Log($"DataLoadWatcher {_wellName}: all loaded");
                Dispose();
            }

            public void Dispose()
            {
                foreach (var info in _logInfos)
                    info.IsLoading.OnValueChanged -= RefreshAllLoaded;
            }
        }
    }
}
