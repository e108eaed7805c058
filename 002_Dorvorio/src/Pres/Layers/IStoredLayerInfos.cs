/*
 * Exposes a single Save call for stored layer information.
 */
namespace Dorvorio.Pres.Layers
{
    public interface IStoredLayerInfos
    {
        void Save();
    }
}
