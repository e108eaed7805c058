/*
 * Groups a set of sublayers under one content id, passes their data-added and data-removed events
 * upward, and turns their change notifications into a deferred OnUpdated raised on the next frame.
 * Sublayers join through AddSubLayer, which sets their Parent and subscribes to them. They leave
 * through RemoveSubLayer, which disposes them and schedules a check that unloads the whole source
 * once none remain. UpdateFromDto reconciles the name, metadata and sublayer set with a server
 * copy. Loading and unloading go to the ContentManager singleton, and equality and hashing rest
 * only on ContentId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Sirenix.Utilities;
using UnityEngine;

namespace Dorvorio.Core.DataLayer
{
    public class DataSource : IEquatable<DataSource>, IEditableDataSource
    {
        /// <summary>
        /// Static, so it is shared by every DataSource; raised after an emptied source has unloaded
        /// its data.
        /// </summary>
        public static Action OnAnyDataUnloaded;
        public Guid ContentId { get; set; }
        public string Name { get; private set; }

        /// <summary>
        /// Uses the sprite of the first sublayer's data type, and falls back to a sprite looked up
        /// by Name when there are no sublayers.
        /// </summary>
        public Sprite Icon => SubLayers.FirstOrDefault()?.DataTypeInfo.Type.Sprite() ?? Name.TryGetSprite();

        public string Description { get; set; }
        public DateTime UpdatedOn { get; set; }
        public IEnumerable<IEditableSublayer> SubLayers => _changeableLayers;
        /// <summary>
        /// Sublayers whose state is ordered after NotInitialized in LoadingState.
        /// </summary>
        public IEnumerable<IEditableSublayer> LoadedSubLayers => _changeableLayers.Where(l => l.State.Value > LoadingState.NotInitialized);
        public int SubLayerCount => _changeableLayers.Count;

        public SWatchable<ContentLoadingState> State { get; } = new SWatchable<ContentLoadingState>();

        /// <summary>
        /// Flattens the set infos of every sublayer and removes duplicates using DataSetInfo's
        /// default equality.
        /// </summary>
        public IEnumerable<DataSetInfo> UniqueDataSetInfos => SubLayers.SelectMany(x => x.SetInfos).Distinct();

        public Dorvorio.Core.PermissionHandling.PermissionLoader PermissionLoader { get; }
        private readonly List<IEditableSublayer> _changeableLayers = new();
        public event Action<IEditableDataSource> OnUpdated;
        public event Action<IEditableDataSource> OnLoadedDataUpdated;

        public event Action<IEditableSublayer, IEnumerable<Guid>> OnDataAdded;
        public event Action<IEditableSublayer, IEnumerable<Guid>> OnDataRemoved;

        /// <summary>
        /// Initial layers are added with dirty set to false, so building the source schedules no
        /// sync; PermissionLoader is created afterwards from the final ContentId and Name.
        /// </summary>
        internal DataSource(Guid contentId, string name, string description, DateTime updatedOn, IEnumerable<IEditableSublayer> layers)
        {
            ContentId = contentId;
            Name = name;
            Description = description;
            UpdatedOn = updatedOn;
            if (layers != null)
                foreach (var subLayer in layers)
                    AddSubLayer(subLayer, false);
            PermissionLoader = new(ContentId, this.Name);
        }

        private void LoadedDataChanged()
        {
            OnLoadedDataUpdated?.Invoke(this);
        }

        /// <summary>
        /// Defers OnUpdated to the next frame under an id built from ContentId rather than raising
        /// it at once; sublayer updates, data changes and additions all come through here.
        /// </summary>
        private void Dirty()
        {
            InputHandler.Instance.CallNextFrameId($"datasource-sync_{ContentId}", Sync);
        }

        private void Sync()
        {
            OnUpdated?.Invoke(this);
        }

        public void AddSubLayer(IEditableSublayer subLayer)
        {
            AddSubLayer(subLayer, true);
        }

        /// <summary>
        /// Wires the sublayer to this source: its data events are re-raised with the sublayer
        /// attached, its state changes raise OnLoadedDataUpdated, and its updates mark this source
        /// dirty.
        /// </summary>
        private void AddSubLayer(IEditableSublayer subLayer, bool dirty)
        {
            _changeableLayers.Add(subLayer);
            subLayer.Parent = this;
            subLayer.OnDataAdded += f => DataAdded(subLayer, f);
            subLayer.OnDataRemoved += f => DataRemoved(subLayer, f);
            subLayer.State.OnValueChanged += LoadedDataChanged;
            subLayer.OnUpdated += Dirty;
            if (dirty)
                Dirty();
        }

        /// <summary>
        /// Detaches and disposes the sublayer and raises both update paths. After one second it
        /// unloads this source if no sublayers are left.
        /// </summary>
        public void RemoveSubLayer(IEditableSublayer subLayer)
        {
            _changeableLayers.Remove(subLayer);
            subLayer.OnUpdated -= Dirty;
            subLayer.State.OnValueChanged -= LoadedDataChanged;
            subLayer.Dispose();
            Dirty();
            LoadedDataChanged();
            InputHandler.Instance.CallTimerId(ContentId.ToString(), 1f, TryUnloadEmptyDataSource);
        }

        private void DataAdded(IEditableSublayer layer, IEnumerable<Guid> ids)
        {
            OnDataAdded?.Invoke(layer, ids);
            Dirty();
        }

        private void DataRemoved(IEditableSublayer layer, IEnumerable<Guid> ids)
        {
            OnDataRemoved?.Invoke(layer, ids);
            Dirty();
        }

        /// <summary>
        /// Passes the ids to the sublayer, whose own events then reach this source through
        /// DataAdded; a null layer throws.
        /// </summary>
        public void AddDataToSubLayer(IEditableSublayer layer, IEnumerable<Guid> contentIds, bool newlyImported)
        {
            if (layer is not null)
            {
                layer.AddContent(contentIds, newlyImported);
            }
            else
            {
                throw new NullReferenceException("AddDataToSubLayer: can't find layer " + layer?.Name);
            }
        }

        /// <summary>
        /// Unlike sublayer changes, a rename raises OnUpdated immediately instead of waiting for
        /// the next frame.
        /// </summary>
        public void Rename(string newName)
        {
            Name = newName;
            OnUpdated?.Invoke(this);
        }

        public void UpdateFromDto(DataSourceDto dto)
        {
            Name = dto.Name;
            Description = dto.Description;
            UpdatedOn = dto.UpdatedOn;
            // The three callbacks handle ids found only in the dto (built and added), only locally
            // (removed and disposed), and in both (synced in place).
            dto.SubLayers.Select(l => l.ContentId).SyncCollection(SubLayers.Select(l => l.ContentId),
                layerId =>
                {
                    var layer = dto.SubLayers.First(l => l.ContentId.Equals(layerId));
                    AddSubLayer(layer.ToObject());
                },
                layerId =>
                {
                    var layer = SubLayers.First(l => l.ContentId.Equals(layerId));
                    RemoveSubLayer(layer);
                },
                layerId =>
                {
                    var updated = dto.SubLayers.First(l => l.ContentId.Equals(layerId));
                    var self = SubLayers.First(l => l.ContentId.Equals(layerId)) as SubLayer;
                    // Existing sublayers are expected to be SubLayer instances, since Sync is
                    // defined on that class rather than on the interface.
                    self!.Sync(updated);
                });
            // Raised directly after the reconciliation; the additions and removals above also
            // schedule a deferred update.
            OnUpdated?.Invoke(this);
        }

        /// <summary>
        /// True when at least one sublayer is NotInitialized and holds objects; CanUnload likewise
        /// needs only one Loaded sublayer.
        /// </summary>
        public bool CanLoad()
        {
            return SubLayers.HasAny(l => (l as SubLayer)!.CanLoad());
        }

        public bool CanUnload()
        {
            return SubLayers.HasAny(l => (l as SubLayer)!.CanUnload());
        }

        public void LoadAndDrawData(IEnumerable<IEditableSublayer> layers)
        {
            ContentManager.Instance.LoadAndDrawData(this, layers);
        }

        public void UnloadData(IEnumerable<IEditableSublayer> layers)
        {
            ContentManager.Instance.UnloadData(ContentId);
        }

        public void UnloadAllData()
        {
            ContentManager.Instance.UnloadData(ContentId);
        }

        /// <summary>
        /// Runs from the one-second timer set by RemoveSubLayer; if layers were added in the
        /// meantime, nothing happens.
        /// </summary>
        private void TryUnloadEmptyDataSource()
        {
            if (SubLayerCount == 0)
            {
                UnloadAllData();
                OnAnyDataUnloaded?.Invoke();
            }
        }

        /// <summary>
        /// Returns one display name and logo pair per distinct owner name across all sublayers,
        /// keeping the first logo seen. It adds a "Not set" entry when any owner name is missing.
        /// </summary>
        public IEnumerable<KeyValuePair<string, Texture2D>> GetSources()
        {
            var hasMissing = false;
            var logos = SubLayers.SelectMany(l => l.SetInfos.Select(x => new KeyValuePair<string, Texture2D>(
                    GetDisplayName(x),
                    GetLogo(x))))
                .GroupBy(kvp => kvp.Key)
                .Select(g => g.First()).ToList();
            
            // hasMissing is valid here because ToList above has already run GetDisplayName for
            // every set info.
            if (hasMissing)
            {
                logos.Add(new KeyValuePair<string, Texture2D>("Not set",null));
            }

            return logos;

            string GetDisplayName(DataSetInfo info)
            {
                // Prefers the owner's ShortName and falls back to the stored OwnerName; a null or
                // whitespace result flags the missing entry.
                var name = info.Owner?.ShortName ?? info.OwnerName;
                if (name.IsNullOrWhitespace())
                    hasMissing = true;

                return name;
            }

            Texture2D GetLogo(DataSetInfo info)
            {
                return info.Owner?.Logo;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Two sources are equal when their ContentIds match, whatever their names or sublayers.
        /// </summary>
        public bool Equals(DataSource? other)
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
            return Equals((DataSource)obj);
        }

        /// <summary>
        /// Hashes only ContentId to stay consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return ContentId.GetHashCode();
        }
    }
}
