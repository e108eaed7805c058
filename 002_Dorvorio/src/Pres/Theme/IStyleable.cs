namespace Dorvorio.Pres.Theme
{
    /// <summary>
    /// A component that restyles itself when a theme is activated.
    /// </summary>
    public interface IStyleable
    {
        /// <summary>
        /// Applies the colours, fonts and sprites of the given style.
        /// </summary>
        void SetTheme(IUiStyle style);
    }
}
