/*
 * Base for pie graph view models: subclasses supply the PieGraphModel, and NoData is a flag that
 * callers set and read.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    public abstract class PieGraphViewModel
    {
        public bool NoData { get; set; }
        public abstract PieGraphModel GraphModel { get; }
    }
}
