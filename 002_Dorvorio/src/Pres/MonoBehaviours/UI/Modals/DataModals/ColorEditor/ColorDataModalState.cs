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
    }
}
