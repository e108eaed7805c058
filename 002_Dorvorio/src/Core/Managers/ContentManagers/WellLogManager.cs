/*
 * Finds a well's attached documents and content files through the web service, sorts them into log
 * types, downloads their text and parses CPI and cuttings logs, reporting each result through
 * callbacks. Document listings come from MapObject.LoadAttachments and feed either
 * GetAvailableLogs, which fills a caller's log list, or the CPI and image-strip lookups.
 * LoadContent fetches one content item and passes each of its files, chosen by name, to the
 * loaders whose flags are set. File text arrives through GetFileDataFromUrl, or through the two
 * variants that retry with a fresh download link. Parsed CPI and XRF logs build up in in-memory
 * lists that the getters return and search by wellbore name.
 */
namespace Dorvorio.Core.Managers.ContentManagers
{
    using Dorvorio.IO;
    using Dorvorio.IO.LAS;
    using Dorvorio.Models.API.Content;
    using Dorvorio.Models.Media;
    using Dorvorio.Models.WellLogs;
    using Dorvorio.Pres.MapObjects;
    using Dorvorio.Pres.MapObjects.WellboreData;
    using Dorvorio.Pres.Utils;
    using Dorvorio.Shared.Models.Internal;
    using BestHTTP;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using UnityEngine;
    using LogType = Dorvorio.Models.WellLogs.LogType;
    using Dorvorio.Models.API.UserContent;
    using Core.Managers.AppManagers;
    using Newtonsoft.Json;
    using Dorvorio.Core.Utils;
    using Dorvorio.Shared.Models.Internal.DataManagement;
    
    public class WellLogManager : IWellLogManager
    {
        /// <summary>
        /// Replaced with a Dev-format collection reader on each bulk folder load.
        /// </summary>
        private ILasCollectionIo _lasCollectionIo;
        private readonly ILogIo _logIoDev;
        private readonly ILogIo _logIoCsv;

        /// <summary>
        /// Per-content-id request state: IsPending blocks a second request for the same id, and
        /// each flag picks which kinds of file in the response get loaded.
        /// </summary>
        internal class ContentLoading
        {
            public readonly Guid Id;
            public bool IsPending;

            public bool Cpi;
            public bool Xrf;
            public bool Xrd;
            public bool QemScan;
            public bool CuttingsPhoto;
            public bool DrillingParameter;

            public ContentLoading(Guid id)
            {
                Id = id;
            }
        }

        /// <summary>
        /// Loaders keyed by content id; an entry is added when a request starts and removed when
        /// its response callback finishes, whether or not it succeeded.
        /// </summary>
        private readonly Dictionary<Guid, ContentLoading> _activeLoaders = new Dictionary<Guid, ContentLoading>();

        /// <summary>
        /// Raw logs built from parsed text or folder loads; entries are only ever added, so parsing
        /// the same file twice stores it twice.
        /// </summary>
        private readonly List<ICpiLog> _rawCpiLogs;
        private readonly List<ICuttingsXrfLog> _rawXrfLogs;
        private readonly List<ICuttingsMineralLog> _rawXrdLogs;
        private readonly List<ICuttingsMineralLog> _rawQemScanLogs;
        private readonly List<DrillingParameterLog> _rawDrillingParameterLogs;

        public Action<ICpiLog> OnCpiLogLoaded { get; set; }

        public event Action OnAllCpiDataLoaded;

        public Action<CuttingsXrfLog> OnXrfLogLoaded { get; set; }
        public Action<ICuttingsMineralLog> OnMineralLogLoaded { get; set; }
        public Action<RawFileData> OnQemScanLogLoaded { get; set; }

        public Action<Guid, CuttingsImageStrip> OnGotCuttingsImageStrip { get; set; }

        /// <summary>
        /// Well ids whose document list is being fetched, so GetAvailableLogs does not send a
        /// second request for a well while one is in flight.
        /// </summary>
        private readonly List<Guid> _loadingWells = new List<Guid>();
        
        public WellLogManager()
        {
            _rawCpiLogs = new List<ICpiLog>();
            _rawXrfLogs = new List<ICuttingsXrfLog>();
            _rawXrdLogs = new List<ICuttingsMineralLog>();
            _rawQemScanLogs = new List<ICuttingsMineralLog>();
            
            _logIoDev = new LogIoDev();
            _logIoCsv = new LogIoCsv();
        }
        
        /// <summary>
        /// Calls onGotDocuments with the well's attachment references on success; on a missing or
        /// failed response it logs the error and calls onFailed instead.
        /// </summary>
        private void GetDocuments(Guid wellId, Action<IEnumerable<DocumentReferenceFull>> onGotDocuments, Action onFailed)
        {
            OnRequestFinishedDelegate getDocumentsSuccess = (req, res) =>
            {
                if (res is {IsSuccess: true})
                {
                    string data = res.DataAsText;
                    // The Select is lazy, so the DocumentReferenceFull wrappers are created only
                    // when the callback enumerates docs.
                    IEnumerable<DocumentReferenceFull> docs = JsonConvert.DeserializeObject<GetDocumentReferenceModel>(data).result
                        .Select(x => new DocumentReferenceFull(x));

                    onGotDocuments?.Invoke(docs);
                    return;
                }
                
                Debug.LogError("GetDocuments failed: " + HttpExtensions.FormatMessage(res));
                onFailed?.Invoke();
            };

            MapObject.LoadAttachments(wellId, getDocumentsSuccess);
        }

        /// <summary>
        /// Adds a LogInfo to logCollection for each new, typed data file attached to the well, plus
        /// a combined QEMSCAN entry when both parts are present, then calls onLoaded. A call for a
        /// well already being fetched returns at once, and neither callback runs for it.
        /// </summary>
        public void GetAvailableLogs(Guid wellId, List<ILogInfo> logCollection, Action onLoaded, Action onFailed)
        {
            if (_loadingWells.Contains(wellId))
            {
                return;
            }

            _loadingWells.Add(wellId);

            void SuccessCallback(IEnumerable<DocumentReferenceFull> files)
            {
                // Despite its name this only tests whether logCollection already holds an entry
                // with that exact name; it adds nothing. Files whose names are already listed are
                // skipped, so repeated calls do not duplicate entries.
                bool AddIfNotExist(string fileName)
                {
                    return logCollection.FirstOrDefault(l => l.Name == fileName) != null;
                }
                
                // Add data files to collection
                foreach (var docRef in files.Where(x => !AddIfNotExist(x.Name) && FileExtensionUtils.HasApprovedDataExtension(x.Name)).ToArray())
                {
                    var fileData = new FileData(GetLogType(docRef), docRef.Name, docRef.Source);
                    var info = new LogInfo(wellId, fileData, docRef.ContentId, docRef.Url);
                    
                    // Files that GetLogType could not classify are dropped here.
                    if (info.Type == LogType.None)
                    {
                        continue;
                    }

                    logCollection.Add(info);
                }
                
                // FileNameIsSpecific compares the name before its first dot. A main file such as
                // CUTTINGS_QEMSCAN_1.CSV ends in "_1"; a raw file such as
                // CUTTINGS_QEMSCAN_RAW_1.CSV ends in "_RAW_1", which also ends in "_1", so the
                // main lookup has to exclude "_RAW_1" explicitly.
                LogInfo qemscanMain = logCollection
                    .FirstOrDefault(l => l.Type == LogType.QemScan && !FileNameIsSpecific(l, "_RAW_1") && FileNameIsSpecific(l, "_1")) as LogInfo;
                LogInfo qemscanRaw = logCollection
                    .FirstOrDefault(l => l.Type == LogType.QemScan && FileNameIsSpecific(l, "_RAW_1")) as LogInfo;

                // The name check keeps the combined group from being added again on later calls.
                if (qemscanMain != null && qemscanRaw != null && !AddIfNotExist("QEMSCAN combined"))
                {
                    logCollection.Add(new LogInfoGroup(
                        wellId,
                        LogType.QemScan, 
                        "QEMSCAN combined",
                        qemscanMain.Source,
                        new LogInfo[]{ qemscanMain, qemscanRaw },
                        () => new CuttingsQemscanLogSet(qemscanMain.Log as CuttingsQemscanLogMain, qemscanRaw.Log as CuttingsQemscanRawLog),
                        new []{ PlotItemType.Mineral },
                        new []{ PlotInputType.Selection }));
                }

                // The well is released before onLoaded runs, so a handler that requests the same
                // well again is not ignored.
                _loadingWells.Remove(wellId);

                onLoaded?.Invoke();
            }

            // The failure path also releases the well, otherwise every later call for it would
            // return early.
            GetDocuments(wellId, SuccessCallback, () =>
            {
                _loadingWells.Remove(wellId);
                onFailed?.Invoke();
            });
        }

        /// <summary>
        /// Downloads the file and parses it as a composite or drilling-parameter log according to
        /// logInfo.Type, writing one parsed field to the error log; other types are only
        /// downloaded.
        /// </summary>
        private void CheckLogs(LogInfo logInfo)
        {
            string response = "";
            DataManagerFactory.GetWellLogManager().GetFileDataFromUrl(logInfo.FileUrl,
                delegate (string data, bool success)
                {
                    response = data;
                    switch(logInfo.Type)
                    {
                        case LogType.CompositeLog:
                            var x = CompositeLog.Parse(logInfo.Name, response);
                            
                            Debug.LogError(x.FileName);
                            break;
                        case LogType.DrllingParameterLog:
                            var d = DrillingParameterLog.Parse(logInfo.Name, response);

                            Debug.LogError(d.DepthUnitSystem);
                            break;
                    }
                });
        }
        
        /// <summary>
        /// Lists the well's attachments and downloads every file that passes
        /// CpiFileNameMatchesCriteria, raising OnCpiLogLoaded once per parsed file. Parse failures
        /// are logged and skipped, and a failed listing is ignored.
        /// </summary>
        public void GetCpiLogTemp(Guid wellId)
        {
            Action<IEnumerable<DocumentReferenceFull>> onFileSearchSuccess = files => {
                foreach (DocumentReferenceFull fileRef in files)
                {
                    if (CpiFileNameMatchesCriteria(fileRef.Name))
                    {
                        GetFileDataFromUrl(fileRef.Url, (data, success) => {
                            try
                            {
                                ICpiLog log = LoadCpiRawLogFromText(data);
                                OnCpiLogLoaded?.Invoke(log);
                            }
                            catch (Exception e)
                            {
                                Debug.Log(e.Message);
                            }
                        });
                    }
                }
            };

            GetDocuments(wellId, onFileSearchSuccess, () => { });
        }

        /// <summary>
        /// Starts a content request for id unless one is pending, and returns the shared loader
        /// either way so the caller can set flags on it. The flags are read only inside the
        /// response callback, so flags set after this returns apply to any response handled after
        /// they are set.
        /// </summary>
        private ContentLoading LoadContent(Guid id)
        {
            if (!_activeLoaders.TryGetValue(id, out ContentLoading loader))
            {
                loader = new ContentLoading(id);
                
                _activeLoaders.Add(id, loader);
            }

            // A second call during a pending request gets the same loader; any flags it sets merge
            // into the request already in flight.
            if (loader.IsPending)
            {
                return loader;
            }

            loader.IsPending = true;
            
            SessionManager.Instance.WebClient.GetContent(id, (req, res) => {

                if (res is { IsSuccess: true })
                {
                    string json = res.DataAsText;

                    var content = JsonConvert.DeserializeObject<GetSingleContentModel>(json);

                    if (content.success)
                    {
                        Dorvorio.Shared.Models.API.Content.FileDto[] files = content.result.files;
                        // Each file is checked against every flag in turn, so one file can start
                        // several loads if it matches more than one rule.
                        for (int i = 0; i < files.Length; i++)
                        {
                            Dorvorio.Shared.Models.API.Content.FileDto file = files[i];
                            string fileName = file.fileName;

                            // Same CPI name rule as the attachment path; parse errors are caught
                            // and logged per file.
                            if (loader.Cpi && CpiFileNameMatchesCriteria(fileName))
                            {
                                GetFileDataFromUrl(file.url, (data, success) => {
                                    try
                                    {
                                        ICpiLog log = LoadCpiRawLogFromText(data);
                                        OnCpiLogLoaded?.Invoke(log);
                                    }
                                    catch (Exception e)
                                    {
                                        Debug.Log(e.Message);
                                    }
                                });
                            }
                            
                            // XRF, XRD and QEMSCAN files are matched by exact, case-sensitive
                            // name, unlike the CPI rule.
                            if (loader.Xrf && fileName.Equals(FileNameConstants.CuttingsXrfRawUploadName))
                            {
                                GetFileDataFromUrl(file.url, (data, success) => {
                                    ICuttingsXrfLog log = LoadCuttingsXrfRawFromText(file.fileName, data);
                                    OnXrfLogLoaded?.Invoke(log as CuttingsXrfLog);
                                });
                            }
                            
                            if (loader.Xrd && fileName.Equals("CUTTINGS_XRD_1.LAS"))
                            {
                                GetFileDataFromUrl(file.url, (data, success) => {
                                    ICuttingsMineralLog log = LoadCuttingsXrdRawFromText(file.fileName, data);
                                    OnMineralLogLoaded?.Invoke(log);
                                });
                            }
                            
                            if (loader.QemScan && fileName.Equals("CUTTINGS_QEMSCAN_1.CSV"))
                            {
                                GetFileDataFromUrl(file.url, (data, success) => {
                                    // QEMSCAN data is passed on as unparsed text, tagged with the
                                    // content id and file name.
                                    OnQemScanLogLoaded?.Invoke(new RawFileData(id, file.fileName, data));
                                });
                            }
                                
                            // Photo strips are not downloaded; only name and URL go to the
                            // handler. A name containing "_u_" marks UV light, any other merge
                            // file white light.
                            if (loader.CuttingsPhoto && fileName.Contains("_cuttings_merge_"))
                            {
                                CuttingsImageType imageType = CuttingsImageType.WhiteLight;
                                if (fileName.Contains("_u_"))
                                    imageType = CuttingsImageType.UvLight;
                                    
                                CuttingsImageStrip imagestrip = new CuttingsImageStrip(file.fileName, file.url, imageType);
                                OnGotCuttingsImageStrip?.Invoke(id, imagestrip);
                            }
                        }
                    }
                }
                
                // Runs for failed responses too, so a later LoadContent for this id sends a new
                // request.
                _activeLoaders.Remove(id);
            });

            return loader;
        }

        /// <summary>
        /// Goes through the attachment listing in GetCpiLogTemp, not through LoadContent.
        /// </summary>
        public void GetCpiLogFromCloud(Guid id)
        {
            GetCpiLogTemp(id);
        }
        
        /// <summary>
        /// Calls onSuccess once for each image attachment whose name contains "_cuttings_merge_",
        /// e.g. "w1_cuttings_merge_u_01.png" gives UvLight; onSuccess is not called on a failed
        /// listing, which is only logged.
        /// </summary>
        public void GetCuttingsImageStripFromCloud(Guid id, Action<CuttingsImageStrip> onSuccess)
        {
            void OnComplete(HTTPRequest request, HTTPResponse response)
            {
                if (response != null && response.IsSuccess)
                {
                    string dataText = response.DataAsText;
                    GetDocumentReferenceModel model = JsonConvert.DeserializeObject<GetDocumentReferenceModel>(dataText);
                    IEnumerable<DocumentReferenceFull> files = model.result.Select(x => new DocumentReferenceFull(x));

                    foreach (DocumentReferenceFull fileRef in files)
                    {
                        if (ImageUtils.IsImage(fileRef.Extension) && fileRef.Name.Contains("_cuttings_merge_"))
                        {
                            CuttingsImageType imageType = CuttingsImageType.WhiteLight;
                            if (fileRef.Name.Contains("_u_"))
                                imageType = CuttingsImageType.UvLight;
                            
                            CuttingsImageStrip imagestrip = new CuttingsImageStrip(fileRef.Name, fileRef.Url, imageType);
                            onSuccess?.Invoke(imagestrip);
                        }
                    }

                    return;
                }
                
                Debug.LogError(HttpExtensions.FormatMessage(response));
            }
            
            MapObject.LoadAttachments(id, OnComplete);
        }

        /// <summary>
        /// True for the exact CPI upload name, or for a .las or .dev name containing "cpi" in any
        /// case. For example "Well_CPI.LAS" lowers to "well_cpi.las" and matches, while
        /// "cpi_data.csv" does not.
        /// </summary>
        public static bool CpiFileNameMatchesCriteria(string fileName)
        {
            if (fileName.Equals(FileNameConstants.CpiUploadName))
                return true;
            if (fileName.ToLower().EndsWith(".las") || fileName.ToLower().EndsWith(".dev"))
            {
                if (fileName.ToLower().Contains("cpi"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Always calls onLoaded once per response: with the text and true on success, or null and
        /// false after logging a failure.
        /// </summary>
        public void GetFileDataFromUrl(string url, Action<string, bool> onLoaded)
        {
            SessionManager.Instance.WebClient.GetContentFromUrl(url, (req, res) => {
                if (res is { IsSuccess: true })
                {
                    onLoaded?.Invoke(res.DataAsText, true);
                    return;
                }
                
                Debug.LogError(HttpExtensions.FormatMessage(res));
                onLoaded?.Invoke(null, false);
            });
        }

        /// <summary>
        /// First asks for a download URL by file id and name, then fetches it through
        /// GetFileDataFromUrl. If the URL request fails, the error is logged and onLoaded is not
        /// called.
        /// </summary>
        public void GetFileData(Guid fileId, string fileName, Action<string, bool> onLoaded) {
            SessionManager.Instance.WebClient.GetDownloadUrl(fileId, fileName, (req, res) => {
                if (res is { IsSuccess: true })
                {
                    var result = JsonConvert.DeserializeObject<GetResult>(res.DataAsText);
                    
                    GetFileDataFromUrl(result.result.ToString(), onLoaded);
                    return;
                }
                
                Debug.LogError(HttpExtensions.FormatMessage(res));
            });
        }

        /// <summary>
        /// Tests the stored URL by downloading from it; if that works the same URL is returned,
        /// otherwise a fresh download URL is requested by id and name. onFailed runs only when that
        /// second request also fails.
        /// </summary>
        public void GetCorrectedFileUrlSasTokenFix(string oldUrl, Guid fileId, string fileName, Action<string> onGotUrl, Action onFailed = null)
        {
            SessionManager.Instance.WebClient.GetContentFromUrl(oldUrl, (req, res) =>
            {
                if (res is { IsSuccess: true })
                {
                    onGotUrl?.Invoke(oldUrl); // Url left at default value
                    return;
                }

                // Unable to access content, fetch new download link
                SessionManager.Instance.WebClient.GetDownloadUrl(fileId, fileName, (a, b) =>
                {
                    if (b is { IsSuccess: true })
                    {
                        var result = JsonConvert.DeserializeObject<GetResult>(b.DataAsText);
                        onGotUrl?.Invoke(result.result.ToString()); // Download link will save overwrite the existing value
                        return;
                    }
                                
                    Debug.LogError(HttpExtensions.FormatMessage(b));
                    onFailed?.Invoke();
                });
            });
        }

        /// <summary>
        /// Same fallback as the URL variant but returns the file text; onGotData gets (null, false)
        /// if the fresh link request fails, or the result of GetFileDataFromUrl otherwise.
        /// </summary>
        public void GetFileDataSasTokenFix(string oldUrl, Guid fileId, string fileName, Action<string, bool> onGotData)
        {
            SessionManager.Instance.WebClient.GetContentFromUrl(oldUrl, (req, res) =>
            {
                if (res is { IsSuccess: true })
                {
                    onGotData?.Invoke(res.DataAsText, true);
                    return;
                }

                // Unable to access content, fetch new download link
                SessionManager.Instance.WebClient.GetDownloadUrl(fileId, fileName, (a, b) =>
                {
                    if (b is { IsSuccess: true })
                    {
                        var result = JsonConvert.DeserializeObject<GetResult>(b.DataAsText);
                    
                        GetFileDataFromUrl(result.result.ToString(), onGotData);
                        return;
                    }
                                
                    Debug.LogError(HttpExtensions.FormatMessage(b));
                    onGotData?.Invoke(null, false);
                });
            });
        }

        /// <summary>
        /// Parses text with the Dev reader, stores the result with an empty source name and returns
        /// it. Parse exceptions propagate, which is why the download callbacks wrap this call in
        /// try/catch.
        /// </summary>
        public ICpiLog LoadCpiRawLogFromText(string text)
        {
            ICpiLog rawLog = CpiLogRaw.NoneExisting;
            
            ILog minLog = _logIoDev.LoadFromStream(text);
            string wellboreName = minLog.WellboreName;
            
            rawLog = new CpiLogRaw(string.Empty, wellboreName, minLog.NullValues, minLog.Units, minLog.Values, minLog.DepthUnitSystem);
            _rawCpiLogs.Add(rawLog);

            return rawLog;
        }
        
        /// <summary>
        /// Loads every Dev log in the folder as a CPI log, naming the source after the folder's
        /// last path segment, e.g. "C:/data/cpi" gives "cpi", then raises OnAllCpiDataLoaded once.
        /// </summary>
        public void LoadAllCpiLogs(string sourceFolder)
        {
            _lasCollectionIo = DataManagerIoFactory.GetLasCollectionIo(DataFormat.Dev);

            IList<ILog> logs = _lasCollectionIo.Load(sourceFolder);

            foreach (ILog log in logs)
            {
                string wellboreName = log.WellboreName;
                
                var logEntry = new CpiLogRaw(
                    Path.GetFileName(sourceFolder), 
                    wellboreName, 
                    log.NullValues,
                    log.Units,
                    log.Values,
                    log.DepthUnitSystem);
                
                _rawCpiLogs.Add(logEntry);
            }
        
            OnAllCpiDataLoaded?.Invoke();
        }

        /// <summary>
        /// The flags are set after LoadContent starts the request, relying on the response being
        /// handled later; Cpi and CuttingsPhoto are left as they were.
        /// </summary>
        public void GetCuttingsLogFromCloud(Guid id)
        {
            ContentLoading loader = LoadContent(id);
            
            loader.Xrf = true;
            loader.Xrd = true;
            loader.QemScan = true;
        }
        
        public ICuttingsXrfLog LoadCuttingsXrfRawFromText(string fileName, string text)
        {
            return CuttingsXrfLog.Parse(fileName, text);
        }
        
        public ICuttingsMineralLog LoadCuttingsXrdRawFromText(string fileName, string text)
        {
            return null;
        }

        /// <summary>
        /// Loads each Dev log in the folder as an XRF log with the log's own file name; unlike the
        /// CPI loader it raises no event.
        /// </summary>
        public void LoadAllCuttingsLogs(string sourceFolder)
        {
            _lasCollectionIo = DataManagerIoFactory.GetLasCollectionIo(DataFormat.Dev);
            
            IList<ILog> logs = _lasCollectionIo.Load(sourceFolder);

            foreach (ILog log in logs)
            {
                string wellboreName = log.WellboreName;
                
                CuttingsXrfLog logEntry = new CuttingsXrfLog(
                    log.FileName, 
                    wellboreName, 
                    log.NullValues,
                    log.Units,
                    log.Values,
                    null,
                    log.DepthUnitSystem);
                
                _rawXrfLogs.Add(logEntry);
            }
        }

        /// <summary>
        /// Exact, case-sensitive wellbore name match against the XRF logs only.
        /// </summary>
        public bool WellHasCuttingsData(string wellboreName)
        {
            return _rawXrfLogs.Any(x => x.WellboreName.Equals(wellboreName));
        }

        /// <summary>
        /// Returns the first XRF log for the wellbore, or null if there is none.
        /// </summary>
        public ICuttingsXrfLog GetCuttingsLogForWell(string wellboreName)
        {
            return _rawXrfLogs.FirstOrDefault(x => x.WellboreName.Equals(wellboreName));
        }
        
        /// <summary>
        /// Returns the live internal list rather than a copy, so later loads appear in it and
        /// changes by callers affect this manager.
        /// </summary>
        public IList<ICpiLog> GetCpiLogs()
        {
            return _rawCpiLogs;
        }

        public IList<ICuttingsXrfLog> GetCuttingsXrfLogs()
        {
            return _rawXrfLogs;
        }

        /// <summary>
        /// Splits on the first dot only, so "A.B.CSV" tests "A"; the suffix comparison is
        /// case-sensitive.
        /// </summary>
        private static bool FileNameIsSpecific(ILogInfo logInfo, string fileEnding)
        {
            return logInfo.Name.Split('.', StringSplitOptions.None)[0].EndsWith(fileEnding);
        }

        private static LogFileExtension GetLogfileExtension(DocumentReferenceFull docRef)
        {
            switch (docRef.Extension.ToLower())
            {
                case ".las":
                    return LogFileExtension.Las;
                case ".csv":
                    return LogFileExtension.Csv;
                case ".dev":
                    return LogFileExtension.Dev;
                default:
                    return LogFileExtension.None;
            }
        }

        /// <summary>
        /// Tags are checked before names, in a fixed order, so a tag containing both "cpi" and
        /// "xrf" gives Cpi. Without a matching tag, names are checked: "minpred_x.csv" gives
        /// QemScan, while an untagged "qemscan_x.las" gets no QEMSCAN match because it is not CSV
        /// and ends as None unless its name contains "toc" or "speccam".
        /// </summary>
        private static LogType GetLogType(DocumentReferenceFull docRef)
        {
            string docTag = docRef.Tag.ToLower();
            string docName = docRef.Name.ToLower();
            LogFileExtension docExt = GetLogfileExtension(docRef);

            if (docTag.Contains("cpi"))
            {
                return LogType.Cpi;
            }
            if (docTag.Contains("xrf"))
            {
                return LogType.Xrf;
            }
            if (docTag.Contains("xrd"))
            {
                return LogType.Xrd;
            }
            if (docTag.Contains("qemscan"))
            {
                return LogType.QemScan;
            }
            if (docTag.Contains("speccam"))
            {
                return LogType.SpecCam;
            }
            if (docTag.Contains("toc"))
            {
                return LogType.Toc;
            }
            if (docTag.Contains("drillingparameterlog"))
            {
                return LogType.DrllingParameterLog;
            }
            if (docTag.Contains("compositelog"))
            {
                return LogType.CompositeLog;
            }
            // Hack to fix missing tag on quemscan log
            if (docName.Contains("minpred_"))
            {
                return LogType.QemScan;
            }
            if (docName.Contains("qemscan") && docExt == LogFileExtension.Csv)
            {
                // An untagged QEMSCAN CSV is still accepted, but the missing tag is logged.
                Debug.LogError("Qemscan-log '" + docRef.Name + "' is missing tag");
                return LogType.QemScan;
            }
            if (docName.Contains("toc"))
            {
                return LogType.Toc;
            }
            if (docName.Contains("speccam"))
            {
                return LogType.SpecCam;
            }

            return LogType.None;
        }
    }
}
