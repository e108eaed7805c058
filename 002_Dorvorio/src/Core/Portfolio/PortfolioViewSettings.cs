using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy;

namespace Dorvorio.Core.Portfolio
{
    /// <summary>
    /// Everything a saved portfolio view (Scenario) restores: the assets, the hierarchy of
    /// profiles, the ownership selection, the tab and plot options, the locked year range and the
    /// NPV options.
    /// </summary>
    public class PortfolioViewSettings
    {
        public MapObject[] Assets { get; }
        public HierarchySettings Hierarchy { get; }
        public OwnershipSettings Ownership { get; }
        public TabType Tab { get; }
        public DataStackingType StackingType { get; }
        public StackGroups StackGroups { get; }
        public HcUnit HcUnit { get; }
        /// <summary>The labels selected in the plot legend.</summary>
        public string[] LegendSelection { get; }
        /// <summary>Locked first year, or null when the range starts freely.</summary>
        public int? CustomYearFrom { get; }
        /// <summary>Locked last year, or null when the range ends freely.</summary>
        public int? CustomYearTo { get; }
        /// <summary>NPV discount rate as a fraction (0.08 for 8 %).</summary>
        public double NpvDiscountRate { get; }
        public bool NpvAllYears { get; }

        public PortfolioViewSettings(MapObject[] assets, HierarchySettings hierarchy, OwnershipSettings ownership,
            TabType tab, DataStackingType stackingType, StackGroups stackGroups, HcUnit hcUnit, string[] legendSelection,
            int? customYearFrom, int? customYearTo, double npvDiscountRate, bool npvAllYears)
        {
            Assets = assets ?? new MapObject[0];
            Hierarchy = hierarchy;
            Ownership = ownership;
            Tab = tab;
            StackingType = stackingType;
            StackGroups = stackGroups;
            HcUnit = hcUnit;
            LegendSelection = legendSelection ?? new string[0];
            CustomYearFrom = customYearFrom;
            CustomYearTo = customYearTo;
            NpvDiscountRate = npvDiscountRate;
            NpvAllYears = npvAllYears;
        }
    }
}
