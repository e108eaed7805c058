/*
 * Describes one well log entry and its loading: the log itself, a watchable loading flag, ready
 * and failure flags with matching callback slots, and the plot item and input types it supports.
 */
using System;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.WellLogs;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    public interface ILogInfo
    {
        Guid WellId { get; }
        LogType Type { get; }
        string Name { get; }
        string Source { get; }
        AbstractLog Log { get; }
        BoolWatchable IsLoading { get; }
        bool HasLogReady { get; }
        Action OnLogReady { get; set; }
        bool FailedLogLoading { get; }
        Action OnLogLoadFailed { get; set; }
        PlotItemType[] PlotTypes { get; }
        PlotInputType[] InputTypes { get; }
    }
}
