using Dorvorio.Pres.MonoBehaviours.UI.Popups;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor
{
    /// <summary>
    /// The colour editor's popup for choosing one of the colour library's standards (sections).
    /// </summary>
    public class ManageColorsStandardsPopup : DropdownPopup
    {
    }
}
