/*
 * LoadData marks each new sublayer Loading, splits its content ids into batches and sends one
 * cloud request per batch. Each reply raises OnDataAdded and progress, and marks its layer Loaded
 * once the last batch of that fetch has answered. A shared pending counter lets TryFinish set
 * Loading to Loaded after the final reply; that state is mirrored into the data source. UnloadAll
 * raises a generation number so replies to older requests are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;
using GeoJSON.Net.Feature;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Dorvorio.Pres.Content
{
    /// <summary>
    /// Loads a data source's sublayers from the cloud: the drawing data (a GeoJSON feature) of
    /// every content id in a sublayer, fetched in batches. Ids added to a loaded sublayer later are
    /// fetched too.
    /// </summary>
    public class DataSourceLoader : IDataSourceLoader
    {
        private const int BatchSize = 250;

        public IEditableDataSource DataSource { get; }
        public IEnumerable<IEditableSublayer> LoadedLayers => DataSource.LoadedSubLayers;
        public SWatchable<ContentLoadingState> Loading { get; } = new SWatchable<ContentLoadingState>(ContentLoadingState.NotInitialized);

        public event Action<IEnumerable<Feature>, IEditableSublayer> OnDataAdded;
        public event Action<LoadingProgress> OnLoadProgress;

        /// <summary>Raised once per unload, so replies to requests made before it are dropped.</summary>
        private int _generation;
        /// <summary>
        /// These totals are summed over all layers of the current load and reset when it finishes
        /// or is unloaded.
        /// </summary>
        private int _totalCount;
        private int _loadedCount;
        private int _pendingRequests;

        public DataSourceLoader(IEditableDataSource dataSource)
        {
            DataSource = dataSource;
            DataSource.OnDataAdded += (layer, ids) =>
            {
                // Only ids added to a layer that is already Loaded are fetched here. They are sent
                // with countsToLoad false, so they leave the progress totals unchanged.
                if (layer.State.Value == LoadingState.Loaded)
                    Fetch(layer, ids.ToList(), _generation, false);
            };
            Loading.OnChanged += state => DataSource.State.Value = state;
        }

        public void CallOnSourceInitialized(Action action)
        {
            // A source is complete once the data manager has made it, so there is nothing to wait
            // for.
            action?.Invoke();
        }

        public void LoadData(IEnumerable<IEditableSublayer> layers)
        {
            // Layers already loading or loaded are skipped, so repeated calls don't request the
            // same ids twice; Distinct drops a layer listed more than once.
            var toLoad = layers
                .Where(l => l.State.Value != LoadingState.Loading && l.State.Value != LoadingState.Loaded)
                .Distinct()
                .ToArray();
            if (toLoad.Length == 0)
                return;

            Loading.Value = ContentLoadingState.Loading;
            var generation = _generation;
            foreach (var layer in toLoad)
            {
                layer.State.Value = LoadingState.Loading;
                var ids = layer.LayerContent.Distinct().ToList();
                _totalCount += ids.Count;
                if (ids.Count == 0)
                {
                    layer.State.Value = LoadingState.Loaded;
                    continue;
                }

                Fetch(layer, ids, generation, true);
            }

            // If every layer was empty, no request is pending and this call moves Loading straight
            // to Loaded; otherwise the last reply does it.
            TryFinish();
        }

        private void Fetch(IEditableSublayer layer, List<Guid> ids, int generation, bool countsToLoad)
        {
            // Pairs each id with its index and groups by index / BatchSize. For example, 600 ids
            // give index ranges 0–249, 250–499 and 500–599, which makes three batches.
            var batches = ids.Select((id, i) => (id, i)).GroupBy(x => x.i / BatchSize, x => x.id).Select(g => g.ToList()).ToList();
            // Shared by this call's callbacks and counted down on every reply, failed or not. The
            // layer therefore turns Loaded after its last batch answers, even if some batches
            // failed.
            var remaining = batches.Count;
            foreach (var batch in batches)
            {
                _pendingRequests++;
                SessionManager.Instance.WebClient.GetListCosmosItems(batch, (req, res) =>
                {
                    _pendingRequests--;
                    // A reply to a request made before the last UnloadAll is dropped, leaving
                    // layers, progress and events untouched.
                    if (generation != _generation)
                        return;

                    // A failed response or an unreadable body gives null and is logged. An empty
                    // result gives an empty array, which raises no event.
                    var features = res != null && res.IsSuccess ? ReadFeatures(res) : null;
                    if (features == null)
                        Debug.LogError($"DataSourceLoader: failed loading {batch.Count} objects of {layer.Name}. {res?.DataAsText}");
                    else if (features.Length > 0)
                        OnDataAdded?.Invoke(features, layer);

                    if (countsToLoad)
                    {
                        _loadedCount += batch.Count;
                        OnLoadProgress?.Invoke(new LoadingProgress(_totalCount, _loadedCount));
                    }

                    if (--remaining == 0 && layer.State.Value == LoadingState.Loading)
                        layer.State.Value = LoadingState.Loaded;
                    TryFinish();
                });
            }
        }

        private static Feature[] ReadFeatures(HTTPResponse res)
        {
            try
            {
                // The body must be a JSON object whose "result" holds the feature array; a missing
                // or null result means no features.
                var result = JObject.Parse(res.DataAsText)["result"];
                if (result == null || result.Type == JTokenType.Null)
                    return Array.Empty<Feature>();
                return JsonConvert.DeserializeObject<Feature[]>(result.ToString()) ?? Array.Empty<Feature>();
            }
            catch (Exception e)
            {
                Debug.LogError("DataSourceLoader: could not read features. " + e.Message);
                return null;
            }
        }

        private void TryFinish()
        {
            // Also returns when no load is running, as when ids are fetched for a layer that is
            // already Loaded. Resetting the counters makes the next load's progress start at zero.
            if (_pendingRequests > 0 || Loading.Value != ContentLoadingState.Loading)
                return;
            _totalCount = 0;
            _loadedCount = 0;
            Loading.Value = ContentLoadingState.Loaded;
        }

        public void UnloadAll()
        {
            _generation++;
            _pendingRequests = 0;
            _totalCount = 0;
            _loadedCount = 0;
            // Checks every sublayer, not just the loaded ones. Those loading or loaded go back to
            // NotInitialized, so a later LoadData requests them again.
            foreach (var layer in DataSource.SubLayers)
            {
                if (layer.State.Value == LoadingState.Loading || layer.State.Value == LoadingState.Loaded)
                    layer.State.Value = LoadingState.NotInitialized;
            }

            Loading.Value = ContentLoadingState.NotInitialized;
        }
    }
}
