/*
 * Describes one sublayer: its identity, data type and set information, the Guids it holds, and a
 * watchable loading state.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;

namespace Dorvorio.Models.DataSourceLayer
{
    public interface ISubLayer
    {
        #region Properties

        Guid ContentId { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        DataTypeInfo DataTypeInfo { get; set; }
        DataSetInfo[] SetInfos { get; set; }
        int NumberOfObjects { get; }
        /// <summary>
        /// Get-only, so callers change the list's contents instead of replacing the list.
        /// </summary>
        List<Guid> LayerContent { get; }
        SWatchable<LoadingState> State { get; }

        #endregion
    }
}
