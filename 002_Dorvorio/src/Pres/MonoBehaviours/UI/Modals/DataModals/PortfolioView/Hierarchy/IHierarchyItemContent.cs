/*
 * Hierarchy content with a validity flag and a nullable NPV that RefreshNPV updates from a year
 * range and discount rate.
 */
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy
{
    public interface IHierarchyItemContent
    {
        bool HasDataAndIsValid { get; }
        float? NPV { get; }
        void RefreshNPV(FloatRange yearRange, float discountRate);
    }
}
