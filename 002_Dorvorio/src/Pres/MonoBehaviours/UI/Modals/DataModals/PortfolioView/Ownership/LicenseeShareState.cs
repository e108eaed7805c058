/*
 * Holds one licensee's ownership share for display, with a watchable active flag that starts true
 * and a color set later by the caller; names matching a known unlicensed variant are shown as
 * "Unlicensed".
 */
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Ownership
{
    public class LicenseeShareState
    {
        public readonly string CompanyName;
        public readonly float CompanyShare;
        public BoolWatchable IsActive { get; } = new(defaultValue: true);
        public Color CompanyColor;

        public LicenseeShareState(string companyName, float companyShare)
        {
            // The match ignores case, so any spelling listed in OwnershipUi.UnlicensedVersions
            // collapses into the single "Unlicensed" label.
            var isUnlicensedCompany = OwnershipUi.UnlicensedVersions.HasAny(u => u.ToLower() == companyName.ToLower());
            CompanyName = isUnlicensedCompany ? "Unlicensed" : companyName;
            CompanyShare = companyShare;

            IsActive.Value = true;
        }

        public override string ToString()
        {
            return $"{CompanyName}: {CompanyShare}\n{CompanyColor}";
        }
    }
}
