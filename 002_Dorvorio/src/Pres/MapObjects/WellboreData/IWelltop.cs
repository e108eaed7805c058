/*
 * Describes a welltop as a named, coloured depth range.
 */
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    public interface IWelltop
    {
        string Name { get; }
        Color Color { get; }
        FloatRange DepthRange { get; }
    }
}
