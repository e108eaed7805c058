using Dorvorio.Core.Managers.AppManagers;

namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables
{
    /// <summary>
    /// Questions about layout section kinds.
    /// </summary>
    public static class UiSectionRefExtensions
    {
        /// <summary>
        /// True for sections that are a window; None, Ignore, Empty and Group are not.
        /// </summary>
        public static bool IsUiPanel(this UiManager.UiSectionRef sectionRef)
        {
            switch (sectionRef)
            {
                case UiManager.UiSectionRef.None:
                case UiManager.UiSectionRef.Ignore:
                case UiManager.UiSectionRef.Empty:
                case UiManager.UiSectionRef.Group:
                    return false;
                default:
                    return true;
            }
        }
    }
}
