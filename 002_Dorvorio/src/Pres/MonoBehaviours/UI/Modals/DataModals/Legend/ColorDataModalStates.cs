using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.Legend
{
    /// <summary>
    /// The colour editor states the legend editing uses.
    /// </summary>
    public static class ColorDataModalStates
    {
        public const ColorDataModalState Legend = ColorDataModalState.Legend;
    }
}
