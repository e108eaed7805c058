/*
 * An ILogInfo whose log comes from a supplied function instead of a download; the function runs on
 * first access to Log. It always reports itself ready, and the class itself never sets IsLoading
 * or FailedLogLoading, so they keep their defaults unless other code changes IsLoading.
 */
using System;
using Dorvorio.Pres.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.WellLogs;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    /// <summary>
    /// A LogInfo without a requirement for CloudData.
    /// </summary>
    public class FuncLogInfo : ILogInfo
    {
        public Guid WellId { get; }
        public LogType Type { get; }
        public string Name { get; }
        public string Source { get; }

        private AbstractLog _log;
        private readonly Func<AbstractLog> _getLog;

        /// <summary>
        /// Only a non-null result is cached, so a function returning null is called again on the
        /// next access.
        /// </summary>
        public AbstractLog Log => _log ?? (_log = _getLog());
        public BoolWatchable IsLoading { get; } = new BoolWatchable();
        
        public bool HasLogReady => true;
        
        public Action OnLogReady { get; set; }
        
        public bool FailedLogLoading { get; private set; }
        public Action OnLogLoadFailed { get; set; }
        
        public PlotItemType[] PlotTypes => this.GetPlotItemTypes();
        public PlotInputType[] InputTypes => this.GetPlotInputTypes();

        public FuncLogInfo(Guid wellId, string fileName, string source, Func<AbstractLog> getLog, LogType logType)
        {
            WellId = wellId;
            Name = fileName;
            Source = source;
            Type = logType;
            _getLog = getLog;
        }
    }
}
