/*
 * Serializable tab definitions for the information panel. An abstract base implements
 * IInfoPanelTab, and each subclass fixes TabType to one InfoPanelTabType value and carries the
 * fields for that kind of content. Reading TabType therefore tells which subclass an instance is
 * and which content fields it has. Name only passes the serialized TabName through.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Shared.Models.Internal.InfoPanels;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.ScriptableViewModels
{
    /// <summary>A configured tab: its header; the subclasses hold the content of each tab kind.</summary>
    [Serializable]
    public abstract class ScriptableInfoPanelTab : IInfoPanelTab
    {
        /// <summary>
        /// Serialized header text. Name returns it unchanged, with no fallback or trimming.
        /// </summary>
        public string TabName;

        public string Name => TabName;
        /// <summary>
        /// Each subclass returns a constant, so the type of a tab never changes after it is
        /// created.
        /// </summary>
        public abstract InfoPanelTabType TabType { get; }
    }

    /// <summary>Rows of text with an image.</summary>
    [Serializable]
    public class ScriptableTextListAndImageTab : ScriptableInfoPanelTab
    {
        /// <summary>
        /// Starts empty rather than null, so a newly made tab can be enumerated at once. Dictionary
        /// keys are unique, so two rows cannot share a left-hand text.
        /// </summary>
        public Dictionary<string, string> Content = new Dictionary<string, string>();
        /// <summary>
        /// Kept apart from Content, so a tab can have text rows with no image URL set.
        /// </summary>
        public string ImageUrl;
        public override InfoPanelTabType TabType => InfoPanelTabType.TextWithImageList;
    }

    /// <summary>Rows of text.</summary>
    [Serializable]
    public class ScriptableTextListTab : ScriptableInfoPanelTab
    {
        /// <summary>
        /// Same key/value row shape as the text-with-image tab, but with no image field.
        /// </summary>
        public Dictionary<string, string> Content = new Dictionary<string, string>();
        public override InfoPanelTabType TabType => InfoPanelTabType.TextList;
    }

    /// <summary>One image from a URL.</summary>
    [Serializable]
    public class ScriptableImageOnlyTab : ScriptableInfoPanelTab
    {
        public string Url;
        public override InfoPanelTabType TabType => InfoPanelTabType.SingleImage;
    }

    /// <summary>A pie chart.</summary>
    [Serializable]
    public class ScriptablePieGraphTab : ScriptableInfoPanelTab
    {
        public SerializablePieGraphModel.PieType Type;
        /// <summary>
        /// Starts as an empty array rather than null, so code reading Items can enumerate it
        /// without a null check.
        /// </summary>
        public SerializablePieGraphModel.PieItemDto[] Items = new SerializablePieGraphModel.PieItemDto[0];
        public override InfoPanelTabType TabType => InfoPanelTabType.PieGraph;
    }

    /// <summary>An axis graph.</summary>
    [Serializable]
    public class ScriptableBarGraphTab : ScriptableInfoPanelTab
    {
        public SerializableAxisGraphModel.AxisType Type;
        /// <summary>
        /// Settings, Coloring and this array start with explicit values, while Type, Align and
        /// Labeling start at their enum's default (zero) value.
        /// </summary>
        public SerializableAxisGraphModel.SeriesModelJson[] Graphs = new SerializableAxisGraphModel.SeriesModelJson[0];
        public SerializableAxisGraphModel.GraphSettingsJson Settings = SerializableAxisGraphModel.GraphSettingsJson.None;
        public SerializableAxisGraphModel.AlignType Align;
        public SerializableAxisGraphModel.ColoringType Coloring = SerializableAxisGraphModel.ColoringType.Graph;
        public SerializableAxisGraphModel.LabelingType Labeling;
        public override InfoPanelTabType TabType => InfoPanelTabType.BarGraph;
    }

    /// <summary>A task list.</summary>
    [Serializable]
    public class ScriptableTaskGraphTab : ScriptableInfoPanelTab
    {
        public List<string> Legends = new List<string>();
        /// <summary>
        /// Both lists start empty, so a task tab with no legends or tasks is still valid to
        /// enumerate.
        /// </summary>
        public List<TaskModelDto> Tasks = new List<TaskModelDto>();
        public override InfoPanelTabType TabType => InfoPanelTabType.TaskList;
    }
}
