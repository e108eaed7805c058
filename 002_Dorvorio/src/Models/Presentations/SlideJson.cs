/*
 * Converts a Slide to and from its JSON record. The constructor always copies the name, number,
 * thumbnail, navigation properties and enter speed. It fills each optional section only when the
 * slide reports having it, leaving the rest null. ToNiceObject rebuilds a Slide.State,
 * substituting a default overlay and an empty FilterSettings where none was stored. Layer settings
 * come from LayerSettings or, for older records, from the parallel LayerSettingIds and
 * SubLayerSettings arrays.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.IO.Serialization;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Models.ApplicationSettings.Navigation;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Models.Filters;
using Dorvorio.Models.Media;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.Presentations;

namespace Dorvorio.Models.Presentations
{
    public class SlideJson : ISerializable<Slide>
    {
        public string Name;
        public int Number;
        public ImageJson Thumbnail;
        public NavigationPropertiesJson NavigationProperties;
        public SlideGraphicsOverlayJson GraphicsOverlay;
        public float EnterSpeed;
        /// <summary>
        /// Parallel to SubLayerSettings: the id at index i belongs to the settings at index i.
        /// </summary>
        public string[] LayerSettingIds;
        public SubLayerSettingsJson[] SubLayerSettings;

        /// <summary>
        /// Holds the slide's surface settings object itself rather than a converted DTO.
        /// </summary>
        public SurfaceSettingsPresentation SurfaceSettingCollection;

        public LayerStatesDto LayerSettings;
        public FilterSettingsJson FilterSettings;
        public UiLayoutSettingsJson UiLayoutSettings;
        public StoredWidgetLayoutSettings.WidgetLayoutJson WidgetLayout;

        public SlideJson() { }

        public SlideJson(Slide source)
        {
            Name = source.Name;
            Number = source.Number;
            Thumbnail = new ImageJson(source.Thumbnail);
            NavigationProperties = new NavigationPropertiesJson(source.NavigationProperties);
            EnterSpeed = source.EnterSpeed;
            // Each optional section is written only when its flag is set, so an absent section
            // stays null and reloads with the defaults chosen in ToNiceObject.
            if (source.HasLayersMeta)
            {
                LayerSettings = new LayerStatesDto(source.LayerSettings);
            }

            if (source.HasFiltersMeta)
            {
                FilterSettings = new FilterSettingsJson(source.FilterSettings);
            }

            // SurfaceSettings is read without a null check, so the slide must supply one.
            if (source.SurfaceSettings.HasSettings)
            {
                SurfaceSettingCollection = source.SurfaceSettings;
            }

            if (source.HasUiLayoutMeta)
            {
                UiLayoutSettings = new UiLayoutSettingsJson(source.UiLayoutSettings);
            }

            if (source.HasUiWidgetsMeta)
            {
                WidgetLayout = new StoredWidgetLayoutSettings.WidgetLayoutJson(source.UiWidgetsSettings);
            }

            if (source.HasGraphicsOverlay)
            {
                GraphicsOverlay = new SlideGraphicsOverlayJson(source.GraphicsOverlay);
            }
        }

        public Slide ToNiceObject()
        {
            LayerStates GetLayerSettings()
            {
                // The legacy arrays are used only when no LayerSettings record exists and
                // LayerSettingIds is non-null with content.
                if (LayerSettings == null && (LayerSettingIds?.HasContent()).GetValueOrDefault())
                {
                    var dict = new Dictionary<Guid, ISubLayerSettings>();

                    if (LayerSettingIds != null && LayerSettingIds.Length > 0)
                    {
                        for (var i = 0; i < LayerSettingIds.Length; i++)
                        {
                            var layerSettingId = LayerSettingIds[i];
                            // Each id must be a valid Guid, ids must not repeat, and
                            // SubLayerSettings must be at least as long as LayerSettingIds. For
                            // example, two ids with two settings give a two-entry dictionary,
                            // while a bad or duplicate id throws.
                            dict.Add(Guid.Parse(layerSettingId), SubLayerSettings[i].ToNiceObject());
                        }
                    }

                    return new LayerStates
                    {
                        OldSettings = dict
                    };
                }

                // Otherwise the record's own conversion is used, which is null when LayerSettings
                // is null.
                return LayerSettings?.ToObject();
            }

            // A missing thumbnail or missing navigation properties stay null, but a missing
            // overlay becomes a default SlideGraphicsOverlay.
            var slideState = new Slide.State
            {
                Name = Name,
                SlideNumber = Number,
                Thumbnail = Thumbnail?.ToNiceObject(),
                NavigationProperties = NavigationProperties?.ToNiceObject(),
                EnterSpeed = EnterSpeed,
                GraphicsOverlay = GraphicsOverlay?.ToNiceObject() ?? new SlideGraphicsOverlay(),
            };

            slideState.LayerSettings = GetLayerSettings();
            // Missing filter settings become an empty FilterSettings.
            slideState.FilterSettings = FilterSettings?.ToNiceObject() ?? new FilterSettings();

            slideState.UiLayoutSettings = UiLayoutSettings?.ToNiceObject() ?? null;

            var widgetLayoutSettings = WidgetLayout?.ToNiceObject();

            // A WidgetLayout is only built when the stored layout settings convert to a non-null
            // value.
            slideState.WidgetLayout = widgetLayoutSettings != null ? new WidgetLayout(widgetLayoutSettings) : null;

            // Passed through as stored, and null when the slide was saved without surface
            // settings.
            slideState.SurfaceSettings = SurfaceSettingCollection;

            return new Slide(slideState);
        }
    }
}
