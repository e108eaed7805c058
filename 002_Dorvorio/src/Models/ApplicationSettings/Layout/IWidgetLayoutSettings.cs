namespace Dorvorio.Models.ApplicationSettings.Layout
{
    /// <summary>
    /// The saved prefs of every map widget; a widget that was never built has null prefs.
    /// </summary>
    public interface IWidgetLayoutSettings
    {
        IWidgetPrefs Toolbar { get; }
        IWidgetPrefs Presentation { get; }
        IWidgetPrefs HoverInfo { get; }
        IWidgetPrefs FilterInfo { get; }
        IWidgetPrefs Minimap { get; }
        IWidgetPrefs NorthArrow { get; }
        IWidgetPrefs MapRuler { get; }
        IWidgetPrefs ColorLegend { get; }
        IWidgetPrefs SurfaceLegend { get; }
        IWidgetPrefs Debug { get; }
        IWidgetPrefs MapboxAttribution { get; }
        IWidgetPrefs Logo { get; }
    }
}
