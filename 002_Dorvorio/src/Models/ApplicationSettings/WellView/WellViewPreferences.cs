/*
 * Defines the well view settings as plain data objects: panel and drawer flags, flat-on alignment,
 * label and tube switches per category, CPI ranges, and the bar, pie and scatter plot models with
 * their widget preferences. Each Default property builds a new instance on every access, so
 * callers can change the result without affecting other users of Default. The plot models compare
 * by value over the fields that describe what is plotted, leaving out wellbore ids and positions,
 * so plots of the same data on different wellbores are equal. Their hash codes combine those same
 * fields with a multiply-by-397-and-XOR chain.
 */
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Pres.MapObjects;
using static Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar.Wellpath.WellpathTaskbar;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets;
using Dorvorio.Pres.Utils;
using UnityEngine;
using System;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Models.WellLogs;
using System.Collections.Generic;

namespace Dorvorio.Models.ApplicationSettings.WellView
{
    public class WellViewPreferences
    {
        public MapObjectIdentifier[] WellboreIdentifiers { get; set; }

        public bool              FullViewBuild;
        public bool              SidePanelOpen;
        public bool              HideFilters;
        public bool              HideMinimap;
        public FlatOnPreferences FlatOn;
        public bool              ShowContentDrawerOpen;
        public bool              CpiDrawerOpen;
        public bool              RelativeGraphsDrawerOpen;
        public RenderContent     Formations;
        public RenderContent     Members;
        public RenderContent     Groups;
        public bool              CuttingsPhotoOn;
        public CpiPreferences    Cpi;
        public LogPrefs          Logs;

        public Guid[]            LogDependantWellboreIds;

        /// <summary>
        /// Fields not listed keep their type defaults: the four view flags are false, and
        /// WellboreIdentifiers, Logs and LogDependantWellboreIds are null, so code that reads Logs
        /// from a default instance must handle null.
        /// </summary>
        public static WellViewPreferences Default
        {
            get
            {
                return new WellViewPreferences
                {
                    FlatOn = FlatOnPreferences.Default,
                    ShowContentDrawerOpen = true,
                    CpiDrawerOpen = true,
                    RelativeGraphsDrawerOpen = true,
                    Formations = RenderContent.Default,
                    Members = RenderContent.Default,
                    Groups = RenderContent.Default,
                    CuttingsPhotoOn = true,
                    Cpi = CpiPreferences.Default
                };
            }
        }
    }
    
    /// <summary>
    /// Holds the welltop, alignment and plot source the view is flattened on; the constructor sets
    /// all three together.
    /// </summary>
    public class FlatOnPreferences
    {
        public string              Welltop;
        public Alignment           Alignment;
        public PlotSource          Source;
    
        public FlatOnPreferences(PlotSource source, string welltop, Alignment alignment)
        {
            Source = source;
            Welltop = welltop;
            Alignment = alignment;
        }
        
        /// <summary>
        /// Uses the literal string "None" rather than null for the welltop, together with
        /// PlotSource.Empty and top alignment.
        /// </summary>
        public static FlatOnPreferences Default { get { return new FlatOnPreferences(PlotSource.Empty, "None", Alignment.Top); } }
    }
    
    /// <summary>
    /// A struct, so Formations, Members and Groups each hold their own copy; changing one does not
    /// affect the others.
    /// </summary>
    public struct RenderContent
    {
        public bool LabelsOn;
        public bool TubesOn;
    
        public RenderContent(bool labelsOn, bool tubesOn)
        {
            LabelsOn = labelsOn;
            TubesOn = tubesOn;
        }
        public static RenderContent Default { get { return new RenderContent(true, true); } }
    }
    
    public class CpiPreferences
    {
        public bool ContentOn;
        public bool CoalOn;
        public bool SharedWelltopsOnly;
        public string FromWelltop;
        public string ToWelltop;
    
        public CpiItem Phie;
        public CpiItem Swe;
        public CpiItem Vsh;

        public CpiLevel ColoringLevel;

        public static CpiPreferences Default
        {
            get
            {
                // FromWelltop and ToWelltop use "None", as FlatOnPreferences.Default does; coal
                // starts off, SharedWelltopsOnly starts on and coloring starts at CpiLevel.Pay.
                return new CpiPreferences
                {
                    ContentOn = true,
                    CoalOn = false,
                    SharedWelltopsOnly = true,
                    FromWelltop = "None",
                    ToWelltop = "None",
                    Phie = CpiItem.Default,
                    Swe = CpiItem.Default,
                    Vsh = CpiItem.Default,
                    ColoringLevel = CpiLevel.Pay
                };
            }
        }
    }
    
    public class CpiItem
    {
        public FloatRange Range;
        public bool       Use;
        /// <summary>
        /// True once Range differs from FloatRange.Zero, so a Default item reports invalid even
        /// though Use is true.
        /// </summary>
        public bool       IsValid { get { return Range != FloatRange.Zero; } }
    
        public CpiItem(FloatRange range, bool use)
        {
            Range = range;
            Use = use;
        }
        
        /// <summary>
        /// Returns a new item on every call, so the Phie, Swe and Vsh entries of a default
        /// CpiPreferences are three distinct objects.
        /// </summary>
        public static CpiItem Default { get { return new CpiItem(FloatRange.Zero, true); } }
    }

    /// <summary>
    /// Pairs each relative graph family (elements, element ratios, molecules, minerals) with an on
    /// flag, widget preferences, a user index and its graph models. Nothing here sets defaults, so
    /// every reference starts null and every index starts at 0.
    /// </summary>
    public class CuttingsPreferences
    {
        public bool                  RelativeElementGraphsOn;
        public bool                  RelativeElementRatioGraphsOn;
        public bool                  RelativeMoleculeGraphsOn;
        public bool                  RelativeMineralsGraphsOn;

        public IWidgetPrefs          ElementsWidgetPreferences;
        public int                   ElementsWidgetUserIndex;

        public IWidgetPrefs          ElementsRatioWidgetPreferences;
        public int                   ElementsRatioWidgetUserIndex;

        public IWidgetPrefs          MoleculesWidgetPreferences;
        public int                   MoleculesWidgetUserIndex;

        public IWidgetPrefs          MineralsWidgetPreferences;
        public int                   MineralsWidgetUserIndex;

        public LogGraphModel[]       ElementGraphModels;
        public LogGraphModel[]       ElementRatioGraphModels;
        public LogGraphModel[]       MoleculesGraphModels;
        public LogGraphModel[]       MineralsGraphModels;
        public PieChartModel[]       MoleculesPieChartModels;
    }

    /// <summary>
    /// The PlotItemType-keyed dictionaries hold scale choices, input widget preferences and target
    /// plot indices for each type; the three nullable Porperm flags use null for a choice not yet
    /// made.
    /// </summary>
    public class LogPrefs
    {
        public Dictionary<PlotItemType, bool>                RelativeGraphScales;

        public bool?                                         RelativePorpermHelPorScale;
        public bool?                                         RelativePorpermSumPorScale;
        public bool?                                         RelativePorpermHorPermScale;
         
        public Dictionary<PlotItemType, IWidgetPrefs>        InputWidgetPrefs;

        public string                                        SelectedMineralgySection;

        public LogGraphModel[]                               LogGraphs;
        public PieChartModel[]                               PieCharts;
        public ScatterPlotModel[]                            ScatterPlots;

        public Dictionary<PlotItemType, int>                 TargetBarPlotIndices;
        public Dictionary<PlotItemType, int>                 TargetScatterPlotXIndices;
        public Dictionary<PlotItemType, int>                 TargetScatterPlotYIndices;

        /// <summary>
        /// The counts come straight from the array lengths, with LogGraphs reported as bar plots:
        /// lengths 2, 1 and 3 give "Plots: 2 bar, 1 scatter, 3 pie". All three arrays must be
        /// non-null.
        /// </summary>
        public string GetPlotsCount(Wellbore[] wellbores)
        {
            return string.Format("Plots: {0} bar, {1} scatter, {2} pie", LogGraphs.Length, ScatterPlots.Length, PieCharts.Length);
        }
    }

    /// <summary>
    /// Settings for one bar graph: owning wellbore, placement, plot and scale type, source,
    /// selected items, locked scales and an untyped Parameters object.
    /// </summary>
    public class LogGraphModel : IEquatable<LogGraphModel>
    {
        public Guid                    WellboreId;
        public float                   PositionX;
        public GraphAlignment          Alignment;
        public GraphPlotType           PlotType;
        public GraphScaleType          ScaleType;
        public PlotSource              plotSource;
        public string[]                Selection;
        public FloatRange[]            LockedScales;
        public object                  Parameters;

        public bool Equals(LogGraphModel other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Only plotSource, Selection and Parameters decide equality. Parameters goes through
            // object.Equals, so two nulls are equal and otherwise the runtime type's own Equals
            // decides.
            return plotSource.Equals(other.plotSource) && Core.Utils.Collections.ListExtensions.EqualsCollection(Selection, other.Selection) && Equals(Parameters, other.Parameters);
        }

        public override bool Equals(object obj)
        {
            // The null and same-reference checks come first, so the type comparison and the cast
            // never receive null.
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires exactly the same runtime type, so an instance of a derived class never
            // equals a LogGraphModel.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((LogGraphModel) obj);
        }

        /// <summary>
        /// Hashes the same three members that Equals uses; unchecked lets the 397 multiplications
        /// wrap instead of throwing in a checked build.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = plotSource.GetHashCode();
                hashCode = (hashCode * 397) ^ GetSelectionHashCode(Selection);
                hashCode = (hashCode * 397) ^ (Parameters != null ? Parameters.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Adds up the element hashes, so element order does not change the result: {"A","B"} and
        /// {"B","A"} hash alike. A null element counts as 0 and a null array gives 0.
        /// </summary>
        private static int GetSelectionHashCode(string[] selection)
        {
            if (selection == null)
            {
                return 0;
            }

            unchecked
            {
                var hash = 0;
                foreach (var item in selection)
                {
                    hash += item != null ? item.GetHashCode() : 0;
                }
                return hash;
            }
        }
    }

    public class PieChartModel : IEquatable<PieChartModel>
    {
        public          Guid          WellboreId;
        public          Vector2       WidgetPosition;
        /// <summary>
        /// Starts true on every new instance, including those created by object initializers that
        /// do not set it.
        /// </summary>
        public bool                   ApplyPosition                                       { get; set; } = true;
        public          PlotSource    WelltopSource;
        public          string        Welltop;
        public          PlotSource    plotSource;

        public bool Equals(PieChartModel other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality covers WelltopSource, Welltop and plotSource only; WellboreId,
            // WidgetPosition and ApplyPosition are left out.
            return WelltopSource.Equals(other.WelltopSource) && Welltop == other.Welltop && plotSource.Equals(other.plotSource);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((PieChartModel) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same three members as Equals, with a null Welltop counting as 0.
                var hashCode = WelltopSource.GetHashCode();
                hashCode = (hashCode * 397) ^ (Welltop != null ? Welltop.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ plotSource.GetHashCode();
                return hashCode;
            }
        }
    }

    /// <summary>
    /// Settings for one scatter plot widget: the X and Y sources, selections, parameters and custom
    /// scales, plus the welltop filter and coloring.
    /// </summary>
    public class ScatterPlotModel : IEquatable<ScatterPlotModel>
    {
        public Guid                    WellboreId;
        public Vector2                 WidgetPosition;
        /// <summary>
        /// Starts true on every new instance, as in PieChartModel.
        /// </summary>
        public bool                    ApplyPosition              { get; set; } = true;
        public PlotSource              plotSourceX;
        public string                  SelectedX;
        public object                  SelectedXParameters;
        public GraphScaleType          ScaleTypeX;
        public float                   CustomScaleX;
        public PlotSource              plotSourceY;
        public string                  SelectedY;
        public object                  SelectedYParameters;
        public GraphScaleType          ScaleTypeY;
        public float                   CustomScaleY;
        public PlotSource              WelltopSource;
        public string                  Welltop;
        public PlotSource              ColoringWelltopSource;
        public ColoringType            ColoringType;
        public AxisScaleType           ScaleType;

        public bool Equals(ScatterPlotModel other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Compares each axis's source, selection, parameters and custom scale, plus welltop
            // source, welltop, coloring source and coloring type. WellboreId, position,
            // ApplyPosition and the three scale-type fields do not take part. float.Equals treats
            // two NaN scales as equal, unlike ==.
            return plotSourceX.Equals(other.plotSourceX) && SelectedX == other.SelectedX
                                                         && Equals(SelectedXParameters, other.SelectedXParameters)
                                                         && CustomScaleX.Equals(other.CustomScaleX) && plotSourceY.Equals(other.plotSourceY) && SelectedY == other.SelectedY
                                                         && Equals(SelectedYParameters, other.SelectedYParameters) && CustomScaleY.Equals(other.CustomScaleY)
                                                         && WelltopSource.Equals(other.WelltopSource) && Welltop == other.Welltop && ColoringWelltopSource.Equals(other.ColoringWelltopSource) && ColoringType == other.ColoringType;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ScatterPlotModel) obj);
        }

        /// <summary>
        /// Follows the Equals field list in the same order; ColoringType contributes its enum value
        /// cast to int.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = plotSourceX.GetHashCode();
                hashCode = (hashCode * 397) ^ (SelectedX != null ? SelectedX.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SelectedXParameters != null ? SelectedXParameters.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ CustomScaleX.GetHashCode();
                hashCode = (hashCode * 397) ^ plotSourceY.GetHashCode();
                hashCode = (hashCode * 397) ^ (SelectedY != null ? SelectedY.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SelectedYParameters != null ? SelectedYParameters.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ CustomScaleY.GetHashCode();
                hashCode = (hashCode * 397) ^ WelltopSource.GetHashCode();
                hashCode = (hashCode * 397) ^ (Welltop != null ? Welltop.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ColoringWelltopSource.GetHashCode();
                hashCode = (hashCode * 397) ^ (int) ColoringType;
                return hashCode;
            }
        }
    }

}
