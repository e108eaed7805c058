/*
 * Converts well view preferences between the in-memory model objects and flat serializable shapes
 * that store enums and Guids as strings. Each Json class copies its model in its constructor and
 * rebuilds it in ToNiceObject, and nested parts delegate to their own Json classes, such as
 * CpiPreferencesJson to CpiItemJson. When rebuilding, missing nested parts are replaced by
 * defaults. Older stored data that has a Cuttings section but no Logs is turned into LogPrefs.
 * Wellbore ids taken from HasContent entries stand in for a missing LogDependantWellboreIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.IO.Serialization;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Models.Tags;
using static Dorvorio.Core.Utils.EnumExtensions;

using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar.Wellpath;
using Dorvorio.Pres.Utils;
using Sirenix.Utilities;
using static Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar.Wellpath.WellpathTaskbar;

namespace Dorvorio.Models.ApplicationSettings.WellView
{
    /// <summary>
    /// Top-level stored shape of the well view preferences. Cuttings and HasContent are never
    /// filled by the constructor; ToNiceObject reads them only as fallbacks when Logs or
    /// LogDependantWellboreIds is null.
    /// </summary>
    public class WellViewPreferencesJson : ISerializable<WellViewPreferences>
    {
        public bool FullViewBuild;
        public bool SidePanelOpen;
        public bool HideFilters;
        public bool HideMinimap;
        public LogSourceDto FlatOnSource;
        public string FlatOnTop;
        public string FlatOnAlignment;
        public bool ShowContentDrawerOpen;
        public bool CpiDrawerOpen;
        public bool RelativeGraphsDrawerOpen;
        public RenderContentJson Formations;
        public RenderContentJson Members;
        public RenderContentJson Groups;
        public bool CuttingsPhotoOn;
        public CpiPreferencesJson Cpi;
        public LogPrefsDto Logs;
        public string[] LogDependantWellboreIds;
        public MapObjectIdentifierJson[] WellboreIdentifiers;

        public CuttingsPreferencesJson Cuttings;
        public HasContentJson[] HasContent;

        /// <summary>
        /// A null source leaves every field at its default, false or null, and ToNiceObject then
        /// rebuilds defaults from those nulls.
        /// </summary>
        public WellViewPreferencesJson(WellViewPreferences source)
        {
            if (source == null) return;

            FullViewBuild = source.FullViewBuild;
            SidePanelOpen = source.SidePanelOpen;
            HideFilters = source.HideFilters;
            HideMinimap = source.HideMinimap;
            // FlatOnSource is always created, using PlotSource.Empty when FlatOn or its Source is
            // null, so the read side always has a source to convert.
            FlatOnSource = new LogSourceDto(source.FlatOn?.Source ?? PlotSource.Empty);
            FlatOnTop = source.FlatOn?.Welltop;
            // When FlatOn is null this stays null, and ToNiceObject then parses it with Top passed
            // as the default alignment.
            FlatOnAlignment = source.FlatOn?.Alignment.ToString();
            ShowContentDrawerOpen = source.ShowContentDrawerOpen;
            CpiDrawerOpen = source.CpiDrawerOpen;
            RelativeGraphsDrawerOpen = source.RelativeGraphsDrawerOpen;
            Formations = new RenderContentJson(source.Formations);
            Members = new RenderContentJson(source.Members);
            Groups = new RenderContentJson(source.Groups);
            CuttingsPhotoOn = source.CuttingsPhotoOn;
            // A null Cpi is written as the default preferences, so the stored Cpi section is
            // filled whenever a source was given.
            Cpi = new CpiPreferencesJson(source.Cpi ?? CpiPreferences.Default);
            Logs = new LogPrefsDto(source.Logs);
            // Guids are stored as strings and turned back with Guid.Parse when read; a null list
            // stays null.
            LogDependantWellboreIds = source.LogDependantWellboreIds?.Select(id => id.ToString()).ToArray();
            WellboreIdentifiers = source.WellboreIdentifiers?.Select(id => new MapObjectIdentifierJson(id)).ToArray();
        }

        /// <summary>
        /// Rebuilds the model, filling defaults for null nested sections. The local functions below
        /// run only when their fallback is reached through the null-coalescing operators in the
        /// initializer.
        /// </summary>
        public WellViewPreferences ToNiceObject()
        {
            // Migrates the older Cuttings section into LogPrefs and returns null when there is no
            // Cuttings section. The four cuttings categories map to plot item types: elements to
            // TraceElement, molecules to MajorElement, element ratios to RatioElement and minerals
            // to Mineral.
            LogPrefs TryUpdateOldLogPrefs()
            {
                var cuttings = Cuttings?.ToNiceObject();
                if (cuttings == null) return null;

                var logPrefs = new LogPrefs();

                logPrefs.RelativeGraphScales = new Dictionary<PlotItemType, bool>
                    {
                        {PlotItemType.TraceElement, cuttings.RelativeElementGraphsOn},
                        {PlotItemType.MajorElement,cuttings.RelativeMoleculeGraphsOn},
                        {PlotItemType.RatioElement,cuttings.RelativeElementRatioGraphsOn},
                        {PlotItemType.Mineral,cuttings.RelativeMineralsGraphsOn},
                    };


                logPrefs.InputWidgetPrefs = new Dictionary<PlotItemType, IWidgetPrefs>
                    {
                        {PlotItemType.TraceElement, cuttings.ElementsWidgetPreferences},
                        {PlotItemType.MajorElement, cuttings.MoleculesWidgetPreferences},
                        {PlotItemType.RatioElement, cuttings.ElementsRatioWidgetPreferences},
                        {PlotItemType.Mineral, cuttings.MineralsWidgetPreferences},
                    };

                // The graphs of all categories go into one array, in the order elements,
                // molecules, ratios, minerals; a null category list is skipped rather than
                // failing.
                var all = new List<LogGraphModel>();

                if (cuttings.ElementGraphModels != null)
                    all.AddRange(cuttings.ElementGraphModels.Select(model => old(model, PlotItemType.TraceElement)));
                if (cuttings.MoleculesGraphModels != null)
                    all.AddRange(cuttings.MoleculesGraphModels.Select(model => old(model, PlotItemType.MajorElement)));
                if (cuttings.ElementRatioGraphModels != null)
                    all.AddRange(cuttings.ElementRatioGraphModels.Select(model => old(model, PlotItemType.RatioElement)));
                if (cuttings.MineralsGraphModels != null)
                    all.AddRange(cuttings.MineralsGraphModels.Select(model => old(model, PlotItemType.Mineral)));

                logPrefs.LogGraphs = all.ToArray();

                // Pie charts are carried over as they are, with no filtering or type mapping.
                logPrefs.PieCharts = cuttings.MoleculesPieChartModels;

                return logPrefs;
            }

            // Copies an old graph model and gives it a new PlotSource built from the item type,
            // empty strings for the two text parts and the Selection input type. Position,
            // alignment, plot type, scale type and selection stay the same.
            LogGraphModel old(LogGraphModel oldModel, PlotItemType periodic)
            {
                return new LogGraphModel
                {
                    WellboreId = oldModel.WellboreId,
                    PositionX = oldModel.PositionX,
                    Alignment = oldModel.Alignment,
                    PlotType = oldModel.PlotType,
                    ScaleType = oldModel.ScaleType,
                    plotSource = new PlotSource(
                        logType(),
                        string.Empty,
                        string.Empty,
                        periodic,
                        PlotInputType.Selection),
                    Selection = oldModel.Selection,
                };

                // Maps the item type to a log type, for example Mineral gives Xrd and RatioElement
                // gives Xrf. Any type not listed, such as None, throws
                // ArgumentOutOfRangeException. The migration calls old only with the four cuttings
                // types, so it produces only Xrf and Xrd.
                LogType logType() => periodic switch
                {
                    PlotItemType.TraceElement => LogType.Xrf,
                    PlotItemType.MajorElement => LogType.Xrf,
                    PlotItemType.RatioElement => LogType.Xrf,
                    PlotItemType.Mineral => LogType.Xrd,
                    PlotItemType.Gamma => LogType.QemScan,
                    PlotItemType.Organic => LogType.Toc,
                    _ => throw new ArgumentOutOfRangeException(nameof(periodic), periodic, null)
                };
            }


            // Returns null when no HasContent entries were stored; otherwise it converts each
            // entry, and each conversion parses that entry's wellbore id.
            HasContent[] ToNiceObjects()
            {
                return HasContent?.Select(c => c.ToNiceObject()).ToArray();
            }

            // Gives one wellbore id per HasContent entry, keeping order and duplicates. It is used
            // only when LogDependantWellboreIds is missing.
            Guid[] TryGetLogDependantWellboreIds()
            {
                var hasContent = ToNiceObjects();
                if (hasContent == null) return null;
                return hasContent.Select(d => d.WellboreId).ToArray();
            }

            // Null nested sections become defaults here. RenderContent and Cpi fall back to their
            // Default values, while Logs falls back to the migrated cuttings data and may stay
            // null.
            var result = new WellViewPreferences()
            {
                FullViewBuild = FullViewBuild,
                SidePanelOpen = SidePanelOpen,
                HideFilters = HideFilters,
                HideMinimap = HideMinimap,
                FlatOn = new FlatOnPreferences(FlatOnSource?.ToNiceObject() ?? PlotSource.Empty, 
                    FlatOnTop, FlatOnAlignment.ParseEnum<Dorvorio.Core.Utils.Alignment>(defaultValue: Dorvorio.Core.Utils.Alignment.Top)),
                ShowContentDrawerOpen = ShowContentDrawerOpen,
                CpiDrawerOpen = CpiDrawerOpen,
                RelativeGraphsDrawerOpen = RelativeGraphsDrawerOpen,
                Formations = Formations?.ToNiceObject() ?? RenderContent.Default,
                Groups = Groups?.ToNiceObject() ?? RenderContent.Default,
                Members = Members?.ToNiceObject() ?? RenderContent.Default,
                CuttingsPhotoOn = CuttingsPhotoOn,
                Cpi = Cpi?.ToNiceObject() ?? CpiPreferences.Default,
                Logs = Logs?.ToNiceObject() ?? TryUpdateOldLogPrefs(),
                LogDependantWellboreIds = 
                    LogDependantWellboreIds?.Select(id => Guid.Parse(id)).ToArray() ?? TryGetLogDependantWellboreIds(),
                WellboreIdentifiers = WellboreIdentifiers?.Select(id => id.ToNiceObject()).ToArray(),
            };

            // A flat-on source with no item type is replaced by PlotSource.Empty, so every such
            // source ends up as the same empty value.
            if (result.FlatOn.Source.ItemType == PlotItemType.None)
                result.FlatOn.Source = PlotSource.Empty;

            return result;
        }
    }

    /// <summary>
    /// Stores the labels and tubes flags of one render layer. The constructor reads source without
    /// a null check, so source must not be null.
    /// </summary>
    public class RenderContentJson : ISerializable<RenderContent>
    {
        public bool LabelsOn;
        public bool TubesOn;

        public RenderContentJson(RenderContent source)
        {
            LabelsOn = source.LabelsOn;
            TubesOn = source.TubesOn;
        }

        public RenderContent ToNiceObject()
        {
            return new RenderContent(LabelsOn, TubesOn);
        }
    }

    /// <summary>
    /// Stores which data kinds a wellbore has. HasCuttings is folded into HasXrf when read back, so
    /// a stored HasCuttings of true yields HasXrf true.
    /// </summary>
    public class HasContentJson : ISerializable<HasContent>
    {
        public bool HasCpi;
        public bool HasCuttings;
        public bool HasXrf;
        public bool HasXrd;
        public bool HasQemScan;
        public string WellboreId;

        public HasContentJson(HasContent source)
        {
            HasCpi = source.HasCpi;
            HasXrf = source.HasXrf || HasCuttings;
            HasXrd = source.HasXrd;
            HasQemScan = source.HasQemScan;
            // The Guid is stored as a string. ToNiceObject uses Guid.Parse, which throws on null
            // or malformed text.
            WellboreId = source.WellboreId.ToString();
        }

        public HasContent ToNiceObject()
        {
            return new HasContent
            {
                HasCpi = HasCpi,
                HasXrf = HasXrf || HasCuttings,
                HasXrd = HasXrd,
                HasQemScan = HasQemScan,
                WellboreId = Guid.Parse(WellboreId),
            };
        }
    }
    
    /// <summary>
    /// Stores the CPI display settings: the on and coal flags, the welltop range, the three CPI
    /// items and the coloring level, which is kept as its enum name.
    /// </summary>
    public class CpiPreferencesJson : ISerializable<CpiPreferences>
    {
        public bool ContentOn;
        public bool CoalOn;
        public bool SharedWelltopsOnly;
        public string FromWelltop;
        public string ToWelltop;
        
        public CpiItemJson Phie;
        public CpiItemJson Swe;
        public CpiItemJson Vsh;

        public string ColoringLevel;

        public CpiPreferencesJson(CpiPreferences source)
        {
            if (source == null) return;
            
            ContentOn = source.ContentOn;
            CoalOn = source.CoalOn;
            SharedWelltopsOnly = source.SharedWelltopsOnly;
            FromWelltop = source.FromWelltop;
            ToWelltop = source.ToWelltop;
                
            // Null items are written as CpiItem.Default, so each item section is present when a
            // source was given.
            Phie = new CpiItemJson(source.Phie ?? CpiItem.Default);
            Swe = new CpiItemJson(source.Swe ?? CpiItem.Default);
            Vsh = new CpiItemJson(source.Vsh ?? CpiItem.Default);
            ColoringLevel = source.ColoringLevel.ToString();
        }
        public CpiPreferences ToNiceObject()
        {
            // Null item sections are read back as CpiItem.Default. A null or blank ColoringLevel
            // becomes Pay, and any other text goes through ParseCpiLevel.
            return new CpiPreferences
            {
                ContentOn = ContentOn,
                CoalOn = CoalOn,
                SharedWelltopsOnly = SharedWelltopsOnly,
                FromWelltop = FromWelltop,
                ToWelltop = ToWelltop,
                Phie = Phie?.ToNiceObject() ?? CpiItem.Default,
                Swe = Swe?.ToNiceObject() ?? CpiItem.Default,
                Vsh = Vsh?.ToNiceObject() ?? CpiItem.Default,
                ColoringLevel = ColoringLevel.IsNullOrWhitespace() ? CpiLevel.Pay : ParseCpiLevel(ColoringLevel),
            };
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here, also accepts a numeric string such as "1", and throws
        /// ArgumentException for a name that is not defined.
        /// </summary>
        public static CpiLevel ParseCpiLevel(string serialized) => (CpiLevel)Enum.Parse(typeof(CpiLevel), serialized);
    }

    /// <summary>
    /// Stores one CPI item as a range and a use flag. A null item is written as FloatRange.Zero
    /// with Use true, and a null stored range is read back as FloatRange.Zero.
    /// </summary>
    public class CpiItemJson : ISerializable<CpiItem>
    {
        public FloatRangeJson Range;
        public bool Use;

        public CpiItemJson(CpiItem item)
        {
            Range = new FloatRangeJson(item?.Range ?? FloatRange.Zero);
            Use = item?.Use ?? true;
        }
        public CpiItem ToNiceObject()
        {
            return new CpiItem(Range?.ToNiceObject() ?? FloatRange.Zero, Use);
        }
    }

    /// <summary>
    /// Older stored shape for cuttings graphs, with a separate relative flag, widget preferences,
    /// user index and graph list for each category. WellViewPreferencesJson reads it only to
    /// migrate data into LogPrefs.
    /// </summary>
    public class CuttingsPreferencesJson : ISerializable<CuttingsPreferences>
    {
        public bool RelativeElementGraphsOn;
        public bool RelativeElementRatioGraphsOn;
        public bool RelativeMoleculeGraphsOn;
        public bool RelativeMineralsGraphsOn;

        public WidgetPrefsJson ElementsWidgetPreferences;
        public int ElementsWidgetUserIndex;
        public WidgetPrefsJson ElementsRatioWidgetPreferences;
        public int ElementsRatioWidgetUserIndex;
        public WidgetPrefsJson MoleculesWidgetPreferences;
        public int MoleculessWidgetUserIndex;
        public WidgetPrefsJson MineralsWidgetPreferences;
        public int MineralsWidgetUserIndex;

        public LogGraphModelDto[] ElementGraphModels;
        public LogGraphModelDto[] ElementRatioGraphModels;
        public LogGraphModelDto[] MoleculesGraphModels;
        public LogGraphModelDto[] MineralsGraphModels;
        public PieChartModelDto[] MoleculesPieChartModels;
        /// <summary>
        /// A null source leaves all fields at their defaults, so every category list stays null.
        /// </summary>
        public CuttingsPreferencesJson(CuttingsPreferences source)
        {
            if (source == null) return;
            
            RelativeElementGraphsOn = source.RelativeElementGraphsOn;
            RelativeElementRatioGraphsOn = source.RelativeElementRatioGraphsOn;
            RelativeMoleculeGraphsOn = source.RelativeMoleculeGraphsOn;
            RelativeMineralsGraphsOn = source.RelativeMineralsGraphsOn;

            ElementsWidgetPreferences = new WidgetPrefsJson(source.ElementsWidgetPreferences);
            ElementsWidgetUserIndex = source.ElementsWidgetUserIndex;
            ElementsRatioWidgetPreferences = new WidgetPrefsJson(source.ElementsRatioWidgetPreferences);
            ElementsRatioWidgetUserIndex = source.ElementsRatioWidgetUserIndex;
            MoleculesWidgetPreferences = new WidgetPrefsJson(source.MoleculesWidgetPreferences);
            MoleculessWidgetUserIndex = source.MoleculesWidgetUserIndex;
            MineralsWidgetPreferences = new WidgetPrefsJson(source.MineralsWidgetPreferences);
            MineralsWidgetUserIndex = source.MineralsWidgetUserIndex;

            // Null model lists stay null rather than becoming empty arrays, and each element is
            // wrapped in its own DTO.
            ElementGraphModels = source.ElementGraphModels?.Select(m => new LogGraphModelDto(m)).ToArray();
            ElementRatioGraphModels = source.ElementRatioGraphModels?.Select(m => new LogGraphModelDto(m)).ToArray();
            MoleculesGraphModels = source.MoleculesGraphModels?.Select(m => new LogGraphModelDto(m)).ToArray();
            MineralsGraphModels = source.MineralsGraphModels?.Select(m => new LogGraphModelDto(m)).ToArray();
            MoleculesPieChartModels = source.MoleculesPieChartModels?.Select(m => new PieChartModelDto(m)).ToArray();
        }

        public CuttingsPreferences ToNiceObject()
        {
            var result = new CuttingsPreferences
            {
                RelativeElementGraphsOn = RelativeElementGraphsOn,
                RelativeMoleculeGraphsOn = RelativeMoleculeGraphsOn,
                RelativeMineralsGraphsOn = RelativeMineralsGraphsOn,
                RelativeElementRatioGraphsOn = RelativeElementRatioGraphsOn,
            };

            // Widget preferences that were not stored stay null; the user indices are copied as
            // they are.
            result.ElementsWidgetPreferences = ElementsWidgetPreferences?.ToNiceObject();
            result.ElementsWidgetUserIndex = ElementsWidgetUserIndex;
            result.ElementsRatioWidgetPreferences = ElementsRatioWidgetPreferences?.ToNiceObject();
            result.ElementsRatioWidgetUserIndex = ElementsRatioWidgetUserIndex;
            result.MoleculesWidgetPreferences = MoleculesWidgetPreferences?.ToNiceObject();
            result.MoleculesWidgetUserIndex = MoleculessWidgetUserIndex;
            result.MineralsWidgetPreferences = MineralsWidgetPreferences?.ToNiceObject();
            result.MineralsWidgetUserIndex = MineralsWidgetUserIndex;

            // Null entries and entries whose IsValid is false are dropped before conversion. For
            // example, three stored graphs with one null and one invalid give an array of one.
            result.ElementGraphModels = ElementGraphModels?.Where(m => m is { IsValid: true }).Select(m => m.ToNiceObject()).ToArray();
            result.MoleculesGraphModels = MoleculesGraphModels?.Where(m => m is { IsValid: true }).Select(m => m.ToNiceObject()).ToArray();
            result.ElementRatioGraphModels = ElementRatioGraphModels?.Where(m => m is { IsValid: true }).Select(m => m.ToNiceObject()).ToArray();
            result.MineralsGraphModels = MineralsGraphModels?.Where(m => m is { IsValid: true }).Select(m => m.ToNiceObject()).ToArray();
            result.MoleculesPieChartModels = MoleculesPieChartModels?.Where(m => m is { IsValid: true }).Select(m => m.ToNiceObject()).ToArray();

            return result;
        }
    }
}
