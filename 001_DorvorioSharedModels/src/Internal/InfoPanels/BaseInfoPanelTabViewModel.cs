/*
 * Defines the JSON shapes of info panel tabs: an abstract base holding the tab name and a TabType
 * discriminator, and concrete tabs for text lists, text with an image, pie graphs, axis graphs,
 * task lists, descriptions and images. Each concrete class returns a fixed InfoPanelTabType, so a
 * reader of the JSON can choose which type to build. Graph tabs nest small structs for series,
 * points, settings, axes, padding and 2D vectors, with colours held as RGB values. Most data
 * enters through constructors and is exposed through get-only properties or public fields. The
 * text list and text-with-image tabs each come in two variants that differ only in whether Content
 * values are strings or objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.Internal.Colors;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dorvorio.Shared.Models.Internal.InfoPanels
{
    /// <summary>
    /// Abstract serializable info panel tab view model. Contains a name, which will be displayed as the tab title in the info panel.
    /// Contains a TabType definition to know which type this tab is when deserializing<para />
    /// to add new <see cref="IInfoPanelTab"/> models
    /// a) create a model that derives from <see cref="IInfoPanelTab"/>
    /// b) create a new Serialized* model that inherits the type above
    /// c) add the new type to <see cref="InfoPanelTabType"/>
    /// d) add support for mapping the serialized model either to IInfoPanelTab in infopanelservice DeserializeInfoPanelTab
    ///    or in api InfoPanelDto constructor for server use
    ///
    /// All child classes must implement <see cref="TabType"/>
    /// </summary>
    public abstract class SerializableBaseInfoPanelTabViewModel : IInfoPanelTab
    {
        /// <summary>
        /// Defines the type of the viewmodel
        /// </summary>
        [JsonProperty("TabType")]
        public abstract InfoPanelTabType TabType { get; }

        /// <summary>
        /// Defines the name of the tab, which is displayed as headers in the infopanel.
        /// </summary>
        [JsonProperty("Name")]
        public string Name { get; }

        /// <summary>
        /// Name has no setter, so this constructor is the only place it is assigned; each derived
        /// constructor passes its name through here.
        /// </summary>
        protected SerializableBaseInfoPanelTabViewModel(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Serializable view model for generic info panel tabs. Holds a name, and a dictionary of info, with a name and description.
    /// </summary>
    [Serializable]
    public class SerializableTextListTabViewModel : SerializableBaseInfoPanelTabViewModel
    {
        /// <summary> All data entries in each row of info panel view model. Key and value </summary>
        [JsonProperty("Content")]
        public Dictionary<string, string> Content;

        [JsonProperty("TabType")]
        public override InfoPanelTabType TabType => InfoPanelTabType.TextList;

        public SerializableTextListTabViewModel(string name, Dictionary<string, string> content)
            : base(name)
        {
            Content = content;
        }
    }

    /// <summary>
    /// Same shape as SerializableTextListTabViewModel, except that Content values are objects, so
    /// numbers or nested values keep their own JSON types instead of being written as strings.
    /// </summary>
    [Serializable]
    public class SerializableTextListTabViewModelNew : SerializableBaseInfoPanelTabViewModel
    {
        /// <summary> All data entries in each row of info panel view model. Key and value </summary>
        [JsonProperty("Content")]
        public Dictionary<string, object> Content;

        /// <summary>
        /// Reports the same TabType as SerializableTextListTabViewModel, so TabType alone does not
        /// say whether Content values are strings or objects.
        /// </summary>
        [JsonProperty("TabType")]
        public override InfoPanelTabType TabType => InfoPanelTabType.TextList;

        public SerializableTextListTabViewModelNew(string name, Dictionary<string, object> content)
            : base(name)
        {
            Content = content;
        }
    }

    /// <summary>
    /// Serializable viewmodel for text list along with an image url. Holds the same content as <see cref="SerializableTextListTabViewModel"/>,
    /// along with a url for an image
    /// </summary>
    [Serializable]
    public class SerializableTextListAndImageTabViewModel : SerializableBaseInfoPanelTabViewModel
    {
        [JsonProperty("Content")]
        public Dictionary<string, string> Content;
        /// <summary>
        /// Url has a setter, unlike Name, so it can be replaced after construction.
        /// </summary>
        [JsonProperty("Url")]
        public string Url { get; set; }

        [JsonProperty("TabType")]
        public override InfoPanelTabType TabType => InfoPanelTabType.TextListAndImage;

        public SerializableTextListAndImageTabViewModel(string name, Dictionary<string, string> content, string imageUrl)
            : base(name)
        {
            Content = content;
            Url = imageUrl;
        }
    }

    /// <summary>
    /// Object-valued variant of SerializableTextListAndImageTabViewModel; it reports the same
    /// TextListAndImage TabType.
    /// </summary>
    [Serializable]
    public class SerializableTextListAndImageTabViewModelNew : SerializableBaseInfoPanelTabViewModel
    {
        [JsonProperty("Content")]
        public Dictionary<string, object> Content;
        [JsonProperty("Url")]
        public string Url { get; set; }

        [JsonProperty("TabType")]
        public override InfoPanelTabType TabType => InfoPanelTabType.TextListAndImage;

        public SerializableTextListAndImageTabViewModelNew(string name, Dictionary<string, object> content, string imageUrl)
            : base(name)
        {
            Content = content;
            Url = imageUrl;
        }
    }

    /// <summary>
    /// Pie graph tab: Type selects one of the PieType styles, and Items holds one labelled,
    /// coloured value per entry.
    /// </summary>
    [Serializable]
    public class SerializablePieGraphModel : SerializableBaseInfoPanelTabViewModel
    {
        [JsonProperty("TabType")]
        public override InfoPanelTabType TabType => InfoPanelTabType.PieGraph;
        /// <summary>
        /// If the serializer writes enums as numbers, which is the Newtonsoft default, a member's
        /// meaning depends on its position, so reordering members would change how stored values
        /// are read back.
        /// </summary>
        public enum PieType { HalfPie, WholePie, Rings, Disconnected, Coloured, Donut, Generic }

        [JsonProperty("Type")]
        public PieType Type { get; }
        [JsonProperty("Items")]
        public PieItemDto[] Items { get; }

        public SerializablePieGraphModel(string name, PieType type, PieItemDto[] items) : base(name)
        {
            Type = type;
            Items = items;
        }

        /// <summary>
        /// Serializable / deserialized pie graph preview.
        /// </summary>
        [Serializable]
        public struct PieItemDto
        {
            /// <summary>
            /// All three properties are get-only and set only in the constructor;
            /// default(PieItemDto) has a null Label, a Value of 0 and a default RGB.
            /// </summary>
            [JsonProperty("Label")]
            public string Label { get; }
            [JsonProperty("Value")]
            public double Value { get; }
            [JsonProperty("Color")]
            public RGB Color { get; }

            public PieItemDto(string label, double value, RGB color)
            {
                Label = label;
                Value = value;
                Color = color;
            }
        }
    }

    /// <summary>
    /// Axis-based graph tab shared by line, bar, radial, wellpath, horizontal and depth charts;
    /// Type picks the chart form, and Graphs holds one series per entry.
    /// </summary>
    [Serializable]
    public class SerializableAxisGraphModel : SerializableBaseInfoPanelTabViewModel
    {
        [JsonProperty("Type")]
        public AxisType Type;

        /// <summary>
        /// These three fields have no JsonProperty attribute and are not constructor parameters, so
        /// they are set after construction; unset, Align is Group and Labeling is ValueTicks, the
        /// first enum members, while Coloring starts at Graph.
        /// </summary>
        public AlignType Align;
        public LabelingType Labeling;
        public ColoringType Coloring = ColoringType.Graph;

        [JsonProperty("Graphs")]
        public SeriesModelJson[] Graphs;

        [JsonProperty("Settings")]
        public GraphSettingsJson Settings;

        /// <summary>
        /// Every AxisType reports BarGraph, so a line or depth chart carries the same discriminator
        /// as a bar chart, and only the Type field tells them apart.
        /// </summary>
        [JsonProperty("TabType")]
        public override InfoPanelTabType TabType => InfoPanelTabType.BarGraph;

        /// <summary>
        /// Marked as the constructor Newtonsoft uses when deserializing; the collection expression
        /// [graph] wraps the single series in a one-element array before chaining to the array
        /// overload.
        /// </summary>
        [JsonConstructor]
        public SerializableAxisGraphModel(string name, AxisType type, SeriesModelJson graph, GraphSettingsJson? settings = null)
            : this(name, type, [graph], settings)
        { }

        public SerializableAxisGraphModel(string name, AxisType type, SeriesModelJson[] graphs, GraphSettingsJson? settings = null)
            : base(name)
        {
            Type = type;
            Graphs = graphs;
            // A null settings argument becomes GraphSettingsJson.None: zero padding, empty axis
            // labels at zero offset, and the legend shown.
            Settings = settings ?? GraphSettingsJson.None;
        }

        /// <summary>
        /// One named, coloured series; its points are listed in PointsJson.
        /// </summary>
        [Serializable]
        public struct SeriesModelJson
        {
            [JsonProperty("Name")]
            public string Name;
            [JsonProperty("Color")]
            public RGB Color;
            [JsonProperty("PointsJson")]
            public PointJson[] PointsJson;

            public SeriesModelJson(string name, RGB color, PointJson[] pointsJson)
            {
                Name = name;
                Color = color;
                PointsJson = pointsJson;
            }
        }

        [Serializable]
        public struct PointJson
        {
            [JsonProperty("Position")]
            public Vector2Json Position;
            [JsonProperty("Name")]
            public string Name;
            [JsonProperty("Color")]
            public RGB Color;

            /// <summary>
            /// A point built from a position alone gets an empty name and black, RGB(0, 0, 0).
            /// </summary>
            public PointJson(Vector2Json position)
                : this(position, string.Empty, new RGB(0, 0, 0))
            { }

            public PointJson(Vector2Json position, string name, RGB color)
            {
                Position = position;
                Name = name;
                Color = color;
            }
        }

        /// <summary>
        /// Graph layout: padding around the plot, a label and label offset for each axis, and
        /// whether to show the legend.
        /// </summary>
        [Serializable]
        public struct GraphSettingsJson
        {
            [JsonProperty("Padding")]
            public RectBoundsJson Padding;
            [JsonProperty("AxisX")]
            public AxisJson AxisX;
            [JsonProperty("AxisY")]
            public AxisJson AxisY;
            [JsonProperty("ShowLegend")]
            public bool ShowLegend;

            public GraphSettingsJson(RectBoundsJson padding, AxisJson axisX, AxisJson axisY, bool showLegend)
            {
                Padding = padding;
                AxisX = axisX;
                AxisY = axisY;
                ShowLegend = showLegend;
            }

            /// <summary>
            /// An expression-bodied property, so each access builds a new value rather than
            /// returning a shared instance.
            /// </summary>
            public static GraphSettingsJson None => new GraphSettingsJson(RectBoundsJson.Zero, new AxisJson(string.Empty), new AxisJson(string.Empty), true);

            [Serializable]
            public struct AxisJson
            {
                [JsonProperty("Label")]
                public string Label;
                [JsonProperty("LabelOffset")]
                public Vector2Json LabelOffset;

                /// <summary>
                /// Chains with a zero label offset, so new AxisJson("Depth") equals new
                /// AxisJson("Depth", Vector2Json.Zero).
                /// </summary>
                public AxisJson(string label)
                    : this(label, Vector2Json.Zero)
                {
                }

                public AxisJson(string label, Vector2Json labelOffset)
                {
                    Label = label;
                    LabelOffset = labelOffset;
                }

                public static AxisJson None => new AxisJson(string.Empty, Vector2Json.Zero);
            }
        }

        /// <summary>
        /// Chart forms for SerializableAxisGraphModel.Type; they all travel under the BarGraph
        /// TabType, so adding a form needs no new InfoPanelTabType.
        /// </summary>
        public enum AxisType
        {
            Line,
            Bar,
            BarStacked,
            StackedBar,
            GroupedBar,
            Radial,
            Wellpath,
            Horizontal,
            Depth
        }

        public enum AlignType
        {
            Group,
            Parallel
        }

        public enum ColoringType
        {
            Point,
            Graph,
            Individual,
            Element,
            Series,
            Line
        }

        public enum LabelingType
        {
            ValueTicks,
            Groups,
            Group,
            Default
        }
    }

    [Serializable]
    public class SerializableTaskListViewModel : SerializableBaseInfoPanelTabViewModel
    {
        /// <summary>
        /// Hides the base get-only Name with a settable property under the same JSON name; the
        /// constructor writes both, so base-typed and derived-typed reads agree until this one is
        /// reassigned.
        /// </summary>
        [JsonProperty("Name")]
        public new string Name { get; set; }

        [JsonProperty("Legends")]
        public List<string> Legends { get; }

        [JsonProperty("Tasks")]
        public List<TaskModelDto> Tasks { get; }

        /// <summary>
        /// The lists are stored as passed, not copied, so changes the caller makes later show up in
        /// this tab.
        /// </summary>
        public SerializableTaskListViewModel(string name, List<string> legends, List<TaskModelDto> tasks) : base(name)
        {
            Name = name;
            Legends = legends;
            Tasks = tasks;
        }

        public override InfoPanelTabType TabType { get => InfoPanelTabType.TaskList; }
    }

    [Serializable]
    public class SerializableDescriptionViewModel : SerializableBaseInfoPanelTabViewModel
    {
        [JsonProperty("Content")]
        public DescriptionContent Content;

        [JsonProperty("TabType")]
        public override InfoPanelTabType TabType => InfoPanelTabType.Description;

        public SerializableDescriptionViewModel(string name, DescriptionContent content)
            : base(name)
        {
            Content = content;
        }
    }

    [Serializable]
    public class SerializableImageOnlyViewModel : SerializableBaseInfoPanelTabViewModel
    {
        [JsonProperty("Url")]
        public string Url;

        /// <summary>
        /// Single-image tab holding only a name and an image url.
        /// </summary>
        public SerializableImageOnlyViewModel(string name, string url) : base(name)
        {
            Url = url;
        }

        public override InfoPanelTabType TabType => InfoPanelTabType.ImageOnly;
    }

    [Serializable]
    public class SerializableImageGalleryViewModel : SerializableBaseInfoPanelTabViewModel
    {
        [JsonProperty("Urls")]
        public List<string> Urls;

        /// <summary>
        /// Gallery tab; Urls is stored as passed, and its order is the order in which the urls were
        /// given.
        /// </summary>
        public SerializableImageGalleryViewModel(string name, List<string> urls) : base(name)
        {
            Urls = urls;
        }

        public override InfoPanelTabType TabType => InfoPanelTabType.ImageGallery;
    }

    [Serializable]
    public class TaskModelDto
    {
        [JsonProperty("Category")]
        public string Category { get; }

        [JsonProperty("Type")]
        public string Type { get; }

        [JsonProperty("Status")]
        public string Status { get; }

        [JsonProperty("ExpiryDate")]
        public string ExpiryDate { get; }

        /// <summary>
        /// Each null argument becomes "Not Set"; for example new TaskModelDto("Drilling", null,
        /// null, null) keeps Category and sets Type, Status and ExpiryDate to "Not Set", while an
        /// empty string is kept as it is.
        /// </summary>
        public TaskModelDto(string category, string type, string status, string expiryDate)
        {
            Category = category ?? "Not Set";
            Type = type ?? "Not Set";
            Status = status ?? "Not Set";
            ExpiryDate = expiryDate ?? "Not Set";
        }
    }
    [Serializable]
    public class DescriptionContent
    {
        [JsonProperty("DescriptionText")]
        public string DescriptionText { get; }

        [JsonProperty("Source")]
        public string Source { get; }

        [JsonProperty("DateUpdated")]
        public string DateUpdated { get; }

        /// <summary>
        /// DateUpdated is a plain string stored as given, with no parsing or format check.
        /// </summary>
        public DescriptionContent(string descriptionText, string source, string dateUpdated)
        {
            DescriptionText = descriptionText;
            Source = source;
            DateUpdated = dateUpdated;
        }
    }

    /// <summary>
    /// RectBoundsJson
    /// </summary>
    [Serializable]
    public struct RectBoundsJson {
        [JsonProperty("Top")]
        public float Top;
        [JsonProperty("Left")]
        public float Left;
        [JsonProperty("Bottom")]
        public float Bottom;
        [JsonProperty("Right")]
        public float Right;

        /// <summary>
        /// Arguments run top, left, bottom, right, so new RectBoundsJson(10, 5, 0, 0) sets Top to
        /// 10 and Left to 5.
        /// </summary>
        public RectBoundsJson(float top, float left, float bottom, float right) {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public static RectBoundsJson Zero => new RectBoundsJson(0.0f, 0.0f, 0.0f, 0.0f);
    }

    /// <summary>
    /// Vector2Json
    /// </summary>
    [Serializable]
    public struct Vector2Json {
        [JsonProperty("X")]
        public double X;
        [JsonProperty("Y")]
        public double Y;

        public Vector2Json(double x, double y) {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Zero is the default label offset used by AxisJson and by GraphSettingsJson.None.
        /// </summary>
        public static Vector2Json Zero => new Vector2Json(0.0, 0.0);
        public static Vector2Json One => new Vector2Json(1.0, 1.0);
    }
}
