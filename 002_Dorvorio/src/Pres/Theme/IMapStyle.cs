using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.Theme
{
    /// <summary>
    /// The part of a theme that styles the map: labels, cluster markers and the theme's own map setup.
    /// </summary>
    public interface IMapStyle
    {
        /// <summary>Colour of map object labels.</summary>
        Color LabelColor { get; }

        /// <summary>Font of regular map labels.</summary>
        TMP_FontAsset RegularLabelFont { get; }

        /// <summary>Font of emphasised map labels (rulers, highlighted labels).</summary>
        TMP_FontAsset BoldLabelFont { get; }

        /// <summary>Colour of the count shown on a cluster marker.</summary>
        Color ClusterLabelColor { get; }

        /// <summary>Fill colour of a cluster marker.</summary>
        Color ClusterFillColor { get; }

        /// <summary>Outline colour of a cluster marker.</summary>
        Color ClusterOutlineColor { get; }

        /// <summary>The map setup that comes with the theme (first entry of the map style list).</summary>
        MapSetup ThemeMapSetup { get; }
    }
}
