/*
 * Persists IWidgetLayoutSettings in an IValueStorage under one fixed key, with WidgetLayoutJson as
 * the stored shape. ToJson converts the settings into that shape, and
 * WidgetLayoutJson.ToNiceObject turns a stored form back into a WidgetLayout. Everything else
 * about storage comes from the StoredObjectReference base class.
 */
using System;
using Dorvorio.IO.Serialization;
using Dorvorio.IO.ValueStorage;

namespace Dorvorio.Models.ApplicationSettings.Layout
{
    /// <summary>
    /// Keeps the widget layout in value storage under the "WidgetLayout" key.
    /// </summary>
    public class StoredWidgetLayoutSettings : StoredObjectReference<IWidgetLayoutSettings, StoredWidgetLayoutSettings.WidgetLayoutJson>
    {
        public StoredWidgetLayoutSettings(IValueStorage values) : base(values, "WidgetLayout") { }

        /// <summary>
        /// Converts a value to its stored form. A null value still yields a WidgetLayoutJson, with
        /// all of its fields left null.
        /// </summary>
        protected override WidgetLayoutJson ToJson(IWidgetLayoutSettings value) => new WidgetLayoutJson(value);

        /// <summary>
        /// The JSON form of a widget layout; field names are the storage keys.
        /// </summary>
        [Serializable]
        public class WidgetLayoutJson : ISerializable<IWidgetLayoutSettings>
        {
            public WidgetPrefsJson Toolbar;
            public WidgetPrefsJson Presentation;
            public WidgetPrefsJson HoverInfo;
            public WidgetPrefsJson FilterInfo;
            public WidgetPrefsJson Minimap;
            public WidgetPrefsJson NorthArrow;
            public WidgetPrefsJson MapRuler;
            public WidgetPrefsJson ColorLegend;
            public WidgetPrefsJson SurfaceLegend;
            public WidgetPrefsJson Debug;
            public WidgetPrefsJson MapboxAttribution;
            public WidgetPrefsJson Logo;

            public WidgetLayoutJson() { }

            public WidgetLayoutJson(IWidgetLayoutSettings source)
            {
                // With a null source every widget field stays null. ToNiceObject then builds a
                // WidgetLayout with no prefs, which ShortSummary reports as having no widgets
                // open.
                if (source == null) return;
                Toolbar = new WidgetPrefsJson(source.Toolbar);
                Presentation = new WidgetPrefsJson(source.Presentation);
                HoverInfo = new WidgetPrefsJson(source.HoverInfo);
                FilterInfo = new WidgetPrefsJson(source.FilterInfo);
                Minimap = new WidgetPrefsJson(source.Minimap);
                NorthArrow = new WidgetPrefsJson(source.NorthArrow);
                MapRuler = new WidgetPrefsJson(source.MapRuler);
                ColorLegend = new WidgetPrefsJson(source.ColorLegend);
                SurfaceLegend = new WidgetPrefsJson(source.SurfaceLegend);
                Debug = new WidgetPrefsJson(source.Debug);
                MapboxAttribution = new WidgetPrefsJson(source.MapboxAttribution);
                Logo = new WidgetPrefsJson(source.Logo);
            }

            public IWidgetLayoutSettings ToNiceObject()
            {
                // The arguments follow the WidgetLayout constructor's parameter order, from
                // toolbar first to logo last. A null field gives null prefs for that widget, not a
                // default.
                return new WidgetLayout(Toolbar?.ToNiceObject(), Presentation?.ToNiceObject(), HoverInfo?.ToNiceObject(),
                    FilterInfo?.ToNiceObject(), Minimap?.ToNiceObject(), NorthArrow?.ToNiceObject(), MapRuler?.ToNiceObject(),
                    ColorLegend?.ToNiceObject(), SurfaceLegend?.ToNiceObject(), Debug?.ToNiceObject(),
                    MapboxAttribution?.ToNiceObject(), Logo?.ToNiceObject());
            }
        }
    }
}
