namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Colour schemes a selectable (button, toggle) can be tinted with.
    /// </summary>
    public enum SelectableStyle
    {
        Standard,
        Active,
        Dark,
        DarkSubtle,
        Medium,
        MediumSubtle,
        ListItem,
        Icon,
        InvisibleIdle,
        Link,
        InvalidLink,
        // Other names the screens use for the styles above (a tab or toggle's idle and selected look).
        Primary = Standard,
        Secondary = MediumSubtle,
        PrimarySelected = Active,
        Normal = Standard,
        Inversed = Active,
        Inactive = Standard,
        ActiveGrayBtn = Medium,
        Accent = Active,
        Selected = Active,
        Clicked = Active,
        Focus = Active,
        Unfocus = Standard
    }

    /// <summary>
    /// Look of a dropdown: the regular one or the secondary (lighter) one.
    /// </summary>
    public enum DropdownStyle
    {
        Regular,
        Secondary
    }
}
