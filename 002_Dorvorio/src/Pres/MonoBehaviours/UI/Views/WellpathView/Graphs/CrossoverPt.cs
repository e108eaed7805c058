/*
 * A pair of 2D points holding the start and end of a crossover segment.
 */
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs {
    internal struct CrossoverPt {
        public Vector2 From;
        public Vector2 To;

        public CrossoverPt(Vector2 from, Vector2 to) {
            From = from;
            To = to;
        }
    }
}
