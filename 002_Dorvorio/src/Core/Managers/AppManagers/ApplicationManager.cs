/*
 * Keeps a local list of application areas and saves each added or updated area to the cloud
 * through the session's web client. Raw area data is loaded from a content search first, with a
 * fallback that downloads a "rawdata.json" file attached to the content. Excel export and area
 * deletion are also handled here. Every cloud call is asynchronous, so results reach the caller
 * only through the callbacks passed in. A delete removes linked filter, info-panel and raw-data
 * records before the area itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BestHTTP;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.IO;
using Dorvorio.IO.NOD.Applications;
using Dorvorio.IO.utils;
using Dorvorio.Models.API.Content;
using Dorvorio.Models.API.Filter;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ApplicationAreas;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Generic.Countries;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.GeoJson.Models;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.NOD;
using Dorvorio.Shared.Models.NOD.Applications;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MultiPolygon = GeoJSON.Net.Geometry.MultiPolygon;

namespace Dorvorio.Core.Managers.AppManagers {
    /// <summary>
    /// Implements both the application and delete manager interfaces, so deletion of application
    /// areas runs through the same entry points as other deletable content.
    /// </summary>
    public class ApplicationManager : IApplicationManager, IDeleteManager {
        /// <summary>
        /// Parser for raw area data: the cloud search path uses its Cosmos loader and the blob path
        /// uses its text loader.
        /// </summary>
        private readonly IApplicationAreaIo _applicationAreaIo = new ApplicationAreaIoJsonNet();
        /// <summary>
        /// In-memory copy of areas added or updated through this manager; it is only written here,
        /// while the cloud remains where the data is saved.
        /// </summary>
        private readonly List<IApplicationArea> _areas = new List<IApplicationArea>();

        /// <summary>
        /// Chooses which exporter GetExporter builds; only ClosedXML has a case there.
        /// </summary>
        private ExportFramework ExportType = ExportFramework.ClosedXML;

        /// <summary>
        /// Builds a new 16-element array on every access, so callers can change their copy without
        /// affecting later reads.
        /// </summary>
        public string[] GetApplicationAreaKeys =>
            new List<string> {
                "Name",
                "Blocks",
                "Operator",
                "Region",
                "ApplicationYear",
                "Stratigraphic",
                "StratigraphicDelimitation",
                "ApplicationNo",
                "LicenseReferenceForAdditionalAcreage",
                "ApplicationDeliveredBy",
                "FeePaidBy",
                "Comments",
                "ObjectId",
                "ApplicationId",
                "ExpectedDateGranted",
                "ExpectedDateValidTo"
            }.ToArray();

        /// <summary>
        /// Appends without checking for an existing ContentId, so adding the same area twice leaves
        /// two local entries, although both saves go to the same cloud call.
        /// </summary>
        public void AddApplication(IApplicationArea area, OnSaveToCloudFinishedDelegate callback) {
            _areas.Add(area);
            SaveApplicationAreaApi(area, callback);
        }

        /// <summary>
        /// Replaces the cached entry in place so its position in the list is kept; an unknown id is
        /// treated as a new area and appended.
        /// </summary>
        public void UpdateApplication(Guid idToReplace, IApplicationArea area, OnSaveToCloudFinishedDelegate callback) {
            // Only the first match is replaced; if duplicates exist from earlier AddApplication
            // calls, later ones stay in the list.
            var oldArea = _areas.FirstOrDefault(x => x.ContentId.Equals(idToReplace));

            if (oldArea != null) {
                var index = _areas.IndexOf(oldArea);
                _areas[index] = area;
            } else {
                _areas.Add(area);
            }

            SaveApplicationAreaApi(area, callback);
        }

        /// <summary>
        /// Looks the raw data up by search first, and hands over to TryLoadRawDataFromBlob when the
        /// request fails, the body can't be read as a model, or the search returns no items.
        /// </summary>
        public void GetApplicationAreaRawFromCloud(Guid id, Action<IApplicationArea, bool> onLoaded) {
            // Both conditions are joined with AND, so only items of type ApplicationAreaRaw that
            // reference the given area id match.
            var searchFilterDto = new SearchFilterDto(new QueryParameterDto("AND", "ContentType", "=", "ApplicationAreaRaw"), new QueryParameterDto("AND", "ReferenceContentId", "=", id));

            SessionManager.Instance.WebClient.Search(searchFilterDto, (_, res) => {
                if (res.IsNonNullAndSuccess()) {
                    var model = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText);

                    if (model != null) {
                        // The search result is re-serialised and parsed as a JSON array so each
                        // item can be passed on as raw text.
                        var filterData = JsonConvert.DeserializeObject<JObject[]>(model.result.ToString());

                        // An empty array means no raw record exists in the search store; exactly
                        // one item is loaded from that store directly.
                        if (filterData == null || filterData.Length <= 1) {
                            if (filterData != null && filterData.Length == 0) {
                                // no raw data in cosmos, try loading from blob
                                TryLoadRawDataFromBlob(id, onLoaded);
                                return;
                            }

                            if (filterData != null) {
                                // if raw data exists in cosmos
                                var applicationArea = _applicationAreaIo.LoadFromRawDataCosmos(filterData[0].ToString());
                                if (applicationArea != null) {
                                    onLoaded(applicationArea, true);
                                }
                            }
                        }
                    } else {
                        // else try loading from blob
                        TryLoadRawDataFromBlob(id, onLoaded);
                    }
                } else {
                    // else try loading from blob
                    TryLoadRawDataFromBlob(id, onLoaded);
                }
            });
        }

        /// <summary>
        /// The file name is the area's ApplicationId plus "_ApplicationData"; the save location
        /// comes from the platform dialog, and nothing is reported if the user cancels.
        /// </summary>
        public void ExportToExcel(Stream excelTemplate, IApplicationArea area, List<ProspectRowData> resources, Action<bool, string> onFinished) {
            // The export runs inside the dialog callback, because the target path exists only once
            // the user has chosen it.
            PlatformSpecificCodeSwitcher.ExportExcelFile(area.ApplicationId + "_ApplicationData", (cancelled, path) => {
                if (!cancelled) {
                    try {
                        var export = GetExporter();
                        export.ExportAsExcelFileStream(path, excelTemplate, area, resources);
                        onFinished?.Invoke(true, path);
                    } catch (IOException e) {
                        onFinished?.Invoke(false, "Unable to override open file.");
                    } catch (Exception e) {
                        onFinished?.Invoke(false, e.Message ?? "");
                        Debug.LogError(e.Message);
                    }
                }
            });
        }

        /// <summary>
        /// Follows the same dialog, cancel and error-reporting flow as ExportToExcel, but writes
        /// company information from the ApaModel to a file named "CompanyInformation".
        /// </summary>
        public void ExportCompanyInfoToExcel(Stream excelTemplate, ApaModel applicationData,
            Action<bool, string> onFinished) {
            PlatformSpecificCodeSwitcher.ExportExcelFile("CompanyInformation", (cancelled, path) => {
                if (!cancelled) {
                    try {
                        var export = GetExporter();
                        export.ExportCompanyInformationExcelFileStream(path, excelTemplate, applicationData);
                        onFinished?.Invoke(true, path);
                    } catch (IOException e) {
                        onFinished?.Invoke(false, "Unable to override open file.");
                    } catch (Exception e) {
                        onFinished?.Invoke(false, e.Message ?? "");
                        Debug.LogError(e.Message);
                    }
                }
            });
        }

        /// <summary>
        /// Fallback chain of three requests: read the content record, get a download URL for its
        /// rawdata.json file, then fetch that URL and parse the text. Each step starts only after
        /// the previous one has succeeded.
        /// </summary>
        private void TryLoadRawDataFromBlob(Guid id, Action<IApplicationArea, bool> onLoaded) {
            SessionManager.Instance.WebClient.GetContent(id, (_, res) => {
                if (res.IsNonNullAndSuccess()) {
                    var contents = JsonConvert.DeserializeObject<GetSingleContentModel>(res.DataAsText);

                    if (contents is {success: true}) {
                        //Find the file to download
                        var file = contents.result.files.FirstOrDefault(f => f.fileName.ToLower() == "rawdata.json");

                        if (file is not null) {
                            // The content id from the response, not the requested id, is parsed
                            // and used to build the download URL.
                            SessionManager.Instance.WebClient.GetDownloadUrl(Guid.Parse(contents.result.id), file.fileName, (_, res) => {
                                // retrieve the file from the download url
                                if (res is {IsSuccess: true}) {
                                    var urlModel = JsonConvert.DeserializeObject<GetDownloadUrlModel>(res.DataAsText);

                                    if (urlModel is not null) {
                                        // The text at the URL is parsed by the IO loader, and
                                        // onLoaded reports success with whatever area that loader
                                        // returns.
                                        SessionManager.Instance.WebClient.GetContentFromUrl(urlModel.result, (_, res) => {
                                            if (res.IsNonNullAndSuccess()) {
                                                var applicationArea = _applicationAreaIo.LoadFromText(res.DataAsText);

                                                onLoaded(applicationArea, true);
                                            } else {
                                                Debug.LogError(res.FormatMessage());
                                                onLoaded?.Invoke(null, false);
                                            }
                                        });
                                        return;
                                    }
                                } else {
                                    Debug.LogError(res.FormatMessage());
                                    onLoaded?.Invoke(null, false);
                                }
                            });

                            return;
                        }

                        Debug.LogError($"Can't find rawdata.json of application area with id: {id}");
                        onLoaded?.Invoke(null, false);
                        return;
                    }
                } else {
                    Debug.LogError(res.FormatMessage());
                    onLoaded?.Invoke(null, false);
                }
            });
        }

        /// <summary>
        /// Data provider, tenant and file name are fixed for every save; the tenant is read from
        /// the current session at call time.
        /// </summary>
        public void SaveApplicationAreaApi(IApplicationArea area, OnSaveToCloudFinishedDelegate callback) {
            var appDataProvider = "ImportModal";
            var appTenantId = SessionManager.Instance.CurrentUserTenantName;
            var fileName = "application_import.json";

            // Create and update use the same call, so an UpdateApplication and an AddApplication
            // for one area both send it through this path.
            SessionManager.Instance.WebClient.CreateOrUpdateApplicationArea(area, appDataProvider, appTenantId, fileName, (_, res) => {
                if (res.IsSuccess) {
                    // Drawing data is built from the local area after the response, so the caller
                    // gets a map feature for both success and failure and can tell them apart by
                    // the flag.
                    callback?.Invoke(GetDrawingData(area), true);
                } else {
                    Debug.LogError("Failed to save ApplicationArea: " + res.FormatMessage());
                    callback?.Invoke(GetDrawingData(area), false);
                }
            });
        }

        /// <summary>
        /// Turns an area into a map feature: its multipolygon is the geometry, and its properties
        /// are the base set plus ApplicationYear and Operator, with a bounding box added.
        /// </summary>
        public Feature GetDrawingData(IApplicationArea area) {
            // The polygon's mid-point in latitude and longitude is converted to a UTM coordinate,
            // which goes into the base properties.
            var midPoint = area.GetMultiPolygon().FindMidPointLatLonPosition();
            var utmCoordinate = GeoConversions.LatLonToUtmCoordinate(midPoint.Latitude, midPoint.Longitude, 0);
            var baseProperties = FeatureExtensions.CreateBaseProperties(area.ContentType, area.ContentId, area.Name, DataType.Application, utmCoordinate);

            baseProperties.Add("ApplicationYear", area.ApplicationYear);
            baseProperties.Add("Operator", area.Operator);

            var feature = new Feature(area.GetMultiPolygon(), baseProperties);
            feature.CreateAndAddBoundingBox(feature.Geometry);

            return feature;
        }

        /// <summary>
        /// Runs every delete at once and reports once, after the last callback. With 3 ids,
        /// remaining goes 3 to 2 to 1 to 0, and only the callback that reaches 0 calls onFinished.
        /// </summary>
        public void DeleteMultiple(List<Guid> ids, Action<bool, string> onFinished) {
            // Keyed by outcome, it keeps only the first message seen for success and for failure.
            // If any delete fails, the first failure message is the one reported.
            var actions = new Dictionary<bool, string>();

            var remaining = ids.Count;

            // An empty list would never get a callback to count down, so success is reported
            // straight away.
            if (remaining == 0) {
                onFinished?.Invoke(true, "Delete operation was successful.");
                return;
            }

            foreach (var id in ids) {
                DeleteSingle(id, (success, message) => {
                    if (!actions.ContainsKey(success)) {
                        actions.Add(success, message);
                    }

                    if (--remaining > 0) {
                        return;
                    }

                    // One failed id makes the whole batch report failure, even when the other
                    // deletes succeeded.
                    if (actions.ContainsKey(false)) {
                        onFinished?.Invoke(false, actions[false]);
                    } else {
                        onFinished?.Invoke(true, "Delete operation was successful.");
                    }
                });
            }
        }

        /// <summary>
        /// Starts three independent lookups (filter data, info panel, raw data). Only the raw-data
        /// branch leads to onFinished, so the filter and info-panel deletions only log their
        /// results and don't affect the outcome.
        /// </summary>
        public void DeleteSingle(Guid id, Action<bool, string> onFinished) {
            // Filter
            SessionManager.Instance.WebClient.GetFilterDataForContent(id, (_, res) => {
                if (res.IsNonNullAndSuccess()) {
                    var model = JsonConvert.DeserializeObject<GetFilterDataForContentModel>(res.DataAsText);

                    if (model != null) {
                        // Each filter record has its search item removed first, and its stored
                        // content is removed only when that succeeds.
                        foreach (var filterDataDto in model.result) {
                            var filterId = Guid.Parse(filterDataDto.ContentId);

                            SessionManager.Instance.WebClient.DeleteCosmosItem(filterId, ContentTypeConstants.FilterData, FileNameConstants.FilterDataFileName, (_, res) => {
                                Debug.Log($"ApplicationArea FilterData Cosmos Item deleted with a result of {res?.StatusCode}: {res?.Message}");

                                if (res.IsNonNullAndSuccess()) {
                                    SessionManager.Instance.WebClient.DeleteContent(filterId, (_, res) => {
                                        Debug.Log($"FilterData Content deleted with a result of {res?.StatusCode} {res?.Message}.");
                                    });
                                }
                            });
                        }
                    }
                }
            });

            // Infopanel
            SessionManager.Instance.WebClient.GetInfoPanelDataForContent(id, (_, res) => {
                // Same two-step removal as the filter branch: the search item first, then the
                // content on success.
                if (res.IsNonNullAndSuccess()) {
                    var model = JsonConvert.DeserializeObject<GetInfoPanelFromCosmosModel>(res.DataAsText);

                    if (model != null) {
                        foreach (var infoPanelViewModelDto in model.result) {
                            var infoPanelId = Guid.Parse(infoPanelViewModelDto.ContentId);

                            SessionManager.Instance.WebClient.DeleteCosmosItem(infoPanelId, ContentTypeConstants.InfoPanel, FileNameConstants.InfoPanelDataFileName, (_, res) => {
                                Debug.Log($"ApplicationArea InfoPanel Cosmos Item deleted with a result of {res?.StatusCode}: {res?.Message}");

                                if (res.IsNonNullAndSuccess()) {
                                    SessionManager.Instance.WebClient.DeleteContent(infoPanelId, (_, res) => {
                                        Debug.Log($"InfoPanel Content deleted with a result of {res?.StatusCode} {res?.Message}.");
                                    });
                                }
                            });
                        }
                    }
                }
            });

            // Raw Data
            SessionManager.Instance.WebClient.GetRawDataForContent("ApplicationArea", id, (_, res) => {
                if (res.IsNonNullAndSuccess()) {
                    var model = JsonConvert.DeserializeObject<GetRawDataModel>(res.DataAsText);

                    if (model != null) {
                        // Counts outstanding raw-data deletions so the area itself is deleted only
                        // after all of them have answered.
                        var pending = model.result.Count();
                        var allRawDeleted = true;
                        // Combines results with AND. For two raw items where the first succeeds
                        // and the second fails, pending goes 2 to 1 (return), then 1 to 0 with
                        // allRawDeleted false, so failure is reported and the area is kept.
                        Action<bool> onRawDeleted = ok => {
                            allRawDeleted &= ok;

                            if (--pending > 0) {
                                return;
                            }

                            if (allRawDeleted) {
                                DeleteApplicationArea(id, onFinished);
                            } else {
                                onFinished?.Invoke(false, "Failed to delete application area raw data.");
                            }
                        };

                        // With no raw items no deletion callback will fire, so the area is deleted
                        // directly; the loop below then has nothing to run.
                        if (pending == 0) {
                            DeleteApplicationArea(id, onFinished);
                        }

                        foreach (var dictionary in model.result) {
                            // Each result entry is a dictionary whose "ContentId" value is parsed
                            // as a Guid.
                            var rawId = Guid.Parse(dictionary["ContentId"].ToString());

                            // Cosmos
                            SessionManager.Instance.WebClient.DeleteCosmosItem(rawId, "ApplicationAreaRaw", FileNameConstants.RawDataFileName, (_, res) => {
                                Debug.Log($"ApplicationArea RawData Cosmos Item deleted with a result of {res?.StatusCode}: {res?.Message}");

                                // The stored content is removed only once its search item is gone,
                                // and either failure counts as a failed raw delete.
                                if (res.IsNonNullAndSuccess()) {
                                    // Azure Blob Storage
                                    SessionManager.Instance.WebClient.DeleteContent(rawId, (_, res) => {
                                        Debug.Log($"ApplicationArea RawData Content deleted with a result of {res?.StatusCode} {res?.Message}.");
                                        onRawDeleted(res.IsNonNullAndSuccess());
                                    });
                                } else {
                                    onRawDeleted(false);
                                }
                            });
                        }
                    } else {
                        onFinished?.Invoke(false, "Failed to read application area raw data.");
                    }
                } else {
                    onFinished?.Invoke(false, "Failed to read application area raw data.");
                }
            });
        }

        /// <summary>
        /// Deletes the area's own search item and then its stored content. Success is reported only
        /// when both steps succeed, and a failed first step skips the second.
        /// </summary>
        private void DeleteApplicationArea(Guid id, Action<bool, string> onFinished) {
            // Cosmos
            SessionManager.Instance.WebClient.DeleteCosmosItem(id, "ApplicationArea", FileNameConstants.DrawingDataFileName, (_, res) => {
                Debug.Log($"ApplicationArea DrawingData Cosmos Item deleted with a result of {res?.StatusCode}: {res?.Message}");

                if (res.IsNonNullAndSuccess()) {
                    // Azure Blob Storage
                    SessionManager.Instance.WebClient.DeleteContent(id, (_, res) => {
                        Debug.Log($"ApplicationArea deleted with a result of {res?.StatusCode} {res?.Message}.");

                        if (res.IsNonNullAndSuccess()) {
                            onFinished?.Invoke(true, "Delete operation was successful.");
                        } else {
                            onFinished?.Invoke(false, "Failed to delete application area.");
                        }
                    });
                } else {
                    onFinished?.Invoke(false, "Failed to delete application area.");
                }
            });
        }

        /// <summary>
        /// An ExportType without a case throws ArgumentOutOfRangeException, which the export
        /// methods catch and report through onFinished.
        /// </summary>
        private IApplicationExcelIo GetExporter() {
            switch (ExportType) {
                case ExportFramework.ClosedXML:
                    return new ApplicationAreaExcelIoClosedXml();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Exporter choices; OpenXML has no exporter in GetExporter.
        /// </summary>
        public enum ExportFramework {
            OpenXML,
            ClosedXML
        }

        /// <summary>
        /// Gives the map feature built by GetDrawingData together with whether the cloud save
        /// succeeded.
        /// </summary>
        public delegate void OnSaveToCloudFinishedDelegate(Feature f, bool success);
    }
}
