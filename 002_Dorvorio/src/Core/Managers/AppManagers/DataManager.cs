using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BestHTTP;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Models.Permissions;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.Generic.DataSource;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Dorvorio.Core.Managers.AppManagers
{
    /// <summary>
    /// The data sources and their sublayers as kept by the cloud API: each source is a document of
    /// content type "DataSource" (file DataSource.json) listing its sublayers and the content ids
    /// in each. Sources are fetched with GetDataSources and written back whenever one changes.
    /// </summary>
    public class DataManager : Singleton<DataManager>
    {
        /// <summary>Reply of a permission lookup for one content.</summary>
        public delegate void OnGotContentPermissionsDelegate(bool success, IContentPermissions permissions);

        /// <summary>Raised with all sources after each fetch or local change of the collection.</summary>
        public event Action<IEnumerable<DataSource>> OnDataSourcesUpdated;

        /// <summary>Raised when a source has been written to the cloud.</summary>
        public event Action<IEditableDataSource> DataSourceUploaded;

        public readonly BoolWatchable IsLoadingDataSources = new BoolWatchable();

        public List<DataSource> DataSources => _dataSources;
        private readonly List<DataSource> _dataSources = new List<DataSource>();

        /// <summary>The JSON last read from or written to the cloud per source, to skip unchanged writes.</summary>
        private readonly Dictionary<Guid, string> _cloudJson = new Dictionary<Guid, string>();

        /// <summary>Sources with a write in flight, and those changed meanwhile (written again after it).</summary>
        private readonly HashSet<Guid> _uploading = new HashSet<Guid>();
        private readonly HashSet<Guid> _uploadAgain = new HashSet<Guid>();

        /// <summary>
        /// Sources made here that no fetch has listed yet: a fetch sent before their creation
        /// reached the cloud must not remove them.
        /// </summary>
        private readonly HashSet<Guid> _createdHere = new HashSet<Guid>();

        /// <summary>
        /// Sources deleted here: a fetch sent before their delete reached the cloud (the unload's
        /// refresh) still lists them, and must not add them back.
        /// </summary>
        private readonly HashSet<Guid> _deletedHere = new HashSet<Guid>();

        private bool _dependenciesLoaded;
        private Action _onDependenciesLoaded;

        private static Dorvorio.IO.API.IDorvorioApiClient Client => SessionManager.Instance.WebClient;

        public DataManager()
        {
            // The first fetch of the sources is what the scene waits on before it loads content.
            OnDataSourcesUpdated += _ => SetDependenciesLoaded();
            GetDataSources();
        }

        /// <summary>
        /// Runs the action once the first list of data sources has arrived (or failed to), at
        /// once if it already has.
        /// </summary>
        public void CallOnDependenciesLoaded(Action action)
        {
            if (_dependenciesLoaded)
            {
                action?.Invoke();
                return;
            }

            _onDependenciesLoaded += action;
        }

        private void SetDependenciesLoaded()
        {
            if (_dependenciesLoaded) return;
            _dependenciesLoaded = true;
            var callbacks = _onDependenciesLoaded;
            _onDependenciesLoaded = null;
            callbacks?.Invoke();
        }

        #region Fetch and write

        /// <summary>
        /// Fetches every data source. Known sources are updated in place, new ones added and ones
        /// gone from the cloud removed; then OnDataSourcesUpdated is raised.
        /// </summary>
        public void GetDataSources()
        {
            IsLoadingDataSources.Value = true;
            Client.GetAllCosmosItemsOfType(ContentTypeConstants.DataSource, (req, res) =>
            {
                IsLoadingDataSources.Value = false;
                if (!IsOk(res))
                {
                    Debug.LogError("DataManager: failed getting data sources. " + res?.DataAsText);
                    SetDependenciesLoaded();
                    return;
                }

                List<DataSourceDto> dtos;
                try
                {
                    dtos = ParseDataSources(res.DataAsText);
                }
                catch (Exception e)
                {
                    Debug.LogError("DataManager: could not read data sources. " + e.Message);
                    SetDependenciesLoaded();
                    return;
                }

                SyncDataSources(dtos);
                OnDataSourcesUpdated?.Invoke(_dataSources);
            });
        }

        private static List<DataSourceDto> ParseDataSources(string json)
        {
            var result = JObject.Parse(json)["result"];
            var items = result is JArray array ? array : new JArray();
            var dtos = new List<DataSourceDto>();
            foreach (var item in items)
            {
                var token = item.Type == JTokenType.String ? JToken.Parse(item.ToString()) : item;
                var dto = token.ToObject<DataSourceDto>();
                if (dto != null && dto.ContentId != Guid.Empty)
                    dtos.Add(dto);
            }

            return dtos;
        }

        private void SyncDataSources(List<DataSourceDto> dtos)
        {
            foreach (var dto in dtos.Where(d => !_deletedHere.Contains(d.ContentId)))
            {
                _createdHere.Remove(dto.ContentId);
                var dataSource = _dataSources.FirstOrDefault(d => d.ContentId.Equals(dto.ContentId));
                // A listing older than a write made here (one in flight, or a reply that overtook it), or a change
                // not yet written, leaves the local source as it is: its write brings the cloud to it.
                if (dataSource != null && (dto.UpdatedOn < dataSource.UpdatedOn || _cloudJson.TryGetValue(dto.ContentId, out var written)
                        && written != JsonConvert.SerializeObject(ToDto(dataSource))))
                    continue;
                if (dataSource != null)
                {
                    dataSource.UpdateFromDto(dto);
                    MarkLayersKnown(dataSource);
                }
                else
                {
                    dataSource = FromDto(dto);
                    AddDataSource(dataSource);
                }

                // What the cloud holds, in the form Upload compares against.
                _cloudJson[dto.ContentId] = JsonConvert.SerializeObject(ToDto(dataSource));
            }

            foreach (var gone in _dataSources.Where(d => !_createdHere.Contains(d.ContentId) && dtos.All(dto => !dto.ContentId.Equals(d.ContentId))).ToArray())
            {
                _dataSources.Remove(gone);
                gone.OnUpdated -= Upload;
                _cloudJson.Remove(gone.ContentId);
            }
        }

        private static DataSource FromDto(DataSourceDto dto)
        {
            return new DataSource(dto.ContentId, dto.Name, dto.Description, dto.UpdatedOn,
                dto.SubLayers.Select(l => (IEditableSublayer)l.ToObject()));
        }

        private void AddDataSource(DataSource dataSource)
        {
            _dataSources.Add(dataSource);
            MarkLayersKnown(dataSource);
            // Every later change of the source (it is raised once a frame at most) is written back.
            dataSource.OnUpdated += Upload;
        }

        /// <summary>
        /// Sublayers start NotStarted; once their source is known they are NotInitialized, the
        /// state from which they can load.
        /// </summary>
        private static void MarkLayersKnown(IEditableDataSource dataSource)
        {
            foreach (var layer in dataSource.SubLayers)
            {
                if (layer.State.Value == LoadingState.NotStarted)
                    layer.State.Value = LoadingState.NotInitialized;
            }
        }

        private static DataSourceDto ToDto(IEditableDataSource source)
        {
            return new DataSourceDto(source.ContentId, source.Name, source.Description, source.UpdatedOn,
                source.SubLayers.Select(l => new SubLayerDto(l.ContentId, l.Name, l.Description,
                    new DataTypeInfoDto(l.DataTypeInfo),
                    l.SetInfos?.Where(i => i.Owner != null).Select(i => new DataSetInfoDto(i)).ToArray() ?? Array.Empty<DataSetInfoDto>(),
                    new List<Guid>(l.LayerContent))).ToList());
        }

        /// <summary>
        /// Writes the source to the cloud unless it equals what the cloud holds. The first write
        /// of a source creates its content. One write per source at a time: a change while one is
        /// in flight (an update could otherwise reach the server before the creation) is written
        /// when it has finished.
        /// </summary>
        private void Upload(IEditableDataSource source)
        {
            if (_uploading.Contains(source.ContentId))
            {
                _uploadAgain.Add(source.ContentId);
                return;
            }

            var json = JsonConvert.SerializeObject(ToDto(source));
            var exists = _cloudJson.TryGetValue(source.ContentId, out var cloudJson);
            if (exists && cloudJson == json)
                return;

            source.UpdatedOn = DateTime.UtcNow;
            json = JsonConvert.SerializeObject(ToDto(source));

            var data = Encoding.UTF8.GetBytes(json);
            // Recorded before the reply, so a change in the next frame updates instead of
            // creating the source again.
            _cloudJson[source.ContentId] = json;
            _uploading.Add(source.ContentId);
            OnRequestFinishedDelegate onDone = (req, res) =>
            {
                _uploading.Remove(source.ContentId);
                if (IsOk(res))
                {
                    DataSourceUploaded?.Invoke(source);
                }
                else
                {
                    Debug.LogError($"DataManager: failed writing data source {source.Name}. {res?.DataAsText}");
                    if (!exists)
                        _cloudJson.Remove(source.ContentId);
                    else
                        _cloudJson[source.ContentId] = cloudJson;
                }

                if (_uploadAgain.Remove(source.ContentId))
                    Upload(source);
            };

            if (exists)
                Client.AddToCosmos(source.ContentId, FileNameConstants.DataSourceFileName, data, onDone);
            else
                Client.CreateAndAddToCosmos(source.ContentId, ContentTypeConstants.DataSource, data, FileNameConstants.DataSourceFileName, onDone);
        }

        #endregion

        #region Create, rename, delete

        /// <summary>
        /// Makes a new data source, adds it to the collection and writes it to the cloud.
        /// </summary>
        public DataSource CreateAndUploadNewDataSource(Guid contentId, string name, string description, List<SubLayerDto> subLayers)
        {
            var dto = new DataSourceDto(contentId, name, description, DateTime.UtcNow, subLayers);
            var dataSource = FromDto(dto);
            _createdHere.Add(contentId);
            AddDataSource(dataSource);
            Upload(dataSource);
            OnDataSourcesUpdated?.Invoke(_dataSources);
            return dataSource;
        }

        /// <summary>
        /// Adds a new sublayer to a source; the file name becomes its data set's, owned by the
        /// signed-in user's tenant.
        /// </summary>
        public SubLayer CreateSubLayerForDataSource(IEditableDataSource dataSource, Guid contentId, string name, string description,
            DataType dataType, DataKind dataKind, string fileName, List<Guid> content)
        {
            var setInfo = new DataSetInfo(name, fileName, new DataProviderWrapper(DataProvider.Empty), description)
            {
                OwnerName = SessionManager.Instance.CurrentUserTenantName
            };
            var subLayer = new SubLayer(contentId, name, description, new DataTypeInfo(dataType, dataKind, dataType.ToString()),
                new[] { setInfo }, content ?? new List<Guid>());
            subLayer.State.Value = LoadingState.NotInitialized;
            dataSource.AddSubLayer(subLayer);
            return subLayer;
        }

        public void RenameDataSource(IEditableDataSource dataSource, string newName)
        {
            dataSource.Rename(newName);
        }

        public void RenameSubLayer(IEditableSublayer layer, string newName)
        {
            layer.Rename(newName);
        }

        /// <summary>
        /// Unloads the source, deletes every content in it and then the source itself.
        /// </summary>
        public void DeleteDataSourceAndAllContent(IEditableDataSource dataSource)
        {
            _deletedHere.Add(dataSource.ContentId);
            if (ContentManager.Instance.IsDataLoaded(dataSource.ContentId))
                dataSource.UnloadAllData();

            foreach (var id in dataSource.SubLayers.SelectMany(l => l.LayerContent).Distinct().ToArray())
                Client.DeleteContent(id, LogFailure($"deleting content {id}"));

            Client.DeleteCosmosItem(dataSource.ContentId, ContentTypeConstants.DataSource, FileNameConstants.DataSourceFileName, (req, res) =>
            {
                if (!IsOk(res))
                    Debug.LogError($"DataManager: failed deleting data source {dataSource.Name}. {res?.DataAsText}");
                Client.DeleteContent(dataSource.ContentId, LogFailure("deleting data source content"));
            });

            if (dataSource is DataSource concrete)
            {
                concrete.OnUpdated -= Upload;
                _dataSources.Remove(concrete);
            }

            _cloudJson.Remove(dataSource.ContentId);
            _createdHere.Remove(dataSource.ContentId);
            OnDataSourcesUpdated?.Invoke(_dataSources);
        }

        /// <summary>
        /// Deletes the layer's content from the cloud and removes the layer from its source.
        /// </summary>
        public void DeleteSubLayerAndObjects(IEditableDataSource dataSource, IEditableSublayer layer, Action onDeleted)
        {
            var ids = layer.LayerContent.ToArray();
            // Removing the layer from its source also removes its map layer and objects.
            foreach (var id in ids)
                Client.DeleteContent(id, LogFailure($"deleting content {id}"));

            dataSource.RemoveSubLayer(layer);
            onDeleted?.Invoke();
        }

        /// <summary>
        /// Removes one content from whichever sublayer holds it.
        /// </summary>
        public void DeleteItemFromSublayer(Guid contentId)
        {
            var layer = ContentManager.Instance.ContentFactory.GetSubLayerForContentId(contentId)
                        ?? _dataSources.SelectMany(d => d.SubLayers).FirstOrDefault(l => l.LayerContent.Contains(contentId));
            layer?.RemoveContent(contentId);
        }

        #endregion

        #region Move and copy

        /// <summary>
        /// Moves content ids from one sublayer to another; the sources write themselves back.
        /// </summary>
        public void MoveItemsToNewSublayer(List<Guid> ids, IEditableSublayer fromLayer, IEditableSublayer toLayer, Action<bool, List<Guid>> onDone)
        {
            if (fromLayer == null || toLayer == null)
            {
                onDone?.Invoke(false, new List<Guid>());
                return;
            }

            var moved = ids.Where(fromLayer.LayerContent.Contains).ToList();
            fromLayer.RemoveContent(moved);
            toLayer.AddContent(moved, false);
            onDone?.Invoke(true, moved);
        }

        public void MoveAllItemsBetweenSubLayers(IEditableSublayer fromLayer, IEditableSublayer toLayer)
        {
            MoveItemsToNewSublayer(fromLayer.LayerContent.ToList(), fromLayer, toLayer, null);
        }

        /// <summary>
        /// Copies contents into another sublayer: each content's document is written again under a
        /// new id, and the new ids are added to the target layer.
        /// </summary>
        public void CopyItemToNewSubLayer(List<Guid> ids, DataType dataType, IEditableSublayer fromLayer, IEditableSublayer toLayer,
            Action<bool, List<Guid>> onDone)
        {
            Client.GetListCosmosItems(ids, (req, res) =>
            {
                if (!IsOk(res))
                {
                    onDone?.Invoke(false, new List<Guid>());
                    return;
                }

                var items = (JObject.Parse(res.DataAsText)["result"] as JArray ?? new JArray()).OfType<JObject>().ToList();
                if (items.Count == 0)
                {
                    onDone?.Invoke(false, new List<Guid>());
                    return;
                }

                var newIds = new List<Guid>();
                var pending = items.Count;
                var anyFailed = false;
                foreach (var item in items)
                {
                    var copy = (JObject)item.DeepClone();
                    var newId = Guid.NewGuid();
                    copy["ContentId"] = newId.ToString();
                    var contentType = copy.Value<string>("ContentType") ?? fromLayer.DataTypeInfo.ContentType ?? dataType.ToString();
                    var data = Encoding.UTF8.GetBytes(copy.ToString(Formatting.None));
                    Client.CreateAndAddToCosmos(newId, contentType, data, FileNameConstants.DrawingDataFileName, (_, copyRes) =>
                    {
                        if (IsOk(copyRes))
                            newIds.Add(newId);
                        else
                            anyFailed = true;

                        if (--pending > 0) return;
                        if (newIds.Count > 0)
                            toLayer.AddContent(newIds, false);
                        onDone?.Invoke(!anyFailed, newIds);
                    });
                }
            });
        }

        /// <summary>
        /// Moves a whole sublayer, with its content ids, from one source to another; both sources
        /// update their rows, drawn layers and cloud copies themselves. The layer joins its new
        /// source after the old source's update, whose refresh of the layers modal expects a row
        /// for every layer.
        /// </summary>
        public void MoveSubLayerToNewDataSource(IEditableSublayer layer, IEditableDataSource fromSource, IEditableDataSource toSource)
        {
            if (layer == null || toSource == null || ReferenceEquals(fromSource, toSource))
                return;

            fromSource?.RemoveSubLayer(layer);
            Dorvorio.Pres.Input.InputHandler.Instance.CallNextFrameId($"move-layer_{layer.ContentId}", () => toSource.AddSubLayer(layer));
        }

        #endregion

        #region Loading and files

        /// <summary>
        /// Loads every loadable sublayer of the source with this id. False when no such source is
        /// known or none of its layers can load.
        /// </summary>
        public bool TryLoadDataSourceFromId(Guid dataSourceId)
        {
            var dataSource = _dataSources.FirstOrDefault(d => d.ContentId.Equals(dataSourceId));
            if (dataSource == null || !dataSource.CanLoad())
                return false;

            dataSource.LoadAndDrawData(dataSource.SubLayers.Where(l => ((SubLayer)l).CanLoad()).ToArray());
            return true;
        }

        /// <summary>
        /// Downloads an image and hands it on as a sprite no larger than the given size on its
        /// longer side (0: as downloaded). onFailed runs when the download or decoding fails.
        /// </summary>
        public void GetThumbnailFromUrlAsSprite(string url, Action<Sprite> onSuccess, Action onFailed, int maxSize)
        {
            if (string.IsNullOrEmpty(url))
            {
                onFailed?.Invoke();
                return;
            }

            Client.GetContentFromUrl(url, (req, res) =>
            {
                if (!IsOk(res))
                {
                    onFailed?.Invoke();
                    return;
                }

                var texture = new Texture2D(2, 2);
                if (!texture.LoadImage(res.Data))
                {
                    onFailed?.Invoke();
                    return;
                }

                if (maxSize > 0 && Mathf.Max(texture.width, texture.height) > maxSize)
                {
                    var scale = (float)maxSize / Mathf.Max(texture.width, texture.height);
                    texture = Scale(texture, Mathf.Max(1, Mathf.RoundToInt(texture.width * scale)), Mathf.Max(1, Mathf.RoundToInt(texture.height * scale)));
                }

                var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                onSuccess?.Invoke(sprite);
            });
        }

        private static Texture2D Scale(Texture2D source, int width, int height)
        {
            var result = new Texture2D(width, height);
            var pixels = new Color[width * height];
            for (var y = 0; y < height; y++)
            for (var x = 0; x < width; x++)
                pixels[y * width + x] = source.GetPixelBilinear((x + 0.5f) / width, (y + 0.5f) / height);
            result.SetPixels(pixels);
            result.Apply();
            return result;
        }

        /// <summary>
        /// Creates a document content, uploads the file into it and maps it to the referenced
        /// content. The callback tells whether all three steps succeeded.
        /// </summary>
        public void UploadDocumentAndCreateImageMapping(Guid documentContentId, Guid referenceContentId, string referenceContentType,
            string referenceDataType, string referenceContentName, byte[] data, string fileName, string tag, string source, Action<bool> onDone)
        {
            Client.CreateContent(documentContentId, ContentTypeConstants.DocRef, (req, res) =>
            {
                if (!IsOk(res))
                {
                    onDone?.Invoke(false);
                    return;
                }

                Client.Upload(documentContentId, data, fileName, (uploadReq, uploadRes) =>
                {
                    if (!IsOk(uploadRes))
                    {
                        onDone?.Invoke(false);
                        return;
                    }

                    Client.CreateAndUploadFileToContentMapping(documentContentId, referenceContentType, referenceContentId, referenceDataType,
                        referenceContentName, fileName, JsonConvert.DeserializeObject<CreateUploadResponseModel>(uploadRes.DataAsText).result, tag, source,
                        (mapReq, mapRes) => onDone?.Invoke(IsOk(mapRes)));
                });
            });
        }

        #endregion

        private static bool IsOk(HTTPResponse res) => res != null && res.IsSuccess;

        private static OnRequestFinishedDelegate LogFailure(string what)
        {
            return (req, res) =>
            {
                if (!IsOk(res))
                    Debug.LogError($"DataManager: failed {what}. {res?.DataAsText}");
            };
        }
    }
}
