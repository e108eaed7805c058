using System.Collections.Generic;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy
{
    /// <summary>
    /// The saved state of the portfolio hierarchies: for each hierarchy type, the settings of its
    /// root items.
    /// </summary>
    public class HierarchySettings
    {
        public Dictionary<HierarchyType, HierarchyItemSettings[]> Hierarchy { get; }

        public HierarchySettings(Dictionary<HierarchyType, HierarchyItemSettings[]> hierarchy)
        {
            Hierarchy = hierarchy ?? new Dictionary<HierarchyType, HierarchyItemSettings[]>();
        }
    }
}
