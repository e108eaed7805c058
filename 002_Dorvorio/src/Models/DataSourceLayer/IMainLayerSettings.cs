/*
 * Stores the persisted settings of one main layer as content: name, expand, edit and enable flags,
 * an ordering index, the Guids of its neighbours, and its sublayer settings.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Pres.Layers;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Models.DataSourceLayer
{
    public interface IMainLayerSettings : IContentModel
    {
        #region Properties
        string LayerName { get; set; } 
        bool IsExpanded { get; set; } 
        bool IsEditable { get; set; } 
        bool IsEnabled { get; set; } 
        int OrderIndex { get; set; } 
        /// <summary>
        /// Neighbours are stored as Guids, so an implementation resolves them to layers itself.
        /// </summary>
        Guid LayerAbove { get; set; }
        Guid LayerBelow { get; set; }
	    
        IEnumerable<ISubLayerSettings> SubLayers { get; }  
	    #endregion
    }
}
