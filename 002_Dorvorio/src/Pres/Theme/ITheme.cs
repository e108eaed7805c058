namespace Dorvorio.Pres.Theme
{
    /// <summary>
    /// One selectable look of the application: the styling of the user interface and of the map.
    /// ApplicationSettings.ActivateTheme hands the active one to every styled element.
    /// </summary>
    public interface ITheme
    {
        /// <summary>
        /// Position of the theme in the scene's theme list; stored in the user preferences.
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Display name of the theme.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Colours, fonts and sprites of the user interface.
        /// </summary>
        IUiStyle UiStyle { get; }

        /// <summary>
        /// Colours and fonts of the map's own objects (labels, clusters, background).
        /// </summary>
        IMapStyle MapStyle { get; }
    }
}
