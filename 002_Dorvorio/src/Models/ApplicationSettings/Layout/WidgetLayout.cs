/*
 * Holds one IWidgetPrefs per map widget, set once in the constructor and read-only afterwards, and
 * reports how many are open. WidgetLayoutJson.ToNiceObject builds it from stored JSON. The copying
 * constructor passes another layout's prefs objects on without cloning them, and a null source
 * gives all nulls.
 */
namespace Dorvorio.Models.ApplicationSettings.Layout
{
    /// <summary>
    /// The prefs of every map widget, as WidgetsContainer reads and applies them.
    /// </summary>
    public class WidgetLayout : IWidgetLayoutSettings
    {
        public IWidgetPrefs Toolbar { get; }
        public IWidgetPrefs Presentation { get; }
        public IWidgetPrefs HoverInfo { get; }
        public IWidgetPrefs FilterInfo { get; }
        public IWidgetPrefs Minimap { get; }
        public IWidgetPrefs NorthArrow { get; }
        public IWidgetPrefs MapRuler { get; }
        public IWidgetPrefs ColorLegend { get; }
        public IWidgetPrefs SurfaceLegend { get; }
        public IWidgetPrefs Debug { get; }
        public IWidgetPrefs MapboxAttribution { get; }
        public IWidgetPrefs Logo { get; }

        public WidgetLayout(IWidgetPrefs toolbar, IWidgetPrefs presentation, IWidgetPrefs hoverInfo,
            IWidgetPrefs filterInfo, IWidgetPrefs minimap, IWidgetPrefs northArrow, IWidgetPrefs mapRuler,
            IWidgetPrefs colorLegend, IWidgetPrefs surfaceLegend, IWidgetPrefs debug,
            IWidgetPrefs mapboxAttribution, IWidgetPrefs logo)
        {
            Toolbar = toolbar;
            Presentation = presentation;
            HoverInfo = hoverInfo;
            FilterInfo = filterInfo;
            Minimap = minimap;
            NorthArrow = northArrow;
            MapRuler = mapRuler;
            ColorLegend = colorLegend;
            SurfaceLegend = surfaceLegend;
            Debug = debug;
            MapboxAttribution = mapboxAttribution;
            Logo = logo;
        }

        /// <summary>
        /// How many widgets are open, e.g. "3 widgets are open", "1 widget is open" or
        /// "No widgets are open"; missing prefs count as closed.
        /// </summary>
        public string ShortSummary()
        {
            // Counts over a fixed array of all twelve widgets, so the result runs from 0 to 12. A
            // widget added to the class but not to this array is never counted.
            int openCount = 0;
            foreach (var prefs in new[] { Toolbar, Presentation, HoverInfo, FilterInfo, Minimap, NorthArrow, MapRuler,
                         ColorLegend, SurfaceLegend, Debug, MapboxAttribution, Logo })
            {
                if (prefs != null && prefs.Open) openCount++;
            }

            // The plural is chosen only above one. The zero case has its own wording below, so
            // this suffix is not used for it.
            string suffix = openCount > 1 ? "widgets are" : "widget is";
            return openCount != 0 ? $"{openCount} {suffix} open" : "No widgets are open";
        }

        /// <summary>Copies saved settings.</summary>
        public WidgetLayout(IWidgetLayoutSettings source)
            : this(source?.Toolbar, source?.Presentation, source?.HoverInfo, source?.FilterInfo, source?.Minimap,
                source?.NorthArrow, source?.MapRuler, source?.ColorLegend, source?.SurfaceLegend, source?.Debug,
                source?.MapboxAttribution, source?.Logo)
        {
        }
    }
}
