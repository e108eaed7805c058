using System;
using System.Collections.Generic;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MapObjects.WellboreData;

namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// Well logs, log files and cuttings image strips of wellbores.
    /// </summary>
    public interface IWellLogManager
    {
        void GetAvailableLogs(Guid wellId, List<ILogInfo> logCollection, Action onLoaded, Action onFailed);
        void GetCorrectedFileUrlSasTokenFix(string oldUrl, Guid fileId, string fileName, Action<string> onGotUrl, Action onFailed = null);
        void GetCuttingsImageStripFromCloud(Guid id, Action<CuttingsImageStrip> onSuccess);
        void GetFileDataFromUrl(string url, Action<string, bool> onLoaded);
        void GetFileDataSasTokenFix(string oldUrl, Guid fileId, string fileName, Action<string, bool> onGotData);
        ICpiLog LoadCpiRawLogFromText(string text);
        Action<Guid, CuttingsImageStrip> OnGotCuttingsImageStrip { get; set; }
        /// <summary>Called with each CPI log that loads, whichever wellbore it belongs to.</summary>
        Action<ICpiLog> OnCpiLogLoaded { get; set; }
        /// <summary>Loads the CPI log files of the wellbore with this content id.</summary>
        void GetCpiLogFromCloud(Guid id);
    }
}
