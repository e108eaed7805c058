/*
 * Holds one piece of map content: an optional data source loader, a main layer built on first use,
 * and a ContentState that tracks it. The constructor connects loader events to the subclass's
 * CreateOrUpdate and to State.Loading, and a change to Loaded notifies the ContentManager.
 * LoadData waits for the source to initialize, builds the layer and then starts loading.
 * UnloadData deletes the layer, lets the subclass remove its content, unloads the loader and
 * resets the state. HasContent is recomputed when IsBusy or a map-object sublayer's HasDrawData
 * changes, and it is left unchanged while the content is busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.IO.DataSources;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Layers;
using Dorvorio.Shared.Models.Internal;
using DataManagement = Dorvorio.Shared.Models.Internal.DataManagement;
using GeoJSON.Net.Feature;
using Dorvorio.Startup;


namespace Dorvorio.Pres.Content
{
    public abstract class AbstractContent : IContent, IEquatable<AbstractContent>
    {
        /// <summary>
        /// May be null, and GetDataSource and LoadedLayers then return null. LoadData and
        /// UnloadData call it without a null check, so they need content that was built with a
        /// loader.
        /// </summary>
        private readonly IDataSourceLoader _dataSourceLoader;

        protected abstract MainLayer LayerConstructor();
        public abstract void CreateOrUpdate(IEnumerable<Feature> features, IEditableSublayer layer, bool checkForUpdate);
        protected abstract void RemoveContent();

        private Action OnUnloaded { get; }

        public Guid ContentId { get; }
        public string ContentName { get; }

        public IEditableDataSource GetDataSource()
        {
            return _dataSourceLoader?.DataSource;
        }


        public ContentState State { get; } = new ContentState();


        public MainLayer Layer { get; private set; }





        public IEnumerable<IEditableSublayer> LoadedLayers => _dataSourceLoader?.LoadedLayers;
      
        protected EditableMainLayerSettings MainLayerSettings { get; }

        protected AbstractContent(string name, IDataSourceLoader dataSourceLoader)
        {
            ContentName = name;
            // With a loader, the id is the data source's ContentId, which is what
            // ContentFactory.EnsureContent matches on. Without a loader, each instance gets a new
            // random id, so two loaderless contents with the same name are never equal.
            ContentId = dataSourceLoader == null ? Guid.NewGuid() : dataSourceLoader.DataSource.ContentId;
            _dataSourceLoader = dataSourceLoader;
            MainLayerSettings = ApplicationSettings.UserPreferences.EnsureLayerSetting(this);


            if (_dataSourceLoader != null)
            {
                // Every batch the loader adds goes straight to the subclass, with checkForUpdate
                // set to false.
                _dataSourceLoader.OnDataAdded += (data, layer) => { CreateOrUpdate(data, layer, false); };
                _dataSourceLoader.Loading.OnChanged += State.Loading.Set;
            }
            State.IsBusy.OnValueChanged += TryUpdateHasContent;
            // Only the Loaded state notifies the manager; changes to other states raise no
            // notification here.
            State.Loading.OnChanged += state =>
            {
                if (state == ContentLoadingState.Loaded)
                    Singleton<ContentManager>.Instance.NotifyDataSourcesUpdated();
            };
        }

        /// <summary>
        /// Does nothing while busy, so HasContent keeps its last value until IsBusy becomes false.
        /// A missing layer or a null HasDrawData gives false.
        /// </summary>
        private void TryUpdateHasContent()
        {
            if ((bool)State.IsBusy)
                return;

            var hasDrawData = Layer?.HasDrawData;
            State.HasContent.Value = hasDrawData != null && (bool)hasDrawData;
        }

        /// <summary>
        /// Drops updates whose Percent is zero or below, so the last positive value stays visible;
        /// for example, 0 is ignored and 35 is stored.
        /// </summary>
        private void UpdateLoadingProgress(LoadingProgress value)
        {
            if (value.Percent <= 0)
                return;

            State.DownloadProgress.Value = value;
        }

        /// <summary>
        /// IsBusy becomes true here, and within this class only UnloadData sets it back to false.
        /// </summary>
        public void LoadData(IEnumerable<IEditableSublayer> layers)
        {
            State.IsBusy.Value = true;
            // Everything waits until the source is initialized. GetLayer runs before the loader
            // starts, so the layer already exists when OnDataAdded calls CreateOrUpdate.
            _dataSourceLoader.CallOnSourceInitialized(() =>
            {
                GetLayer();
                _dataSourceLoader.LoadData(layers);
                _dataSourceLoader.OnLoadProgress += UpdateLoadingProgress;
            });
        }

        /// <summary>
        /// Builds the layer once and reuses it until UnloadData clears it. For MapObject layers
        /// every child must be a MapObjectSubLayer, or the cast throws. Any layer type other than
        /// Tools or MapObject throws ArgumentOutOfRangeException.
        /// </summary>
        protected MainLayer GetLayer()
        {
            if (Layer == null)
            {
                Layer = LayerConstructor();
                switch (Layer.Type)
                {
                    case LayerType.Tools:
                        break;

                    case LayerType.MapObject:
                        foreach (var layer in Layer.ChildLayers)
                        {
                            var objectsLayer = (MapObjectSubLayer) layer;
                            objectsLayer.HasDrawData.OnValueChanged += TryUpdateHasContent;
                        }
                        break;
                    
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return Layer;
        }

        /// <summary>
        /// Used to create new layer in the current content (replaces existing if same name)
        /// </summary>
        public void OverrideCreateSubLayer(string name, DataManagement.DataType dataType)
        {
            // The result is null when the main layer is not a MapObjectMainLayer, and then nothing
            // is added.
            var mainLayer = GetLayer() as MapObjectMainLayer;
            var subLayerGuid = Guid.Empty;

            // When hint name is given for polygon children layers, use existing layer to override it 
            if (name.Equals("Polygons") && mainLayer != null)
            {
                // Takes the ContentId of an existing sublayer named "Polygons", so the new
                // sublayer gets the same id. Any other name, or no match, falls through to a new
                // Guid. The name must not be null, because Equals is called on it.
                subLayerGuid = mainLayer.Settings.SubLayers
                    .FirstOrDefault(l => l.Name == "Polygons")?.ContentId ?? Guid.Empty;

            }

            if (subLayerGuid == Guid.Empty)
            {
                subLayerGuid = Guid.NewGuid();
            }

            
            var subLayer = new Dorvorio.Core.DataLayer.SubLayer(
                subLayerGuid,
                name,
                string.Empty,
                new DataTypeInfo(dataType),
                null,
                null
            );

            mainLayer?.AddSubLayer(subLayer);
        }

        /// <summary>
        /// Reads the feature's "ContentId" property. A missing key, a null value or text that is
        /// not a GUID makes this throw.
        /// </summary>
        protected static Guid Id(Feature feature)
        {
            return Guid.Parse(feature.Properties["ContentId"].ToString());
        }

        /// <summary>
        /// Order matters. Layer is cleared so the next GetLayer builds a new one. Setting IsBusy to
        /// false then runs TryUpdateHasContent against a null layer, and HasContent is also set to
        /// false explicitly.
        /// </summary>
        public void UnloadData()
        {
            State.IsBusy.Value = true;
            Layer?.DeleteLayer();
            Layer = null;

            RemoveContent();

            _dataSourceLoader.UnloadAll();

            State.DownloadProgress.Value = new LoadingProgress();
            State.IsBusy.Value = false;
            State.HasContent.Value = false;

            OnUnloaded?.Invoke();
        }

        /// <summary>
        /// Matches on ContentId and ContentName. Unlike Equals(object), this overload does not
        /// check that the runtime types are the same.
        /// </summary>
        public bool Equals(AbstractContent other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return ContentId.Equals(other.ContentId) && ContentName == other.ContentName;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((AbstractContent)obj);
        }

        /// <summary>
        /// Combines the same two fields that Equals compares. The multiply by 397 is unchecked, so
        /// overflow wraps instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (ContentId.GetHashCode() * 397) ^ (ContentName != null ? ContentName.GetHashCode() : 0);
            }
        }
    }
}
