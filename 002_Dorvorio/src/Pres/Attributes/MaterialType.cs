/*
 * Enumerates material styles, with None as the zero default value.
 */
namespace Dorvorio.Pres.Attributes
{
    public enum MaterialType
    {
        None,
        Solid,
        Stripes,
        Icon,
        Surface
    }
}
