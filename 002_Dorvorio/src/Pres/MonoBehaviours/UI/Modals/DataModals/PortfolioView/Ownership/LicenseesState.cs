using System;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Ownership
{
    /// <summary>
    /// A state class for Ownership -> Licensees, which is used when getting shown
    /// Maintains its own state (licensees can be activated / deactivated)
    /// </summary>
    public class LicenseesState : IDisposable
    {
        /// <summary>
        /// The ID of the map object that the ownership belongs to
        /// </summary>
        public readonly MapObjectIdentifier MapObjectId;
        /// <summary>
        /// Source of the set of licensees
        /// </summary>
        public readonly string Source;

        /// <summary>
        /// The MOID of the object that has this owner set as its own, if any
        /// </summary>
        public MapObjectIdentifier ParentMapObjectId { get; private set; }

        /// <summary>
        /// The source reference for the Owner Set used in the License Holder tab
        /// </summary>
        public OwnershipSet OwnershipSetReference { get; private set; }
        /// <summary>
        /// The id of the parent set in Ownership Set Hierarchy
        /// </summary>
        public readonly Guid ParentSetId;
        
        /// <summary>
        /// The licensees and their share values - their hidden/shown state is stored separately
        /// </summary>
        public LicenseeShareState[] Licensees { get; }
        /// <summary>
        /// If any data is available for the owner set
        /// </summary>
        public readonly BoolWatchable HasData = new();
        /// <summary>
        /// If the set is active on the asset's ownership
        /// </summary>
        public BoolWatchable IsActive { get; } = new(true);
        
        public LicenseesState(MapObjectIdentifier mapObjectId, AssetOwnership licensees, bool isActive)
        {
            MapObjectId = mapObjectId;
            Source = licensees.Source;
            ParentSetId = licensees.ParentSet;
            IsActive.Value = isActive;
            // Duplicates by company name are collapsed, keeping the first entry for each name; the
            // error below lists every name including the repeats, e.g. "A, B, A".
            var distinctLicensees = licensees.Licensees.DistinctBy(l => l.CompanyName).ToArray();
            if (distinctLicensees.Length != licensees.Licensees.Count)
            {
                var companyNames = string.Join(", ", licensees.Licensees.Select(l => l.CompanyName));
                Debug.LogError($"{mapObjectId} ({Source}) has duplicate licensees: {companyNames}");
            }
            
            // Licensees holds only the deduplicated entries, so its length can be smaller than the
            // source list.
            Licensees = new LicenseeShareState[distinctLicensees.Length];
            for (var i = 0; i < distinctLicensees.Length; i++)
            {
                var ilic = distinctLicensees[i];
                // The share is narrowed to float for display.
                Licensees[i] = new LicenseeShareState(ilic.CompanyName, (float)ilic.CompanyShare);
            }
            
            // HasData must be set before AssignColors, which returns early when there are no
            // licensees.
            RefreshHasData();
            AssignColors();
        }
        
        private void AssignColors()
        {
            // With no licensees there is nothing to colour, so the manager lookup is skipped.
            if (!HasData.Value) return;
            
            var colorManager = Singleton<ColorManager>.Instance; 
            
            foreach (var licenseeShare in Licensees)
            {
                licenseeShare.CompanyColor = GetColor(licenseeShare.CompanyName);
            }
            
            // Every holder's colour comes from the "Companies" palette keyed by company name, so
            // the same company gets the same colour in every asset.
            UnityEngine.Color GetColor(string company) =>
                colorManager.GetColor("Companies", company).ToUnityColor();
        }
        
        private void RefreshHasData()
        {
            HasData.Value = Licensees.Length > 0;
        }

        public void AssignParentOwner(MapObjectIdentifier parentOwner)
        {
            ParentMapObjectId = parentOwner;
        }

        public void AssignOwnershipSetReference(OwnershipSet ownershipSet)
        {
            OwnershipSetReference = ownershipSet;
        }

        /// <summary>
        /// Matching uses the parent set id, not the set this state was built from.
        /// </summary>
        public bool MatchesOwnershipSet(OwnershipSet set)
        {
            return ParentSetId == set.ContentId;
        }

        /// <summary>
        /// Only HasData listeners are removed here; IsActive keeps its listeners.
        /// </summary>
        public void Dispose()
        {
            var watchables = new[]
            {
                HasData
            };
            
            foreach (var watchable in watchables) watchable.RemoveAllListeners();
        }
    }
    
    /// <summary>
    /// Shared state for one ownership source row; the row UI binds to IsActive, IsUsed and
    /// AssetsUsingSource.
    /// </summary>
    public class OwnershipSetState
    {
        public readonly OwnershipSet Set;
        public readonly IMapObjectIdentifier[] RelatedAssets;
        public readonly BoolWatchable IsActive = new();
        public readonly BoolWatchable IsUsed = new(); // Is the set is being used in any ownership data?
        /// <summary>
        /// Starts as null until the assets using this source are known; readers must allow for
        /// null.
        /// </summary>
        public readonly Watchable<IMapObjectIdentifier[]> AssetsUsingSource = new(null);

        
        public OwnershipSetState(OwnershipSet ownershipSet, IMapObjectIdentifier[] relatedAssets)
        {
            Set = ownershipSet;
            RelatedAssets = relatedAssets;
        }

        /// <summary>
        /// Captures the set id and its current active flag as settings.
        /// </summary>
        public Core.Portfolio.OwnershipSetSettings GetSettings()
        {
            return new Core.Portfolio.OwnershipSetSettings(Set.ContentId, IsActive.Value);
        }
    }
}
