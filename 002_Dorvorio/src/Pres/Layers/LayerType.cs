/*
 * Separates map object layers from tool layers; MapObject is the zero default.
 */
using Dorvorio.Pres.MapObjects;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Pres.Layers
{
    public enum LayerType
    {
        MapObject,
        Tools
    }
}
