/*
 * Keeps the list of contents and creates one MapObjectContent per data source ContentId. It also
 * answers lookups for sublayers, data sources and map objects across all contents. Every search
 * walks the list in insertion order and returns the first match. Lookups through LoadedLayers use
 * the loader's layers. Lookups through Layer.ChildLayers only see main layers that have been
 * built, and contents without one contribute nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO.DataSources;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Shared.Models.Internal;
using DataManagement = Dorvorio.Shared.Models.Internal.DataManagement;


namespace Dorvorio.Pres.Content
{
    public class ContentFactory : IContentFactory
    {
        private readonly List<IContent> _contentList = new List<IContent>();
        public IEnumerable<IContent> ContentList => _contentList;



        public Action<IContent> OnContentAdded { get; set; }






        /// <summary>
        /// Matches only on ContentId, not on name. A source that is already registered returns its
        /// existing content and does not raise OnContentAdded again.
        /// </summary>
        public IContent EnsureContent(IEditableDataSource source)
        {
            var content = ContentList.FirstOrDefault(c => c.ContentId.Equals(source.ContentId));
            if (content == null)
            {
                content = new MapObjectContent(source.Name, new DataSourceLoader(source));
                _contentList.Add(content);
                OnContentAdded?.Invoke(content);
            }
            return content;
        }

        public IEditableSublayer GetSubLayerById(Guid layerId)
        {
            foreach (var content in _contentList)
            {
                foreach (var subLayer in content.LoadedLayers)
                {
                    if (subLayer.ContentId.Equals(layerId))
                        return subLayer;
                }
            }
            return null;
        }
        
        
        /// <summary>
        /// Stops at the first child with a matching id. If that child is not a MapObjectSubLayer,
        /// the result is null and later contents are not searched.
        /// </summary>
        public MapObjectSubLayer GetMapObjectSubLayerFromId(Guid contentId)
        {
            foreach (var content in ContentList)
            {
                if (content.Layer == null)
                {
                    UnityEngine.Debug.LogWarning($"Content {content.ContentName} has no layer; cannot search it for ID {contentId}.");
                    continue;
                }

                var candidate = content.Layer.ChildLayers
                    .FirstOrDefault(x => x.ContentId.Equals(contentId));

                if (candidate == null)
                    continue;

                return candidate as MapObjectSubLayer;
            }

            UnityEngine.Debug.LogWarning($"GetMapObjectSubLayerFromId: SubLayer with ID {contentId} was not found in any ContentList item.");
            return null;
        }
        
        

        /// <summary>
        /// Tolerates a null list, null contents, null layers and null ChildLayers by yielding
        /// nothing for them. Children that are not MapObjectSubLayer are skipped.
        /// </summary>
        public IEnumerable<MapObject> GetAllObjects()
        {
            return ContentList
                ?.SelectMany(c => c?.Layer?.ChildLayers
                    ?.OfType<MapObjectSubLayer>()
                    .SelectMany(l => l.MapObjects) ?? Enumerable.Empty<MapObject>());
        }

        /// <summary>
        /// Filters by DataType and then casts. A matching child that is not a MapObjectSubLayer
        /// throws when the sequence is enumerated. Enumeration is deferred, so the result always
        /// reflects the layers at that moment.
        /// </summary>
        public IEnumerable<MapObject> GetAllObjectsOfType(DataManagement.DataType dataType)
        {
            return ContentList
                .SelectMany(c => c.Layer?.ChildLayers
                    .Where(l => l.DataType == dataType)
                    .Cast<MapObjectSubLayer>() ?? Enumerable.Empty<MapObjectSubLayer>())
                .SelectMany(l => l.MapObjects);
        }

        /// <summary>
        /// Returns the first map object of that type whose Name, cast to string, equals the given
        /// name.
        /// </summary>
        public MapObject FindMapObject(DataManagement.DataType dataType, string name)
        {
            return GetAllObjectsOfType(dataType).FirstOrDefault(m => (string)m.Name == name);
        }

        public MapObject FindMapObject(Guid contentId)
        {
            return GetAllObjects().FirstOrDefault(x => x.ContentId.Equals(contentId));
        }

        public bool TryGetContent(Guid contentId, out IContent content)
        {
            content = GetContent(contentId);
            return content != null;
        }
        
        /// <summary>
        /// Searches the items held inside each loaded sublayer, not the sublayer ids, and returns
        /// the data source of the first content that holds the id.
        /// </summary>
        public IEditableDataSource GetDataSourceForContentId(Guid contentId)
        {
            foreach (var content in _contentList)
            {
                foreach (var subLayer in content.LoadedLayers)
                {
                    if (subLayer.LayerContent.Contains(contentId))
                        return content.GetDataSource();
                }
            }
            return null;
        }
        
        
        /// <summary>
        /// Uses the same search as GetDataSourceForContentId, but returns the sublayer that holds
        /// the item.
        /// </summary>
        public IEditableSublayer GetSubLayerForContentId(Guid contentId)
        {
            foreach (var content in _contentList)
            {
                foreach (var subLayer in content.LoadedLayers)
                {
                    if (subLayer.LayerContent.Contains(contentId))
                        return subLayer;
                }
            }
            return null;
        }
        

        public IContent GetContent(Guid contentId)
        {
            return ContentList.FirstOrDefault(x => x.ContentId.Equals(contentId));
        }
    }
}
