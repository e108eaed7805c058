/*
 * Uploads a set of imported GeoJSON features into a target sublayer. The constructor turns each
 * feature into a FeatureImportLoader, which parses it with the IO for the layer's data type and,
 * when created, adds it through the matching manager. Every change of a loader's IsLoading
 * recomputes progress and, while work remains, starts more loaders. Once AllFinished turns true,
 * CheckLoading adds the ids that succeeded to the sublayer. When the data manager reports that
 * this source was uploaded, the data source list is fetched once. GetStatusMessage sums up the
 * result.
 */
using System;
using System.Linq;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Shared.Models.Generic.Assets;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.NOD.Applications;
using Dorvorio.Shared.Models.NOD.Prospect;
using Dorvorio.Shared.Models.Surfaces;
using Newtonsoft.Json;

namespace Dorvorio.Core.Import
{
    public class ImportLoader : IDisposable
    {
        private readonly INpdProspectIo _prospectIo;
        private readonly IProspectManager _prospectManager;
        private readonly IApplicationAreaIo _applicationIo;
        private readonly IApplicationManager _applicationManager;
        private readonly ISurfaceIo _surfaceIo;
        private readonly Dorvorio.Pres.Surfaces.ISurfaceManager _surfaceManager;
        private readonly IEditableDataSource _targetDataSource;
        private readonly IEditableSublayer _targetLayer;
        /// <summary>
        /// Holds one loader per input feature, in input order. GetStatusMessage uses index 0 for
        /// single-feature messages.
        /// </summary>
        public readonly FeatureImportLoader[] FeatureImportLoaders;

        /// <summary>
        /// Because LoadNextBatch breaks only when uploads exceeds this value, each call handles up
        /// to 6 loaders: counts 0 through 5 pass, and the break comes at 6.
        /// </summary>
        private const int BatchSize = 5;
        /// <summary>
        /// The type is read from the target layer, so every feature in one import is parsed as the
        /// same type.
        /// </summary>
        private DataType DataType => _targetLayer.DataTypeInfo.Type;
        public readonly BoolWatchable AllFinished = new BoolWatchable();
        public readonly SWatchable<LoadingProgress> LoadingProgress = new SWatchable<LoadingProgress>();

        public ImportLoader(IEditableSublayer targetLayer, GeoJSON.Net.Feature.Feature[] data)
        {
            _targetDataSource = targetLayer.Parent;
            _targetLayer = targetLayer;
            _prospectIo = new NpdProspectIoJsonNet();
            _prospectManager = DataManagerFactory.GetProspectManager();
            _applicationIo = new ApplicationAreaIoJsonNet();
            _applicationManager = DataManagerFactory.GetApplicationManager();
            _surfaceIo = new SurfaceIoJson();
            _surfaceManager = DataManagerFactory.GetSurfaceManager();
            FeatureImportLoaders = new FeatureImportLoader[data.Length];
            for (var i = 0; i < data.Length; i++)
            {
                var loader = GetLoader(data[i]);
                FeatureImportLoaders[i] = loader;
                // Each change of IsLoading calls RefreshLoading, which drives both progress
                // reporting and the queue.
                loader.IsLoading.OnValueChanged += RefreshLoading;
            }
            // Subscribed before the first batch starts, so a change of AllFinished raised while
            // that batch runs is not missed.
            AllFinished.OnChanged += CheckLoading;
            StartUploadQueue();
        }

        private FeatureImportLoader GetLoader(GeoJSON.Net.Feature.Feature feature)
        {
            // The feature is serialized back to JSON so that the type-specific IO can parse it
            // from text.
            var serializedGeoJson = JsonConvert.SerializeObject(feature);
            var dataType = DataType;
            FeatureImportLoader loader;
            switch (dataType)
            {
                case DataType.DrillingEvent:
                case DataType.DrillingEvent2016:
                case DataType.Seismic3D:
                    // These types, and any type not listed, throw. The throw comes out of the
                    // constructor, so no loaders are created.
                    throw new System.NotSupportedException(dataType.ToString() ?? "" );
                case DataType.Prospect:
                case DataType.ProspectCandidate:
                case DataType.LeadCandidate:
                    try
                    {
                        var prospect = _prospectIo.LoadFromText(serializedGeoJson);
                        var prospectImportLoader = new FeatureImportLoader(DataType, prospect.Name, prospect.ContentId);
                        // The create action is only stored here. It runs when LoadNextBatch calls
                        // Create, and the manager's callback reports the outcome through
                        // FeatureFinished.
                        prospectImportLoader.AssignCreateAction(() => { _prospectManager.AddProspect(prospect, (f, s) => FeatureFinished(prospectImportLoader, s)); });
                        loader = prospectImportLoader;
                    }
                    catch (Exception e)
                    {
                        // When parsing fails, the loader is built already marked Failed from the
                        // Name and ContentId properties. ContentId must parse as a Guid, or this
                        // path throws as well.
                        Debug.LogError(e);
                        var name = feature.Properties["Name"].ToString();
                        var id = Guid.Parse(feature.Properties["ContentId"].ToString());
                        loader = new FeatureImportLoader(DataType, name, id) { Failed = { Value = true } };
                    }
                    break;
                case DataType.Application:
                    try
                    {
                        var application = _applicationIo.LoadFromText(serializedGeoJson);
                        var applicationImportLoader = new FeatureImportLoader(DataType, application.Name, application.ContentId);
                        applicationImportLoader.AssignCreateAction(() => { _applicationManager.AddApplication(application, (f, s) => FeatureFinished(applicationImportLoader, s)); });
                        loader = applicationImportLoader;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                        var name = feature.Properties["Name"].ToString();
                        var id = Guid.Parse(feature.Properties["ContentId"].ToString());
                        loader = new FeatureImportLoader(DataType, name, id) { Failed = { Value = true } };
                    }
                    break;
                case DataType.Surface: 
                    try
                    {
                        var surface2D = _surfaceIo.LoadFromText(serializedGeoJson);
                        var surfaceImportLoader = new FeatureImportLoader(DataType, surface2D.Name, surface2D.ContentId);
                        surfaceImportLoader.AssignCreateAction(() => { _surfaceManager.AddSurface(surface2D, (f, s) => FeatureFinished(surfaceImportLoader, s)); });
                        loader = surfaceImportLoader;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                        var name = feature.Properties["Name"].ToString();
                        var id = Guid.Parse(feature.Properties["ContentId"].ToString());
                        loader = new FeatureImportLoader(DataType, name, id) { Failed = { Value = true } };
                    }
                    break;
                default:
                    throw new System.NotSupportedException(dataType.ToString() ?? "" );
            }

            return loader;
        }

        private void FeatureFinished(FeatureImportLoader loader, bool success)
        {
            // Records the outcome on the loader and then disposes it. This runs both for manager
            // callbacks and for loaders that failed before any upload.
            loader.OnFinished(success);
            loader.Dispose();
        }

        private void StartUploadQueue()
        {
            LoadNextBatch();
        }

        private void LoadNextBatch()
        {
            // Only loaders that are neither finished nor loading are picked, so a loader already
            // uploading is never started twice.
            var items = FeatureImportLoaders.Where(f => !f.Finished && !f.IsLoading.Value).ToArray();
            var uploads = 0;
            foreach (var item in items)
            {
                if (uploads > BatchSize)
                    break;
                if (item.Failed.Value)
                {
                    // A loader that failed while parsing is finished as a failure without an
                    // upload, which still raises a state change that refreshes progress.
                    FeatureFinished(item, false);
                }
                else if (!item.IsLoading.Value)
                {
                    item.Create();
                }
                uploads++;
            }
            // The count includes failed loaders that were finished without an upload.
            Debug.Log($"LoadNextBatch: {uploads} new uploads");
        }

        private void RefreshLoading()
        {
            // Progress is the total number of loaders against the number finished. Example: 10
            // features with 4 finished gives LoadingProgress(10, 4).
            LoadingProgress.Value = new LoadingProgress(FeatureImportLoaders.Length, FeatureImportLoaders.Count(f => f.Finished));
            
            // When every loader is finished, AllFinished turns true and CheckLoading fires.
            // Otherwise the next batch is started, so the queue refills each time a loader's
            // loading state changes.
            AllFinished.Value = FeatureImportLoaders.All(f => f.Finished);
            if (!AllFinished)
            {
                LoadNextBatch();
            }
        }

        private void CheckLoading(bool finished)
        {
            if (!finished)
                return;

            // Only the features that succeeded are added to the sublayer. Failed ones are left
            // out.
            var successfulIds = FeatureImportLoaders.Where(f => f.FinishedSuccessfully).Select(f => f.Id).ToList();
            // Subscribed before AddDataToSubLayer, so the uploaded event for this source is
            // caught.
            Singleton<DataManager>.Instance.DataSourceUploaded += RefreshDataSources;
            _targetDataSource.AddDataToSubLayer(_targetLayer, successfulIds, true);
        }

        private void RefreshDataSources(IEditableDataSource source)
        {
            // Uploads of other sources are ignored. The handler unsubscribes after the first
            // match, so the list of data sources is fetched only once.
            if (source.ContentId.Equals(_targetDataSource.ContentId))
            {
                Singleton<DataManager>.Instance.DataSourceUploaded -= RefreshDataSources;
                Singleton<DataManager>.Instance.GetDataSources();
            }
        }

        public string GetStatusMessage()
        {
            // finished is true only if every loader succeeded. Example: 3 loaders with 2 succeeded
            // and 1 failed gives the mixed message "Success: 2, Failed: 1".
            var finished = FeatureImportLoaders.All(f => f.FinishedSuccessfully);
            var allFailed = FeatureImportLoaders.All(f => f.Failed);
            var count = FeatureImportLoaders.Length;
            var multiple = count > 1;
            var type = DataType.Name(false, count);

            string message;
            if (finished)
            {
                message = multiple
                    ? $"Successfully uploaded {count} {type}"
                    : $"Successfully uploaded {type}: {FeatureImportLoaders[0].Name}";
            }
            else if (allFailed)
            {
                message = multiple
                    ? $"Failed uploading all {count} {type}"
                    : $"Failed uploading {type}: {FeatureImportLoaders[0].Name}";
            }
            else
            {
                message = "Upload finished with mixed results.\n"
                          + $"Success: {FeatureImportLoaders.Count(f => f.FinishedSuccessfully)}\n"
                          + $"Failed: {FeatureImportLoaders.Count(f => f.Failed)}";
            }

            return message;
        }

        public void Dispose()
        {
            // Removes the AllFinished listeners and the upload subscription, then disposes every
            // loader.
            AllFinished.RemoveAllListeners();
            Singleton<DataManager>.Instance.DataSourceUploaded -= RefreshDataSources;
            foreach (var loader in FeatureImportLoaders)
            {
                loader.Dispose();
            }
        }
    }
}
