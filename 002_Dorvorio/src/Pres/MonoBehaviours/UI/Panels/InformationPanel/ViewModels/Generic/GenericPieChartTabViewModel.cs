using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Shared.Models.Internal.InfoPanels;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    /// <summary>
    /// An info panel tab with a pie chart, built from a stored tab definition.
    /// </summary>
    public class GenericPieChartTabViewModel : PieGraphViewModel
    {
        /// <summary>The tab header.</summary>
        public string Name { get; }

        public override PieGraphModel GraphModel { get; }

        /// <summary>From a serialized tab.</summary>
        public GenericPieChartTabViewModel(SerializablePieGraphModel dto)
            : this(dto.Name, dto.Type, dto.Items?.Select(i => new PieGraphModel.PieItem(i)).ToArray())
        {
        }

        public GenericPieChartTabViewModel(string name, SerializablePieGraphModel.PieType type, PieGraphModel.PieItem[] items)
        {
            Name = name;
            GraphModel = new PieGraphModel(type, items ?? new PieGraphModel.PieItem[0]) { Name = name };
            NoData = !GraphModel.HasData;
        }
    }
}
