/*
 * Keeps an in-memory list of prospects and moves them between JSON text, the cloud web client,
 * GeoJSON drawing features and Excel files. Local changes such as adding, updating or parsing a
 * prospect write to the shared list, and adds and updates then upload the prospect. The upload
 * retries failed requests, tracking each request in a shared dictionary. Loading raw data, saving
 * and deleting all run as chains of asynchronous web requests through
 * SessionManager.Instance.WebClient, and each step starts the next one inside its callback.
 * Results reach callers only through the callbacks they pass in, never through return values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BestHTTP;
using GeoJSON.Net.Feature;
using Dorvorio.IO.NOD.Prospects;
using Dorvorio.IO.utils;
using Dorvorio.Models.API.Content;
using Dorvorio.Models.API.Filter;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.NOD.Prospect;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Core.Managers.ContentManagers
{
    public class ProspectManager : IProspectManager, IExportManager, IDeleteManager
    {
        /// <summary>
        /// Parser that turns prospect JSON into INpdProspect instances. It is created once in the
        /// constructor and shared by every load path: pasted text, a Cosmos record and a downloaded
        /// blob file.
        /// </summary>
        private readonly INpdProspectIo _ioNpdProspect;
        /// <summary>
        /// In-memory cache of prospects. Lookups by ContentId take the first match. Only
        /// LoadProspectFromText, AddProspect and UpdateProspect write to it; cloud loads and
        /// deletes leave it unchanged.
        /// </summary>
        private readonly List<INpdProspect> _npdProspects;

        /// <summary>
        /// Raised after LoadProspectFromText stores a prospect, with a one-element array holding
        /// that prospect's ContentId.
        /// </summary>
        public Action<Guid[]> OnProspectAdded { get; set; }

        public Action<Dictionary<string, object>> OnGotTableData { get; set; }

        /// <summary>
        /// Chooses which Excel writer GetProspectExcelIo builds. Nothing in this class reassigns
        /// it, so exports use the ClosedXML writer.
        /// </summary>
        private ExportFramework ExportType = ExportFramework.ClosedXML;

        /// <summary>
        /// Compared with a request's stored failure count in SaveProspectApi. Because the check is
        /// i &lt;= MaxRetries, one request can be resent up to six times in total (see the trace
        /// there).
        /// </summary>
        private const int MaxRetries = 5;

        /// <summary>
        /// Save callback: it receives the drawing feature built from the prospect that was sent and
        /// whether that attempt succeeded.
        /// </summary>
        public delegate void OnSaveToCloudFinishedDelegate(Feature f, bool success);

        private enum ExportFramework
        {
            OpenXML = 0,
            ClosedXML = 1
        }

        /// <summary>
        /// Count of failed upload attempts, keyed by the request object itself, so a resent request
        /// keeps its count from one attempt to the next.
        /// </summary>
        private readonly Dictionary<HTTPRequest, int> _retryRequests = new Dictionary<HTTPRequest, int>();

        public ProspectManager()
        {
            _ioNpdProspect = new NpdProspectIoJsonNet();
            _npdProspects = new List<INpdProspect>();
        }

        /// <summary>
        /// Parses before touching any state. A parse failure is logged and rethrown, so nothing is
        /// added to the cache and OnProspectAdded does not fire.
        /// </summary>
        public void LoadProspectFromText(string jsonText)
        {
            try
            {
                INpdProspect npdProspect = _ioNpdProspect.LoadFromText(jsonText);
                _npdProspects.Add(npdProspect);
                OnProspectAdded?.Invoke(new[] {npdProspect.ContentId});
            }
            catch (Exception exception)
            {
                Debug.LogError(exception);
                throw ;
            }
        }

        public void Export(string destination, List<Guid> ids)
        {
        }

        /// <summary>
        /// The platform switcher first asks for a destination path. If the user cancels, onFinished
        /// is never called. Otherwise the template stream and this one prospect are written to the
        /// path, and onFinished gets (true, path) or (false, message).
        /// </summary>
        public void ExportToExcel(Stream excelTemplate, string fileName, INpdProspect prospect, Action<bool, string> onFinished)
        {
            PlatformSpecificCodeSwitcher.ExportExcelFile(
                fileName,
                (cancelled, path) =>
                {
                    if (cancelled)
                    {
                        return;
                    }

                    try
                    {
                        GetProspectExcelIo().ExportAsExcelFileStream(path, excelTemplate, new[] {prospect});
                        onFinished?.Invoke(true, path);
                    }
                    catch (IOException exception)
                    {
                        // Every IOException, whatever its cause, is reported with this fixed text.
                        // The exception itself is neither logged nor passed on.
                        onFinished?.Invoke(false, "Unable to override open file.");
                    }
                    catch (Exception exception)
                    {
                        // Any other exception passes its own message, or an empty string when that
                        // is null, and is logged.
                        onFinished?.Invoke(false, exception.Message ?? "");
                        Debug.LogError(exception.Message);
                    }
                });

            // Builds a new writer for each export, based on ExportType. A value outside the two
            // cases throws ArgumentOutOfRangeException inside the try above, so it reaches
            // onFinished through the generic catch.
            IProspectExcelIo GetProspectExcelIo()
            {
                switch (ExportType)
                {
                    case ExportFramework.OpenXML:
                        return new ProspectExcelIoOpenXml();
                    case ExportFramework.ClosedXML:
                        return new ProspectExcelIoClosedXml();
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Stores the prospect locally before uploading, so it stays in the cache even if every
        /// upload attempt fails.
        /// </summary>
        public void AddProspect(INpdProspect newProspect, OnSaveToCloudFinishedDelegate callback)
        {
            _npdProspects.Add(newProspect);
            SaveProspectApi(newProspect, callback);
        }

        /// <summary>
        /// Replaces the first cached prospect whose ContentId equals idToReplace, keeping its
        /// position in the list; with no match the new data is appended. Either way the new data is
        /// then uploaded as in AddProspect. idToReplace need not equal newProspectData.ContentId.
        /// </summary>
        public void UpdateProspect(Guid idToReplace, INpdProspect newProspectData,
            OnSaveToCloudFinishedDelegate callback)
        {
            var npdProspect = _npdProspects.FirstOrDefault(x => x.ContentId.Equals(idToReplace));
            if (npdProspect != null)
            {
                var index = _npdProspects.IndexOf(npdProspect);
                _npdProspects[index] = newProspectData;
            }
            else
            {
                _npdProspects.Add(newProspectData);
            }

            SaveProspectApi(newProspectData, callback);
        }

        /// <summary>
        /// Looks up the raw record in two stages. First it searches for a ProspectRaw item whose
        /// ReferenceContentId is id. If the search fails, returns no model or finds nothing, it
        /// falls back to the file-based path in TryLoadRawDataFromBlob.
        /// </summary>
        public void GetNpdProspectRawFromCloud(Guid id, Action<INpdProspect, bool> onLoaded)
        {
            var searchFilterDto = new SearchFilterDto(
                new QueryParameterDto("AND", "ContentType", "=", "ProspectRaw"),
                new QueryParameterDto("AND", "ReferenceContentId", "=", id));

            SessionManager.Instance.WebClient.Search(searchFilterDto, (_, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    // The search response wraps its items in a result field, and that field is
                    // read again as an array of JSON objects.
                    var cosmosModel = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText);
                    if (cosmosModel != null)
                    {
                        var results = JsonConvert.DeserializeObject<JObject[]>(cosmosModel.result.ToString());
                        // Only zero or one match is handled. With zero it falls back to the blob;
                        // with one it parses the Cosmos record directly, and onLoaded gets the
                        // prospect with true when parsing returns an object.
                        if (results is {Length: <= 1})
                        {
                            if (results?.Length == 0)
                            {
                                TryLoadRawDataFromBlob(id, onLoaded);
                            }
                            else if (results != null)
                            {
                                var jBeneath = results[0].ToString();
                                INpdProspect npdProspect = _ioNpdProspect.LoadFromRawDataCosmos(jBeneath);
                                if (npdProspect != null)
                                {
                                    onLoaded.Invoke(npdProspect, true);
                                }
                            }
                        }
                    }
                    else
                    {
                        TryLoadRawDataFromBlob(id, onLoaded);
                    }
                }
                else
                {
                    TryLoadRawDataFromBlob(id, onLoaded);
                }
            });
        }

        /// <summary>
        /// Four chained requests: the content entry for id, then the file named rawdata.json inside
        /// it, then a download URL for that file, then the file text, which is parsed with
        /// LoadFromText. The file name is compared in lower case, so "RawData.json" also matches. A
        /// failed request, or a missing file, is logged and reported as (null, false).
        /// </summary>
        private void TryLoadRawDataFromBlob(Guid id, Action<INpdProspect, bool> onLoaded)
        {
            SessionManager.Instance.WebClient.GetContent(id, (_, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    var documentModel = JsonConvert.DeserializeObject<GetSingleContentModel>(res.DataAsText);
                    if (documentModel is {success: true})
                    {
                        var file = documentModel.result.files.FirstOrDefault(f => f.fileName.ToLower() == "rawdata.json");
                        if (file != null)
                        {
                            // Asks for the download URL using the id stored in the returned
                            // document, not the id argument.
                            SessionManager.Instance.WebClient.GetDownloadUrl(Guid.Parse(documentModel.result.id),
                                file.fileName, (_, res2) =>
                                {
                                    if (res2 != null && res2.IsSuccess)
                                    {
                                        var downloadUrlRes = JsonConvert.DeserializeObject<GetDownloadUrlModel>(res2.DataAsText);
                                        if (downloadUrlRes != null)
                                        {
                                            SessionManager.Instance.WebClient.GetContentFromUrl(downloadUrlRes.result, (_, res3) =>
                                            {
                                                if (res3.IsNonNullAndSuccess())
                                                {
                                                    INpdProspect npdProspect = _ioNpdProspect.LoadFromText(res3.DataAsText);
                                                    onLoaded.Invoke(npdProspect, true);
                                                }
                                                else
                                                {
                                                    Debug.LogError(res3.FormatMessage());
                                                    onLoaded?.Invoke(null, false);
                                                }
                                            });
                                        }
                                    }
                                    else
                                    {
                                        Debug.LogError(res2.FormatMessage());
                                        onLoaded?.Invoke(null, false);
                                    }
                                });
                        }
                        else
                        {
                            Debug.LogError($"Can't find rawdata.json of prospect with id: {id}");
                            onLoaded?.Invoke(null, false);
                        }
                    }
                }
                else
                {
                    Debug.LogError(res.FormatMessage());
                    onLoaded?.Invoke(null, false);
                }
            });
        }
        
        /// <summary>
        /// Builds one GeoJSON feature from the prospect's multipolygon. The polygon's
        /// latitude/longitude midpoint is converted to a UTM coordinate, and that coordinate goes
        /// into the base properties together with type, id and name. Type and Play are then added,
        /// and a bounding box computed from the same geometry is attached.
        /// </summary>
        public Feature GetDrawingData(INpdProspect prospect)
        {
            var latLonMidPoint = GeoJsonUtils.FindMidPointLatLonPosition(prospect.GetMultiPolygon());
            var utmCoordinate = GeoConversions.LatLonToUtmCoordinate(latLonMidPoint.Latitude, latLonMidPoint.Longitude);
            var template = prospect;
            var properties = FeatureExtensions.CreateBaseProperties(prospect.ContentType, prospect.ContentId, prospect.Name, DataType.Prospect, utmCoordinate);
            properties.Add("Type", template.ProspectType);
            properties.Add("Play", template.Play);
            var drawingFeature = new Feature(prospect.GetMultiPolygon(), properties);
            GeoJsonUtils.CreateAndAddBoundingBox(drawingFeature, drawingFeature.Geometry);
            return drawingFeature;
        }

        /// <summary>
        /// Makes one feature per prospect, in input order; an empty list gives an empty list.
        /// </summary>
        public List<Feature> GetDrawingData(List<INpdProspect> prospects)
        {
            return prospects.Select(GetDrawingData).ToList();
        }

        /// <summary>
        /// Searches only the local cache and returns the first prospect with that id, or null; the
        /// cloud is not queried.
        /// </summary>
        public INpdProspect GetNpdProspectById(Guid id)
        {
            return _npdProspects.FirstOrDefault(x => x.ContentId.Equals(id));
        }

        /// <summary>
        /// Returns the cache list itself, not a copy, so adding or removing through it changes what
        /// this manager holds.
        /// </summary>
        public IList<INpdProspect> GetAllNpdProspects()
        {
            return _npdProspects;
        }

        /// <summary>
        /// Each read builds a new array, so changing a returned array does not affect later reads.
        /// </summary>
        public string[] GetProspectKeys => CreateProspectKeys();

        /// <summary>
        /// Builds a new array on each read, as GetProspectKeys does.
        /// </summary>
        public string[] GetProspectAutoMapKeys => CreateProspectAutoMapKeys();

        /// <summary>
        /// The upload target is fixed: folder, file name and country are constants here, and only
        /// the tenant name comes from the current session.
        /// </summary>
        public void SaveProspectApi(INpdProspect prospect, OnSaveToCloudFinishedDelegate callback)
        {
            var folderName = "ImportModal";
            var tenantName = SessionManager.Instance.CurrentUserTenantName;
            var fileName = "prospect_import.json";
            var country = Dorvorio.Shared.Models.Generic.Countries.Country.Norway;
            
            SessionManager.Instance.WebClient.CreateOrUpdateProspect(prospect, folderName, tenantName, country, fileName,
                (req, res) =>
                {
                    // On success the callback gets the prospect's drawing feature and true.
                    if (res.IsNonNullAndSuccess())
                    {
                        callback?.Invoke(GetDrawingData(prospect), true);
                    }
                    else
                    {
                        // Retry trace: on the first failure the request is not yet tracked, so it
                        // is added with 0; the post-increment logs "Retries: 0", stores 1 and
                        // resends. Later failures find counts 1 through 5, log that count, store
                        // one more and resend. When a failure finds 6, the request is not sent
                        // again, which makes six resends at most.
                        if (_retryRequests.TryGetValue(req, out int i))
                        {
                            if (i <= MaxRetries)
                            {
                                int currentRetries = _retryRequests[req]++;
                                Debug.Log($"Failed uploading prospect: {prospect.Name}. Retries: {currentRetries}");
                                req.Send();
                            }
                        }
                        else
                        {
                            _retryRequests.Add(req, 0);
                            int currentRetries = _retryRequests[req]++;
                            Debug.Log($"Failed uploading prospect: {prospect.Name}. Retries: {currentRetries}");
                            req.Send();
                        }
                        
                        // Runs on every failed response, including ones that were just resent. A
                        // caller can therefore see false several times and later true for the same
                        // prospect.
                        callback?.Invoke(GetDrawingData(prospect), false);
                        Debug.LogError($"{nameof(ProspectManager)}.{nameof(SaveProspectApi)} failed. {res.FormatMessage()}");
                    }
                });
        }

        /// <summary>
        /// Column names in a fixed order. Every name with an underscore starts with one of the five
        /// group prefixes from CreateProspectAutoMapKeys, followed by the field name.
        /// </summary>
        private string[] CreateProspectKeys()
        {
            var keys = new List<string>();
            
            keys.Add("Name");
            keys.Add("Block");
            keys.Add("ProspectType");
            keys.Add("Case");
            keys.Add("ReportedByCompany");
            keys.Add("ReferenceDocument");
            keys.Add("AssessmentYear");
            keys.Add("CaseNumber");
            keys.Add("StructuralElement");
            keys.Add("TypeOfTrap");
            keys.Add("WaterDepthMeterMsl");
            keys.Add("SeismicDatabase");
            keys.Add("InPlaceResources_GasMainPhase_LowP90");
            keys.Add("InPlaceResources_GasMainPhase_BaseMean");
            keys.Add("InPlaceResources_GasMainPhase_BaseMode");
            keys.Add("InPlaceResources_GasMainPhase_HighP10");
            keys.Add("InPlaceResources_GasAssociatedPhase_LowP90");
            keys.Add("InPlaceResources_GasAssociatedPhase_BaseMean");
            keys.Add("InPlaceResources_GasAssociatedPhase_BaseMode");
            keys.Add("InPlaceResources_GasAssociatedPhase_HighP10");
            keys.Add("InPlaceResources_OilMainPhase_LowP90");
            keys.Add("InPlaceResources_OilMainPhase_BaseMean");
            keys.Add("InPlaceResources_OilMainPhase_BaseMode");
            keys.Add("InPlaceResources_OilMainPhase_HighP10");
            keys.Add("InPlaceResources_OilAssociatedPhase_LowP90");
            keys.Add("InPlaceResources_OilAssociatedPhase_BaseMean");
            keys.Add("InPlaceResources_OilAssociatedPhase_BaseMode");
            keys.Add("InPlaceResources_OilAssociatedPhase_HighP10");
            keys.Add("RecoverableResources_GasMainPhase_LowP90");
            keys.Add("RecoverableResources_GasMainPhase_BaseMean");
            keys.Add("RecoverableResources_GasMainPhase_BaseMode");
            keys.Add("RecoverableResources_GasMainPhase_HighP10");
            keys.Add("RecoverableResources_GasAssociatedPhase_LowP90");
            keys.Add("RecoverableResources_GasAssociatedPhase_BaseMean");
            keys.Add("RecoverableResources_GasAssociatedPhase_BaseMode");
            keys.Add("RecoverableResources_GasAssociatedPhase_HighP10");
            keys.Add("RecoverableResources_OilMainPhase_LowP90");
            keys.Add("RecoverableResources_OilMainPhase_BaseMean");
            keys.Add("RecoverableResources_OilMainPhase_BaseMode");
            keys.Add("RecoverableResources_OilMainPhase_HighP10");
            keys.Add("RecoverableResources_OilAssociatedPhase_LowP90");
            keys.Add("RecoverableResources_OilAssociatedPhase_BaseMean");
            keys.Add("RecoverableResources_OilAssociatedPhase_BaseMode");
            keys.Add("RecoverableResources_OilAssociatedPhase_HighP10");
            keys.Add("Reservoir_ReservoirChronoFrom");
            keys.Add("Reservoir_ReservoirChronoTo");
            keys.Add("Reservoir_ReservoirLithoFrom");
            keys.Add("Reservoir_ReservoirLithoTo");
            keys.Add("Reservoir_SourceRockChronoPrimary");
            keys.Add("Reservoir_SourceRockChronoSecondary");
            keys.Add("Reservoir_SourceRockLithoPrimary");
            keys.Add("Reservoir_SourceRockLithoSecondary");
            keys.Add("Reservoir_SealChrono");
            keys.Add("Reservoir_SealLitho");
            keys.Add("Probability_TotalCase");
            keys.Add("Probability_OilCase");
            keys.Add("Probability_GasCase");
            keys.Add("Probability_OilAndGasCase");
            keys.Add("Probability_ReservoirP1");
            keys.Add("Probability_TrapP2");
            keys.Add("Probability_ChargeP3");
            keys.Add("Probability_RetentionP4");
            keys.Add("Parameters_DepthToTopOfProspect_Base");
            keys.Add("Parameters_AreaOfClosure_Base");
            keys.Add("Parameters_ReservoirThickness_Base");
            keys.Add("Parameters_HcColumnInProspect_Base");
            keys.Add("Parameters_GrossRockVol_Base");
            keys.Add("Parameters_NetGross_Base");
            keys.Add("Parameters_Porosity_Base");
            keys.Add("Parameters_Permeability_Base");
            keys.Add("Parameters_WaterSaturation_Base");
            keys.Add("Parameters_Bg_Base");
            keys.Add("Parameters_Bo_Base");
            keys.Add("Parameters_GorFreeGas_Base");
            keys.Add("Parameters_GorOil_Base");
            keys.Add("Parameters_RecovOilMain_Base");
            keys.Add("Parameters_RecovGasAss_Base");
            keys.Add("Parameters_RecovGasMain_Base");
            keys.Add("Parameters_RecovLiquidAss_Base");
            keys.Add("TemperatureTopRes");
            keys.Add("PressureTopRes");
            keys.Add("CutoffCriteria1");
            keys.Add("CutoffCriteria2");
            keys.Add("CutoffCriteria3");
            keys.Add("Source");
            keys.Add("Evaluation");
            keys.Add("Result");
            keys.Add("MainRisk");
            keys.Add("Play");
            keys.Add("BelongsToLicence");
            keys.Add("GeoxId");
            keys.Add("RepId");
            keys.Add("Comments");
            keys.Add("ObjectId");

            return keys.ToArray();
        }
        
        /// <summary>
        /// The five group prefixes that come before the underscore in the grouped names from
        /// CreateProspectKeys.
        /// </summary>
        private string[] CreateProspectAutoMapKeys()
        {
            var mapKeys = new List<string>();
            mapKeys.Add("Parameters");
            mapKeys.Add("Reservoir");
            mapKeys.Add("InPlaceResources");
            mapKeys.Add("RecoverableResources");
            mapKeys.Add("Probability");
            return mapKeys.ToArray();
        }

        /// <summary>
        /// Runs DeleteSingle for each id and keeps only the first message reported for each
        /// outcome. The result is decided from the entries in actions once every delete has
        /// reported.
        /// </summary>
        public void DeleteMultiple(List<Guid> ids, Action<bool, string> onFinished)
        {
            var actions = new Dictionary<bool, string>();
            // Counts deletes still outstanding. Each callback decrements it, and Report runs when
            // it reaches zero, which needs DeleteSingle to call onFinished exactly once per id.
            // Example: ids A, B, C with B failing with "x": remaining goes 3, 2, 1, 0, actions
            // ends as {true: success text, false: "x"}, and Report sends (false, "x").
            var remaining = ids.Count;

            // With an empty list no delete runs, actions stays empty, and Report sends success at
            // once.
            if (remaining == 0)
            {
                Report();
                return;
            }

            foreach (var id in ids)
            {
                DeleteSingle(id, (success, message) =>
                {
                    if (!actions.ContainsKey(success))
                    {
                        actions.Add(success, message);
                    }

                    if (--remaining == 0)
                    {
                        Report();
                    }
                });
            }

            void Report()
            {
                // A single failure makes the whole batch fail, reported with the first failure
                // message received. Success messages from individual deletes are never shown.
                if (actions.ContainsKey(false))
                {
                    onFinished?.Invoke(false, actions[false]);
                }
                else
                {
                    onFinished?.Invoke(true, "Delete operation was successful.");
                }
            }
        }

        /// <summary>
        /// Starts three lookups at once, with no order between them: filter data, info panel data
        /// and raw data. Only the raw-data chain calls onFinished. The filter-data and info-panel
        /// deletions are only logged, and their outcome does not change the reported result.
        /// </summary>
        public void DeleteSingle(Guid id, Action<bool, string> onFinished)
        {
            SessionManager.Instance.WebClient.GetFilterDataForContent(id, (req, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    var content = JsonConvert.DeserializeObject<GetFilterDataForContentModel>(res.DataAsText);
                    if (content != null)
                    {
                        foreach (var filterDataDto in content.result)
                        {
                            // Guid.Parse throws if a returned ContentId is not a GUID, and that
                            // exception is raised inside this web callback.
                            var filterId = Guid.Parse(filterDataDto.ContentId);
                            // Deletes each filter-data item from Cosmos first; its content entry
                            // is deleted only after that succeeds.
                            SessionManager.Instance.WebClient.DeleteCosmosItem(filterId,
                                ContentTypeConstants.FilterData,
                                FileNameConstants.FilterDataFileName, (req, res2) =>
                                {
                                    Debug.Log($"Prospect FilterData Cosmos Item deleted with a result of {res2?.StatusCode}: {res2?.Message}");
                                    if (res2 != null && res2.IsSuccess)
                                    {
                                        SessionManager.Instance.WebClient.DeleteContent(filterId, (_, res3) =>
                                        {
                                            Debug.Log(
                                                $"FilterData Content deleted with a result of {res3?.StatusCode} {res3?.Message}.");
                                        });
                                    }
                                });
                        }
                    }
                }
            });
            
            SessionManager.Instance.WebClient.GetInfoPanelDataForContent(id, (req, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    var content = JsonConvert.DeserializeObject<GetInfoPanelFromCosmosModel>(res.DataAsText);
                    if (content != null)
                    {
                        foreach (var infoPanelViewModelDto in content.result)
                        {
                            var infoPanelId = Guid.Parse(infoPanelViewModelDto.ContentId);
                            // Uses the same order as the filter data: Cosmos item first, then the
                            // content entry only when the item delete succeeds.
                            SessionManager.Instance.WebClient.DeleteCosmosItem(infoPanelId,
                                ContentTypeConstants.InfoPanel,
                                FileNameConstants.InfoPanelDataFileName, (req, res2) =>
                                {
                                    Debug.Log($"Prospect InfoPanel Cosmos Item deleted with a result of {res2?.StatusCode}: {res2?.Message}");
                                    if (res2 != null && res2.IsSuccess)
                                    {
                                        SessionManager.Instance.WebClient.DeleteContent(infoPanelId, (_, res3) =>
                                        {
                                            Debug.Log(
                                                $"InfoPanel Content deleted with a result of {res3?.StatusCode} {res3?.Message}.");
                                        });
                                    }
                                });
                        }
                    }
                }
            });

            SessionManager.Instance.WebClient.GetRawDataForContent(ContentTypeConstants.Prospect, id, (req, res) =>
            {
                if (res.IsNonNullAndSuccess())
                {
                    var content = JsonConvert.DeserializeObject<GetRawDataModel>(res.DataAsText);
                    if (content != null)
                    {
                        // The prospect's own drawing item and content are removed once, after
                        // every raw record's content is deleted, or at once when there are none.
                        var pending = content.result.Length;
                        // Starts true and is ANDed with each raw record's outcome, so one failure
                        // keeps it false.
                        var allRawDeleted = true;
                        if (pending == 0)
                        {
                            DeleteProspectItem();
                        }

                        foreach (var result in content.result)
                        {
                            // The raw record's id comes from its ContentId JSON field.
                            var rawId = Guid.Parse(result["ContentId"].ToString());
                            SessionManager.Instance.WebClient.DeleteCosmosItem(rawId,
                                ContentTypeConstants.ProspectRaw,
                                FileNameConstants.RawDataFileName, (req, res2) =>
                                {
                                    Debug.Log($"Prospect RawData Cosmos Item deleted with a result of {res2?.StatusCode}: {res2?.Message}");

                                    if (res2 != null && res2.IsSuccess)
                                    {
                                        SessionManager.Instance.WebClient.DeleteContent(rawId, (_, res3) =>
                                        {
                                            Debug.Log(
                                                $"Prospect RawData Content deleted with a result of {res3?.StatusCode} {res3?.Message}.");
                                            OnRawDeleted(res3 != null && res3.IsSuccess);
                                        });
                                    }
                                    else
                                    {
                                        // A failed Cosmos delete counts as a failed record and
                                        // skips the content delete, yet it still decrements
                                        // pending, so the countdown finishes.
                                        OnRawDeleted(false);
                                    }
                                });
                        }

                        // Example: with two raw records where the first succeeds and the second
                        // fails, pending goes 2 to 1 and returns, then 1 to 0 with allRawDeleted
                        // false. onFinished then gets the failure, and the prospect's own item is
                        // left in place.
                        void OnRawDeleted(bool ok)
                        {
                            allRawDeleted &= ok;
                            if (--pending > 0)
                            {
                                return;
                            }

                            if (allRawDeleted)
                            {
                                DeleteProspectItem();
                            }
                            else
                            {
                                onFinished?.Invoke(false, "Unable to delete prospect raw data.");
                            }
                        }
                    }
                    else
                    {
                        // The raw-data response parsed to no model, so nothing is deleted and the
                        // failure is reported.
                        onFinished?.Invoke(false, "Unable to read prospect raw data.");
                    }
                }
                else
                {
                    // The lookup itself failed; its message, or an empty string, goes back to the
                    // caller.
                    onFinished?.Invoke(false, res?.Message ?? "");
                }
            });

            // Final step: deletes the prospect's drawing-data Cosmos item, then its content entry.
            // onFinished gets true only when both succeed, and otherwise false with the failing
            // response's message or an empty string.
            void DeleteProspectItem()
            {
                SessionManager.Instance.WebClient.DeleteCosmosItem(id,
                    ContentTypeConstants.Prospect,
                    FileNameConstants.DrawingDataFileName,
                    (_, res4) =>
                    {
                        Debug.Log($"Prospect DrawingData Cosmos Item deleted with a result of {res4?.StatusCode}: {res4?.Message}");
                        if (res4 != null && res4.IsSuccess)
                        {
                            SessionManager.Instance.WebClient.DeleteContent(id,
                                (_, res5) =>
                                {
                                    Debug.Log(
                                        $"Prospect deleted with a result of {res5?.StatusCode} {res5?.Message}.");
                                    if (res5 != null && res5.IsSuccess)
                                    {
                                        onFinished?.Invoke(true, "Delete operation was successful.");
                                    }
                                    else
                                    {
                                        onFinished?.Invoke(false, res5?.Message ?? "");
                                    }
                                });
                        }
                        else
                        {
                            onFinished?.Invoke(false, res4?.Message ?? "");
                        }
                    });
            }
        }
    }
}
