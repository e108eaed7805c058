using System;
using Dorvorio.Pres.MapObjects.Tags;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy
{
    /// <summary>
    /// The saved state of one hierarchy item (an asset, a profile set or a profile) and of its
    /// children. Items are matched back by AssetId or ProfileOrSetId.
    /// </summary>
    public class HierarchyItemSettings
    {
        public bool IsActive;
        public bool IsExpanded;
        /// <summary>A profile's risking percentage; null when it is the default.</summary>
        public float? RiskingPercentage;
        public bool IsAsset;
        public bool IsProfileSet;
        public bool IsProfile;
        /// <summary>The asset, for an asset item.</summary>
        public MapObjectIdentifier AssetId;
        /// <summary>The profile's or profile set's content id; IsProfile and IsProfileSet tell which.</summary>
        public Guid ProfileOrSetId;
        public HierarchyItemSettings[] ChildrenSettings;
    }
}
