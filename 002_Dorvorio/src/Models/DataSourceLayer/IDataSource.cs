/*
 * Describes a loadable data source: identity, display name and icon, its sublayers, and a
 * watchable loading state. Name and Icon are read-only, while ContentId, Description and UpdatedOn
 * can be assigned.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;
using UnityEngine;

namespace Dorvorio.Models.DataSourceLayer
{
    public interface IDataSource
    {
        #region Properties

        Guid ContentId { get; set; }
        string Name { get; }
        Sprite Icon { get; }
        string Description { get; set; }
        DateTime UpdatedOn { get; set; }
        IEnumerable<IEditableSublayer> SubLayers { get; }
        /// <summary>
        /// A separate sequence from SubLayers, so code that needs only loaded sublayers does not
        /// have to filter SubLayers itself.
        /// </summary>
        IEnumerable<IEditableSublayer> LoadedSubLayers { get; }
        int SubLayerCount { get; }
        SWatchable<ContentLoadingState> State { get; }

        #endregion
    }
}
