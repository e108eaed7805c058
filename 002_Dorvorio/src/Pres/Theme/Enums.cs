namespace Dorvorio.Pres.Theme
{
    /// <summary>
    /// The kinds of text the theme has a font and a size for.
    /// </summary>
    public enum TextType
    {
        Regular,
        Menu,
        Header1,
        Header2,
        Header3,
        SmallLabel,
        TinyLabel,
        InputElement
    }

    /// <summary>
    /// When the graphics inside a selectable switch to the contrasting font colour.
    /// </summary>
    public enum GraphicsContrast
    {
        None,
        Idle,
        Hover
    }

    /// <summary>
    /// Which of the theme's background colours an element sits on; None for no background.
    /// </summary>
    public enum BackgroundColorType
    {
        None,
        Dark,
        MediumDark,
        Medium,
        Light,
        Widget
    }
}
