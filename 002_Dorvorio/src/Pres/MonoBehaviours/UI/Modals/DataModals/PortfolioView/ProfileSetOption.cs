using Dorvorio.Shared.Models.ProductionProfiles;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    /// <summary>
    /// One case of a profile set, given by a profile of that case (its CaseName).
    /// </summary>
    public class ProfileSetOption
    {
        public ProductionProfile Profile { get; }

        public ProfileSetOption(ProductionProfile profile)
        {
            Profile = profile;
        }
    }
}
