/*
 * Presents several downloading LogInfo files as one ILogInfo whose log is built by a supplied
 * function. It mirrors their loading state, loading while any member loads, and records per member
 * whether its text is ready, raising its own OnLogReady when the last pending member becomes
 * ready. It reports failure if any member failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.WellLogs;
using Sirenix.Utilities;
using UnityEngine;
using LogType = Dorvorio.Models.WellLogs.LogType;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    public class LogInfoGroup : ILogInfo
    {
        public Guid WellId { get; }
        public LogType Type { get; }
        
        public string Name { get; }
        public string Source { get; }

        private LogInfo[] _subLogInfos;
        private AbstractLog _log;
        private Func<AbstractLog> _getLog;

        /// <summary>
        /// The builder runs on first access whether or not members are ready; only a non-null
        /// result is cached.
        /// </summary>
        public AbstractLog Log => _log ?? (_log = _getLog());
        public BoolWatchable IsLoading { get; } = new BoolWatchable();

        /// <summary>
        /// True while any member is loading; with no members it is false.
        /// </summary>
        private void RefreshIsLoading() => IsLoading.Value = !_subLogInfos.All(l => !l.IsLoading.Value);
        private readonly Dictionary<LogInfo, bool> _subLogInfosReady = new Dictionary<LogInfo, bool>();

        public bool HasLogReady
        {
            // With no members All is true, so an empty group is ready at once.
            get => _log != null || _subLogInfosReady.Values.All(v => v);
        }
        
        public Action OnLogReady { get; set; }
        
        public bool FailedLogLoading => _subLogInfos.FirstOrDefault(i => i.FailedLogLoading) != null;
        public Action OnLogLoadFailed { get; set; }
        
        public PlotItemType[] PlotTypes { get; }
        public PlotInputType[] InputTypes { get; }

        public LogInfoGroup(Guid wellId, LogType type, string name, string source, LogInfo[] subLogInfos, Func<AbstractLog> getLog,
            PlotItemType[] plotTypes, PlotInputType[] inputTypes)
        {
            WellId = wellId;
            Type = type;
            Name = name;
            Source = source;
            PlotTypes = plotTypes;
            InputTypes = inputTypes;
            
            _subLogInfos = subLogInfos;
            _getLog = getLog;

            foreach (var logInfo in subLogInfos)
            {
                // A member already ready is recorded now and gets no handler, since each LogInfo
                // downloads only once from its constructor.
                _subLogInfosReady.Add(logInfo, logInfo.HasLogReady);

                logInfo.IsLoading.OnValueChanged += RefreshIsLoading;
                
                if (!logInfo.HasLogReady)
                    logInfo.OnLogReady += () => SubLogInfoReady(logInfo);
            }
            
            // Sets the starting state, since members may already be loading before any change
            // event fires.
            RefreshIsLoading();
        }

        private void SubLogInfoReady(LogInfo logInfo)
        {
            _subLogInfosReady[logInfo] = true;
            
            // A member whose download failed never marks itself here, so then the group's
            // OnLogReady never fires.
            if (HasLogReady)
                OnLogReady?.Invoke();
        }

        public override string ToString() => Name;
    }
}
