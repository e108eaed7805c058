using System;
using System.Collections.Generic;
using Dorvorio.Models.NOD.Wells;
using UnityEngine;

namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// Well symbols by symbol id.
    /// </summary>
    public interface IWellsManager
    {
        Sprite WellSprite(int symbolId);
    
        /// <summary>
        /// Loads the metadata records (welltops, stratigraphy, cores, ...) of one wellbore.
        /// </summary>
        void GetWellMetadataFromCloud(Guid id, Action<List<WellMetadata>> onLoaded, Action onFailed);
    }
}
