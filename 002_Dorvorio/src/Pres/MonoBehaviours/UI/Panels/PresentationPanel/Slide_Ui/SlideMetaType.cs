namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.PresentationPanel.Slide_Ui
{
    /// <summary>
    /// The kinds of state a slide stores, each with its own meta item and options in the slide row.
    /// </summary>
    public enum SlideMetaType
    {
        None,
        Navigation,
        Filter,
        LayerSettings,
        SurfaceSettings,
        UiLayout,
        UiWidgets,
        Image
    }
}
