using System;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Models.WellLogs;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    /// <summary>
    /// The CPI log of one wellbore (porosity, water saturation, shale volume, coal), loaded from the
    /// cloud on first request.
    /// </summary>
    public class CpiLog
    {
        private readonly IWellLogManager _logMan;

        public readonly Wellbore Wellbore;

        /// <summary>
        /// The loaded curves; null until the log has arrived.
        /// </summary>
        public CpiLogContent LogContent { get; private set; }

        public bool IsLoaded => LogContent != null;

        private event Action<CpiLog> OnDataUpdated;

        public CpiLog(Wellbore wellbore)
        {
            Wellbore = wellbore;
            _logMan = DataManagerFactory.GetWellLogManager();
        }

        /// <summary>
        /// Calls back at once when the log is loaded; otherwise asks the log manager for the
        /// wellbore's CPI files and calls back once the first one for this wellbore arrives.
        /// </summary>
        public void GetData(Action<CpiLog> onDataLoaded)
        {
            if (IsLoaded)
            {
                onDataLoaded?.Invoke(this);
                return;
            }
            OnDataUpdated += onDataLoaded;
            _logMan.OnCpiLogLoaded = (Action<ICpiLog>)Delegate.Combine(_logMan.OnCpiLogLoaded, new Action<ICpiLog>(FilterCallback));
            _logMan.GetCpiLogFromCloud(Wellbore.ContentId);
        }

        /// <summary>
        /// Takes the first log whose wellbore name matches this wellbore's (case and surrounding
        /// spaces ignored); logs of other wellbores are ignored.
        /// </summary>
        private void FilterCallback(ICpiLog log)
        {
            if (IsLoaded || log == null
                || !string.Equals(log.WellboreName?.Trim(), Wellbore.Name?.Value?.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            _logMan.OnCpiLogLoaded = (Action<ICpiLog>)Delegate.Remove(_logMan.OnCpiLogLoaded, new Action<ICpiLog>(FilterCallback));
            LogContent = new CpiLogContent(log);
            OnDataUpdated?.Invoke(this);
            OnDataUpdated = null;
        }

        /// <summary>
        /// The CPI curves row by row, as floats. Depths are negative downwards; a row reaches from
        /// its depth down by its step length.
        /// </summary>
        public class CpiLogContent
        {
            public float[] Depth { get; }
            public float[] Phie { get; }
            public float[] Swe { get; }
            public float[] Vsh { get; }
            public bool[] Coal { get; }
            public bool HasPhie { get; }
            public bool HasSwe { get; }
            public bool HasVsh { get; }
            public bool HasCoal { get; }
            public int LogCount => Depth.Length;
            public bool HasData => LogCount > 0;

            public CpiLogContent(ICpiLog log)
            {
                Depth = (log.DepthValues ?? new double[0]).Select(d => -(float)Math.Abs(d)).ToArray();
                HasPhie = log.HasPorosity && log.PorosityValues.Length == Depth.Length;
                HasSwe = log.HasWaterSaturation && log.WaterSaturationValues.Length == Depth.Length;
                HasVsh = log.HasShale && log.ShaleValues.Length == Depth.Length;
                HasCoal = log.CoalFlags.Length == Depth.Length && Depth.Length > 0;
                Phie = HasPhie ? log.PorosityValues.Select(v => (float)v).ToArray() : new float[0];
                Swe = HasSwe ? log.WaterSaturationValues.Select(v => (float)v).ToArray() : new float[0];
                Vsh = HasVsh ? log.ShaleValues.Select(v => (float)v).ToArray() : new float[0];
                Coal = HasCoal ? log.CoalFlags : new bool[0];
            }

            /// <summary>
            /// The thickness of row index: the distance to the next row's depth, or to the previous
            /// row's for the last row; 0 for a log of one row.
            /// </summary>
            public float StepLength(int index)
            {
                if (LogCount < 2 || index < 0 || index >= LogCount)
                {
                    return 0f;
                }
                return index < LogCount - 1
                    ? Math.Abs(Depth[index] - Depth[index + 1])
                    : Math.Abs(Depth[index] - Depth[index - 1]);
            }
        }
    }
}
