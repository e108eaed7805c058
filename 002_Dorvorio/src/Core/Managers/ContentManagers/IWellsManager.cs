using UnityEngine;

namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// Well symbols by symbol id.
    /// </summary>
    public interface IWellsManager
    {
        Sprite WellSprite(int symbolId);
    }
}
