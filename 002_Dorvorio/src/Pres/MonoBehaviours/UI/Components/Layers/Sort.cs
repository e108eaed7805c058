/*
 * Internal layer sort choices: AZ, ZA, last updated and permission.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Layers
{
    internal enum Sort
    {
        AZ,
        ZA,
        LastUpdated,
        Permission,
    }
}
