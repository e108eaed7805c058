/*
 * The serialized-tab constructor unpacks the DTO into the main constructor. That constructor
 * builds one series model per stored series and wraps them, with the graph settings and display
 * options, in an axis graph model named after the tab.
 */
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Shared.Models.Internal.InfoPanels;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    /// <summary>
    /// An info panel tab with an axis graph, built from a stored tab definition.
    /// </summary>
    public class GenericBarGraphTabViewModel
    {
        /// <summary>The tab header.</summary>
        public string Name { get; }

        /// <summary>The graph to draw.</summary>
        public AxisGraphModel GraphModel { get; }

        /// <summary>From a serialized tab.</summary>
        public GenericBarGraphTabViewModel(SerializableAxisGraphModel dto)
            : this(dto.Name, dto.Type, dto.Graphs, dto.Settings, dto.Align, dto.Coloring, dto.Labeling)
        {
        }

        public GenericBarGraphTabViewModel(string name, SerializableAxisGraphModel.AxisType type,
            SerializableAxisGraphModel.SeriesModelJson[] graphs, SerializableAxisGraphModel.GraphSettingsJson settings,
            SerializableAxisGraphModel.AlignType align, SerializableAxisGraphModel.ColoringType coloring,
            SerializableAxisGraphModel.LabelingType labeling)
        {
            Name = name;
            // A null series list gives an empty array, so a graph model is still built even when
            // no series were stored.
            var series = graphs?.Select(g => new AxisGraphModel.SeriesModel(g)).ToArray() ?? new AxisGraphModel.SeriesModel[0];
            // Alignment, colouring and labelling are carried over unchanged, and the graph is
            // named after the tab.
            GraphModel = new AxisGraphModel(type, series, new AxisGraphModel.GraphSettings(settings))
            {
                Name = name,
                Align = align,
                Coloring = coloring,
                Labeling = labeling
            };
        }
    }
}
