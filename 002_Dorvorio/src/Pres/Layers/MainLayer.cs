/*
 * Base class for a top-level map layer that owns SubLayer children, an EditableMainLayerSettings
 * and a content object, and registers itself with the LayerManager when built. IsOverrideInactive
 * is recomputed through the subclass's GetIsOverrideInactive whenever the content state changes,
 * this layer's HasDrawData changes, or a registered child's IsOverrideInactive changes. Changes to
 * a child's HasDrawData are relayed through OnLayerHasDrawingDataChanged. Deleting a layer deletes
 * its children first and then raises OnDeleting.
 */
using System;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using UnityEngine;

namespace Dorvorio.Pres.Layers
{
    public abstract class MainLayer : IDisposable
    {
        public Action OnLayerHasDrawingDataChanged;

        public readonly BoolWatchable HasDrawData = new BoolWatchable();
        /// <summary>
        /// Starts true and holds that value until the first refresh.
        /// </summary>
        public readonly BoolWatchable IsOverrideInactive = new BoolWatchable(true);
        public readonly WatchableList<SubLayer> ChildLayers = new WatchableList<SubLayer>();
        
        public abstract LayerType Type { get; }
        protected abstract bool GetIsOverrideInactive();

        public Guid Id { get; }
        public string Name { get; }
        /// <summary>
        /// Falls back to a sprite looked up from the name when there is no data source or it has no
        /// icon.
        /// </summary>
        public Sprite Icon => Content.GetDataSource()?.Icon ?? Name.TryGetSprite();
        public IContent Content { get; }
        public EditableMainLayerSettings Settings { get; }
        public bool HasChildren => ChildLayers.HasContent();

        protected MainLayer(Guid layerId, string name, EditableMainLayerSettings settings, IContent content)
        {
            Id = layerId;
            Name = name;
            Content = content;
            Settings = settings;
            // This assignment happens before the rename handler below is attached, so the initial
            // name does not trigger RenameRootObject.
            settings.LayerName = name;

            if (settings.IsEditable)
            {
                Settings.WatchableName.OnChanged += (string newName) =>
                {
                    Singleton<LayerManager>.Instance.RenameRootObject(this, newName);
                };
            }

            content.State.OnAnyChange += (ContentState _) => RefreshIsOverrideInactive();
            HasDrawData.OnValueChanged += RefreshIsOverrideInactive;
            
            // Runs at the end of the base constructor, before any subclass constructor body has
            // run.
            Singleton<LayerManager>.Instance.RegisterLayer(this);
        }

        private void LayerHasDrawingDataChanged()
        {
            OnLayerHasDrawingDataChanged?.Invoke();
        }
        /// <summary>
        /// Subclasses pair this with UnRegisterAddedLayer; both use the same method groups, so
        /// removing the handlers there detaches exactly what was attached here.
        /// </summary>
        protected void RegisterAddedLayer(SubLayer layer)
        {
            layer.IsOverrideInactive.OnValueChanged += RefreshIsOverrideInactive;
            layer.HasDrawData.OnValueChanged += LayerHasDrawingDataChanged;
            ChildLayers.Add(layer);
        }

        protected void UnRegisterAddedLayer(SubLayer layer)
        {
            layer.IsOverrideInactive.OnValueChanged -= RefreshIsOverrideInactive;
            layer.HasDrawData.OnValueChanged -= LayerHasDrawingDataChanged;;
            ChildLayers.Remove(layer);
        }

        protected void RefreshIsOverrideInactive()
        {
            IsOverrideInactive.Value = GetIsOverrideInactive();
        }

        public Action OnDeleting;
        public bool IsDeleting { get; private set; } = false;

        public void DeleteLayer()
        {
            // Set before the children are deleted, so handlers run during the cascade can see that
            // this layer is being deleted.
            IsDeleting = true;
            foreach (var child in ChildLayers)
                child.DeleteLayer();
            
            OnDeleting?.Invoke();
            Dispose();
        }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
