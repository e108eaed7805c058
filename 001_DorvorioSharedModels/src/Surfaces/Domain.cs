/*
 * Enumerates a surface's measurement domain, with Unknown as the zero default.
 */
using System;

namespace Dorvorio.Shared.Models.Surfaces
{
    [Serializable]
    public enum Domain
    {
        Unknown,
        Meter,
        Feet,
        Millisecond,
    }
}
