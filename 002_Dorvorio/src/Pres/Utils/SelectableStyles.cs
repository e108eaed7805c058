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
        Primary,
        Secondary,
        PrimarySelected,
        Normal,
        Inversed,
        Inactive,
        ActiveGrayBtn,
        Accent,
        Selected,
        Clicked,
        Focus,
        Unfocus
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
