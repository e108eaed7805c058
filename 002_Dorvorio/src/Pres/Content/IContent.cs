/*
 * Defines map content and the factory that holds it. Each IContent has a Guid, a main layer and a
 * ContentState, and loads data for a set of editable sublayers or unloads it; the factory keeps
 * the content list, signals additions through a callback, and looks up data sources, sublayers and
 * map objects by id, data type or name.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.DataLayer;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Pres.Content
{
    public interface IContent
    {
        string ContentName { get; }
        Guid ContentId { get; }
        MainLayer Layer { get; }
        IEnumerable<IEditableSublayer> LoadedLayers { get; }
        ContentState State { get; }
        void LoadData(IEnumerable<IEditableSublayer> layers);
        void UnloadData();

        IEditableDataSource GetDataSource();
    }

    public interface IContentFactory
    {
        IEnumerable<IContent> ContentList { get; }
        Action<IContent> OnContentAdded { get; set; }
        /// <summary>
        /// Returns a bool for whether the id was found and hands the content back through the out
        /// parameter.
        /// </summary>
        bool TryGetContent(Guid contentId, out IContent content);
        IContent GetContent(Guid contentId);
        IContent EnsureContent(IEditableDataSource source);
        
        IEditableDataSource GetDataSourceForContentId(Guid contentId);
        IEditableSublayer GetSubLayerForContentId(Guid contentId);
        IEditableSublayer GetSubLayerById(Guid layerId);
        MapObjectSubLayer GetMapObjectSubLayerFromId(Guid contentId);
        IEnumerable<MapObject> GetAllObjects();
        IEnumerable<MapObject> GetAllObjectsOfType(DataType dataType);
        MapObject FindMapObject(DataType dataType, string name);
        MapObject FindMapObject(Guid contentId);
    }

}
