/*
 * Swaps a graph alignment between Left and Right; any other value throws
 * ArgumentOutOfRangeException.
 */
using System;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs {
    public static class GraphEnumExtensions {
        public static GraphAlignment Opposite(this GraphAlignment align) {
            switch (align) {
                case GraphAlignment.Right:
                    return GraphAlignment.Left;
                case GraphAlignment.Left:
                    return GraphAlignment.Right;
                default: throw new ArgumentOutOfRangeException("align", align, null);
            }
        }
    }
}
