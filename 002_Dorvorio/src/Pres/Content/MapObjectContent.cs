using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO.DataSources;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Shared.Models.GeoJson;
using Dorvorio.Shared.Models.Internal.DataManagement;
using GeoJSON.Net.Feature;
using UnityEngine;

namespace Dorvorio.Pres.Content
{
    /// <summary>
    /// The content of one data source on the map: a MapObjectMainLayer with one
    /// MapObjectSubLayer per data sublayer, and the map objects made from the features its
    /// loader fetches. Each map sub-layer is announced to the ContentManager; the 2D view draws
    /// it through a MapObjectLayerRenderer.
    /// </summary>
    public class MapObjectContent : AbstractContent
    {
        private readonly HashSet<MapObjectSubLayer> _knownLayers = new HashSet<MapObjectSubLayer>();

        /// <summary>A content without a data source, e.g. the custom polygons.</summary>
        public MapObjectContent(string name) : this(name, null)
        {
        }

        public MapObjectContent(string name, IDataSourceLoader dataSourceLoader) : base(name, dataSourceLoader)
        {
            // Data types being loaded show as loading until the loader is done.
            State.Loading.OnChanged += state =>
            {
                var isLoading = state == ContentLoadingState.Loading || state == ContentLoadingState.Queued;
                foreach (var dataType in _knownLayers.Select(l => l.DataType).Distinct().ToArray())
                    ContentManager.Instance.EnsureDataType(dataType).NotifyLoadingContent(this, isLoading);
            };
        }

        protected override MainLayer LayerConstructor()
        {
            var layer = new MapObjectMainLayer(MainLayerSettings, this);
            layer.ChildLayers.OnValueChanged += () => AnnounceNewLayers(layer);
            AnnounceNewLayers(layer);
            return layer;
        }

        private void AnnounceNewLayers(MainLayer layer)
        {
            _knownLayers.RemoveWhere(l => !layer.ChildLayers.Contains(l));
            foreach (var subLayer in layer.ChildLayers.OfType<MapObjectSubLayer>().ToArray())
            {
                if (_knownLayers.Add(subLayer))
                    ContentManager.Instance.MapObjectLayerAdded(subLayer);
            }
        }

        /// <summary>
        /// Makes map objects of the features in the sublayer's map layer (creating the map layer
        /// if missing). Features already present are updated when checkForUpdate is set and left
        /// alone otherwise.
        /// </summary>
        public override void CreateOrUpdate(IEnumerable<Feature> features, IEditableSublayer layer, bool checkForUpdate)
        {
            var mainLayer = GetLayer() as MapObjectMainLayer;
            if (mainLayer == null)
                return;

            var mapLayer = mainLayer.ChildLayers.FirstOrDefault(l => l.ContentId.Equals(layer.ContentId)) as MapObjectSubLayer;
            if (mapLayer == null && layer is Dorvorio.Core.DataLayer.SubLayer dataLayer)
            {
                mainLayer.AddSubLayer(dataLayer);
                mapLayer = mainLayer.ChildLayers.FirstOrDefault(l => l.ContentId.Equals(layer.ContentId)) as MapObjectSubLayer;
            }

            if (mapLayer == null)
            {
                Debug.LogError($"{ContentName}: no map layer for {layer.Name}");
                return;
            }

            var created = new List<MapObject>();
            foreach (var feature in features)
            {
                if (feature?.Properties == null || !feature.Properties.ContainsKey(MapObject.PropertyKeys.ContentId))
                    continue;

                Guid id;
                try
                {
                    id = Id(feature);
                }
                catch (Exception)
                {
                    Debug.LogWarning($"{ContentName}: feature without a valid ContentId skipped.");
                    continue;
                }

                var existing = mapLayer.FindById(id);
                if (existing != null)
                {
                    if (checkForUpdate)
                    {
                        existing.Name.Value = MapObject.PropertyKeys.GetName(feature);
                        existing.SetProperties(feature);
                        existing.UpdateGeometry(feature.Geometry);
                    }

                    continue;
                }

                if (created.Any(m => m.ContentId.Equals(id)))
                    continue;

                // A saved surface's display state (its textures and settings) is loaded first, and its map object made
                // once that is there (while the content is still loaded), so its visualizer finds it.
                var surfaceManager = DataManagerFactory.GetSurfaceManager();
                if (mapLayer.DataType == DataType.Surface && surfaceManager.GetSurface(id) == null)
                {
                    surfaceManager.GetSurfaceRawFromCloud(id, (req, res) => { if (Layer != null) CreateOrUpdate(new[] { feature }, layer, false); });
                    continue;
                }

                try
                {
                    var mapObject = CreateMapObject(feature, mapLayer);
                    if (mapObject != null)
                        created.Add(mapObject);
                }
                catch (Exception e)
                {
                    Debug.LogError($"{ContentName}: could not make a map object of {id}. {e.Message}");
                }
            }

            if (created.Count > 0)
                mapLayer.AddMapObjects(created);
        }

        /// <summary>
        /// The map object class for the layer's data type; other data types get a generic area
        /// for polygons. Points and lines of other types have no class and are skipped.
        /// </summary>
        private static MapObject CreateMapObject(Feature feature, MapObjectSubLayer layer)
        {
            switch (layer.DataType)
            {
                case DataType.Wellbore: return new Wellbore(feature, layer);
                case DataType.Discovery: return new Discovery(feature, layer);
                case DataType.Facility: return new Facility(feature, layer);
                case DataType.Company: return new Company(feature, layer);
                case DataType.Block: return new Block(feature, layer);
                case DataType.Baa: return new Baa(feature, layer);
                case DataType.Field: return new Field(feature, layer);
                case DataType.Licence: return new Licence(feature, layer);
                case DataType.Prospect: return new Prospect(feature, layer);
                case DataType.ApaArea: return new ApaArea(feature, layer);
                case DataType.SubArea: return new SubArea(feature, layer);
                case DataType.ConcessionArea: return new ConcessionArea(feature, layer);
                case DataType.SurveyArea: return new SurveyArea(feature, layer);
                case DataType.Coral: return new Coral(feature, layer);
                case DataType.DeepSeaMineral: return new DeepSeaMineral(feature, layer);
                case DataType.Pipeline: return new Pipeline(feature, layer);
                case DataType.PowerLine: return new PowerLine(feature, layer);
                case DataType.FaultsBoundary: return new FaultBoundary(feature, layer);
                case DataType.Surface: return new GeologicalSurface(feature, layer);
            }

            switch (feature.Geometry.GetGeoType())
            {
                case GeoType.Polygon:
                    return new Area(feature, layer, layer.DataType);
                default:
                    Debug.LogWarning($"No map object class for {layer.DataType} {feature.Geometry?.Type}; skipped.");
                    return null;
            }
        }

        protected override void RemoveContent()
        {
            // The main layer has deleted its sub-layers and their objects by now.
            _knownLayers.Clear();
        }
    }
}
