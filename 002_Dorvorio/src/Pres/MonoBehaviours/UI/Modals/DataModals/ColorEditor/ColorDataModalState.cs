namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor
{
    /// <summary>
    /// Which screen the color editor modal shows.
    /// </summary>
    public enum ColorDataModalState
    {
        AttributeMapping,
        MappingLayers,
        ViewingLibrary,

        /// <summary>
        /// The colour scheme entries are shown to edit a legend: hovering tints the whole entry
        /// and the options button is not shown.
        /// </summary>
        Legend,
    }
}
