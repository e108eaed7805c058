using System;
using System.Linq;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils;
using Dorvorio.Models.Media;
using Dorvorio.Shared.Models.ProductionProfiles;

namespace Dorvorio.Models.Portfolios
{
    /// <summary>
    /// A production profile as the info panel lists it: its texts, and the user's permissions on
    /// it, which start loading at once.
    /// </summary>
    public class InfoPanelProductionProfile : IInfoPanelProduction
    {
        private readonly ProductionProfile _profile;

        public Guid ContentId => _profile.ContentId;
        public string FileName => _profile.OriginalFileName;
        public string Source => _profile.Source;
        public string SheetName => _profile.SheetName;
        public Guid ProductionProfileParentId => _profile.ReferenceContentId;
        public string ResourceClassName => _profile.ResourceClass.ToString();
        public string ProductionProfileName { get; private set; }
        public string Owner => _profile.AuditInfo?.CreatedBy ?? string.Empty;

        /// <summary>The last modification date; empty when unknown.</summary>
        public string DateModified => _profile.AuditInfo != null && _profile.AuditInfo.DateUpdated.IsValid()
            ? _profile.AuditInfo.DateUpdated.FormatDate()
            : string.Empty;

        /// <summary>First and last year of the profile's data, e.g. "2025 - 2040"; empty without data.</summary>
        public string DateRange
        {
            get
            {
                var years = _profile.GetFullTimeRange();
                return years.Count == 0 ? string.Empty : $"{years.Min()} - {years.Max()}";
            }
        }

        public PermissionLoader PermissionLoader { get; }

        public InfoPanelProductionProfile(ProductionProfile profile)
        {
            _profile = profile;
            ProductionProfileName = profile.Name;
            PermissionLoader = new PermissionLoader(profile.ContentId, profile.Name);
            PermissionLoader.Refresh();
        }

        /// <summary>Shows a new name after the profile was renamed.</summary>
        public void UpdateName(string name)
        {
            ProductionProfileName = name;
        }
    }
}
