using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Layouts.GridTableView
{
    /// <summary>
    /// Cell size and spacing of a grid table view.
    /// </summary>
    public class GridSettings
    {
        /// <summary>Size of one cell.</summary>
        public Vector2 CellSize = new Vector2(120f, 24f);

        /// <summary>Gap between cells.</summary>
        public Vector2 Spacing = new Vector2(4f, 4f);

        /// <summary>The settings used when none are given; a new instance on each read.</summary>
        public static GridSettings Default => new GridSettings();
    }
}
