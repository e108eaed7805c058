/*
 * Keeps the list of object ids that make up one layer of a data source, along with its name, type
 * and dataset metadata. It reports changes through OnDataAdded, OnDataRemoved and OnUpdated, which
 * a parent DataSource subscribes to. Content changes come from AddContent and RemoveContent,
 * either called directly or through Sync, which applies a server copy. While State is Loaded,
 * removals also delete map objects through the ContentManager. Equality rests on ContentId only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
namespace Dorvorio.Core.DataLayer
{
    public class SubLayer : IEditableSublayer, IEquatable<SubLayer>
    {
        private readonly List<Guid> _layerContent;
        public Guid ContentId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DataTypeInfo DataTypeInfo { get; set; }
        public DataSetInfo[] SetInfos { get; set; }
        /// <summary>
        /// Cached count of LayerContent, refreshed after each add or remove; Sync first copies the
        /// dto's count, which the content reconciliation may then overwrite.
        /// </summary>
        public int NumberOfObjects { get; private set; }

        public List<Guid> LayerContent => _layerContent;
        public SWatchable<LoadingState> State { get; } = new();
        public IEditableDataSource Parent { get; set; }

        /// <summary>
        /// Null set infos or content become empty collections, so later code can enumerate them
        /// without checks.
        /// </summary>
        public SubLayer(Guid contentId, string name, string description, DataTypeInfo dataTypeInfo,
            DataSetInfo[] sourceInfo,
            List<Guid> content)
        {
            ContentId = contentId;
            Name = name;
            Description = description;
            DataTypeInfo = dataTypeInfo;
            SetInfos = sourceInfo ?? Array.Empty<DataSetInfo>();
            _layerContent = content ?? new List<Guid>();
            NumberOfObjects = LayerContent.Count;
        }

        public event Action<IEnumerable<Guid>> OnDataAdded;
        public event Action<IEnumerable<Guid>> OnDataRemoved;
        public event Action OnUpdated;

        public void AddContent(Guid id, bool newlyImported)
        {
            AddContent(new[] { id }, newlyImported);
        }

        /// <summary>
        /// Skips ids already present, so adding [a, b] to a layer holding [a] leaves [a, b] and
        /// NumberOfObjects at 2.
        /// </summary>
        public void AddContent(IEnumerable<Guid> ids, bool newlyImported)
        {
            var wasEmpty = NumberOfObjects == 0;
            // Materialised once, so the ids can be counted, iterated and passed to the event
            // without enumerating the source again.
            var idsArray = ids as Guid[] ?? ids.ToArray();
            Debug.Log($"SubLayer: Adding {idsArray.Length} objects to {Name}. {nameof(newlyImported)}: {newlyImported}");
            foreach (var id in idsArray)
            {
                if (!LayerContent.Contains(id))
                    LayerContent.Add(id);
            }

            NumberOfObjects = LayerContent.Count;
            // OnDataAdded is withheld only for a newly imported batch landing in an empty layer.
            // Importing into a layer with 0 objects raises just OnUpdated, while adding to a layer
            // with 3 raises both.
            if (!newlyImported || !wasEmpty)
                OnDataAdded?.Invoke(idsArray);
            OnUpdated?.Invoke();
        }

        public void RemoveContent(Guid id)
        {
            RemoveContent(new[] { id });
        }

        /// <summary>
        /// Each id is removed and, while the layer is Loaded, its map object is deleted; ids not
        /// found in the layer are logged.
        /// </summary>
        public void RemoveContent(IEnumerable<Guid> ids)
        {
            var idsArray = ids as Guid[] ?? ids.ToArray();
            var anyChanged = false;
            foreach (var id in idsArray)
            {
                var removed = _layerContent.Remove(id);
                if (removed)
                    anyChanged = true;
                else
                    Debug.LogError($"Failed removing id: {id} from layer: {Name}, {ContentId}");
                if (State == LoadingState.Loaded)
                    ContentManager.Instance.DeleteMapObjectFromId(id);
            }

            // When no id was actually removed, no events fire and the count stays as it was.
            if (!anyChanged)
                return;
            NumberOfObjects = LayerContent.Count;
            OnDataRemoved?.Invoke(idsArray);
            OnUpdated?.Invoke();
        }

        public void Rename(string newName)
        {
            Name = newName;
            OnUpdated?.Invoke();
        }

        public void Sync(SubLayerDto dto)
        {
            Name = dto.Name;
            Description = dto.Description;
            DataTypeInfo = dto.DataTypeInfoDto.ToObject();
            SetInfos = dto.SetInfos?.Select(i => i.ToObject()).ToArray() ?? Array.Empty<DataSetInfo>();
            NumberOfObjects = dto.NumberOfObjects;
            // Ids only in the dto are added with newlyImported false, so OnDataAdded fires; ids
            // only held locally are removed; shared ids need no action, hence the null callback.
            dto.LayerContent.SyncCollection(_layerContent,
                ids => AddContent(ids, false),
                RemoveContent,
                null);
            OnUpdated?.Invoke();
        }

        /// <summary>
        /// Only an unloaded layer that holds objects can be loaded; CanUnload needs the Loaded
        /// state.
        /// </summary>
        public bool CanLoad()
        {
            return State.Value == LoadingState.NotInitialized && NumberOfObjects > 0;
        }

        public bool CanUnload()
        {
            return State.Value == LoadingState.Loaded;
        }

        /// <summary>
        /// Drops every subscriber of the three events, returns State to NotInitialized and then
        /// detaches State's listeners.
        /// </summary>
        public void Dispose()
        {
            OnDataAdded = null;
            OnDataRemoved = null;
            OnUpdated = null;
            State.Value = LoadingState.NotInitialized;
            State.RemoveAllListeners();
        }

        public override string ToString()
        {
            return DataTypeInfo.Type.Name(includeRaw : true) + ": " + Name;
        }

        /// <summary>
        /// Equal when ContentIds match; GetHashCode below uses the same id.
        /// </summary>
        public bool Equals(SubLayer? other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return ContentId.Equals(other.ContentId);
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((SubLayer)obj);
        }

        public override int GetHashCode()
        {
            return ContentId.GetHashCode();
        }
    }
}
