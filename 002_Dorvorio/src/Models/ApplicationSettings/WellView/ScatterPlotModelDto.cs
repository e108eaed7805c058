/*
 * Serializable records for a well view scatter plot and the log sources it draws from.
 * ScatterPlotModelDto copies a ScatterPlotModel into strings, floats and nested LogSourceDto
 * entries. Its ToNiceObject rebuilds the model, parsing each stored enum name with a fixed
 * fallback. LogSourceDto stores a plot source's file data as a string dictionary keyed by the
 * LogDataDto constants. When its item type name does not parse, it falls back to
 * PlotParsingExtensions.Parse.
 */
using System;
using Dorvorio.IO.Serialization;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets;
using Dorvorio.Core.Utils;
using System.Collections.Generic;
using ColoringKind = Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.ColoringType;

namespace Dorvorio.Models.ApplicationSettings.WellView
{
  /// <summary>
  /// A null model is stored as a record with IsValid false, and loads back as null.
  /// </summary>
  public class ScatterPlotModelDto : ISerializable<ScatterPlotModel>
  {
    public string WellboreId;

    public Vector2Json WidgetPosition;
    public LogSourceDto LogSourceX;
    public string SelectedX;
    public string SelectedXParameters;
    public string ScaleTypeX;
    public float CustomScaleX;

    public LogSourceDto LogSourceY;
    public string SelectedY;
    public string SelectedYarameters;
    public string ScaleTypeY;
    public float CustomScaleY;

    public LogSourceDto WelltopSource;
    public string Welltop;

    public LogSourceDto ColoringWelltopSource;
    public string ColoringType;
    public string ScaleType;

    public bool IsValid;

    /// <summary>
    /// Returns right after setting IsValid when the source is null, leaving every other field at
    /// its default.
    /// </summary>
    public ScatterPlotModelDto(ScatterPlotModel source)
    {
      IsValid = source != null;
      if(!IsValid) {
        return;
      }

      // The wellbore Guid is stored as text. Guid.Parse in ToNiceObject throws if that text is not
      // a valid Guid.
      WellboreId = source.WellboreId.ToString();
      WidgetPosition = new Vector2Json(source.WidgetPosition);

      LogSourceX = new LogSourceDto(source.plotSourceX);
      SelectedX = source.SelectedX;
      SelectedXParameters = source.SelectedXParameters?.ToString();
      ScaleTypeX = source.ScaleTypeX.ToString();
      CustomScaleX = source.CustomScaleX;

      LogSourceY = new LogSourceDto(source.plotSourceY);
      SelectedY = source.SelectedY;
      SelectedYarameters = source.SelectedYParameters?.ToString();
      ScaleTypeY = source.ScaleTypeY.ToString();
      CustomScaleY = source.CustomScaleY;

      WelltopSource = new LogSourceDto(source.WelltopSource);
      Welltop = source.Welltop;

      ColoringWelltopSource = new LogSourceDto(source.ColoringWelltopSource);
      ColoringType = source.ColoringType.ToString();

      ScaleType = source.ScaleType.ToString();
    }

    /// <summary>
    /// Returns null for a record that was written from a null model.
    /// </summary>
    public ScatterPlotModel ToNiceObject()
    {
      if(!IsValid) {
        return null;
      }

      // The stored name "Formation" is mapped to the name of ColoringKind.WelltopSource before
      // parsing. Any other text goes straight to ParseEnum, with Depth as the fallback.
      var coloringType = ColoringType == "Formation"
        ? ColoringKind.WelltopSource.ToString()
        : ColoringType;

      return new ScatterPlotModel
      {
        WellboreId = Guid.Parse(WellboreId),
        WidgetPosition = WidgetPosition.ToNiceObject(),

        plotSourceX = LogSourceX.ToNiceObject(),
        SelectedX = SelectedX,
        SelectedXParameters = SelectedXParameters,
        ScaleTypeX = ScaleTypeX.ParseEnum(GraphScaleType.Linear),
        CustomScaleX = CustomScaleX,

        plotSourceY = LogSourceY.ToNiceObject(),
        SelectedY = SelectedY,
        SelectedYParameters = SelectedYarameters,
        ScaleTypeY = ScaleTypeY.ParseEnum(GraphScaleType.Linear),
        CustomScaleY = CustomScaleY,

        WelltopSource = WelltopSource?.ToNiceObject() ?? PlotSource.Empty,
        Welltop = Welltop,

        ColoringWelltopSource = ColoringWelltopSource?.ToNiceObject() ?? PlotSource.Empty,
        ColoringType = coloringType.ParseEnum(ColoringKind.Depth),

        ScaleType = ScaleType.ParseEnum(AxisScaleType.RelativeFit),
      };
    }

  }

  /// <summary>
  /// Stores a PlotSource's file type, file name and source in a dictionary, along with the item and
  /// input types as enum names.
  /// </summary>
  public class LogSourceDto : ISerializable<PlotSource>
  {
    public Dictionary<string, string> LogData;
    public string PlotItemType;
    public string PlotInputType;

    public string PeriodicType;

    /// <summary>
    /// PeriodicType is not written here. It is only read back in ToNiceObject when PlotItemType
    /// fails to parse.
    /// </summary>
    public LogSourceDto(PlotSource source)
    {
      LogData = new Dictionary<string, string>
      {
        {LogDataDto.LogTypeKey, source.FileData.Type.ToString() },
        {LogDataDto.FileKey, source.FileData.FileName },
        {LogDataDto.SourceKey, source.FileData.Source },
      };

      PlotItemType = source.ItemType.ToString();
      PlotInputType = source.InputType.ToString();
    }

    public PlotSource ToNiceObject()
    {
      var newFileType = string.Empty;
      var newFileFileName = string.Empty;
      var newFileSource = string.Empty;

      // TryGetValue writes null on a missing key, replacing the empty string. Only a null
      // dictionary keeps all three values empty.
      if (LogData != null)
      {
        LogData.TryGetValue(LogDataDto.LogTypeKey, out newFileType);
        LogData.TryGetValue(LogDataDto.FileKey, out newFileFileName);
        LogData.TryGetValue(LogDataDto.SourceKey, out newFileSource);
      }

      var type = newFileType.ParseEnum(Models.WellLogs.LogType.None);

      var newFileData = new FileData(type, newFileFileName, newFileSource);

      // Enum.TryParse also accepts numeric text, so "2" gives the member with value 2. Null or
      // unknown text falls through to PeriodicType.
      if(!Enum.TryParse(PlotItemType, out Models.WellLogs.PlotItemType itemType))
        itemType = PlotParsingExtensions.Parse(PeriodicType);

      // Unparseable or missing input type text loads as Selection.
      if (!Enum.TryParse(PlotInputType, out Models.WellLogs.PlotInputType inputType))
        inputType = Models.WellLogs.PlotInputType.Selection;


      return new PlotSource(newFileData, itemType, inputType);
    }
  }

  /// <summary>
  /// Holds the dictionary keys used by LogSourceDto. Its constructor ignores the source, and its
  /// ToNiceObject returns a FileData with LogType.None and empty strings regardless of state.
  /// </summary>
  public class LogDataDto : ISerializable<FileData>
  {
    public const string LogTypeKey = "LogType";
    public const string FileKey = "File";
    public const string SourceKey = "Source";

    public LogDataDto(FileData source)
    {

    }

    public FileData ToNiceObject()
    {
      return new FileData(Models.WellLogs.LogType.None, string.Empty, string.Empty);
    }
  }

  public static class PlotParsingExtensions
  {
    /// <summary>
    /// Tries the exact PlotItemType member name (or numeric text) first. The switch runs only when
    /// that fails, translating names such as "Molecule" to MajorElement and "ElementRatio" to
    /// RatioElement. Null or any unmatched text returns TraceElement.
    /// </summary>
    public static PlotItemType Parse(string plotTypeString)
    {
      if (Enum.TryParse(plotTypeString, out PlotItemType type))
        return type;

      switch (plotTypeString)
      {
        case "Element": return PlotItemType.TraceElement;
        case "Molecule": return PlotItemType.MajorElement;
        case "ElementRatio": return PlotItemType.RatioElement;
        case "Mineral": return PlotItemType.Mineral;
        case "Gamma": return PlotItemType.Gamma;
        case "Organic": return PlotItemType.Organic;
        default: return PlotItemType.TraceElement;
      }

    }
  }
}
