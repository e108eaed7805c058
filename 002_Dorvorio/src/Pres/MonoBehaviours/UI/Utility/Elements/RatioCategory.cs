/*
 * Categories for element ratios, with NotSet as the zero default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements
{
    public enum RatioCategory
    {
        NotSet,
        Sand,
        ShaleCarbonate,
        BiogenicProd,
        OrganicPres,
        ProvDeposit
    }
}
