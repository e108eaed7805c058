/*
 * Converts an older slide record into a Slide. ToSlideNew copies the name, thumbnail, navigation,
 * speed, filter and layout settings into a Slide.State, supplying a Fit overlay and an empty
 * FilterSettings when those are missing. An embedded Image that has data is uploaded as the new
 * slide's background image once the slide exists.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.Presentations;
using Dorvorio.Core.Filters;
using Dorvorio.IO.Serialization;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Models.ApplicationSettings.Navigation;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Models.Filters;
using Dorvorio.Models.Media;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Newtonsoft.Json;
using UnityEngine;

namespace Dorvorio.Models.Presentations.Old
{
    [System.Serializable]
    public class SlideJsonOld
    {
        public string Name;
        public ImageJson Thumbnail;
        public NavigationPropertiesJson NavigationProperties;
        public float EnterSpeed;
        public string[] LayerSettingIds;
        public SubLayerSettingsJson[] SubLayerSettings;
        public FilterSettingsJson FilterSettings;
        public UiLayoutSettingsJson UiLayoutSettings;
        public SlideGraphicsOverlayJson GraphicsOverlay;
        public ImageJson Image;

        public Slide ToSlideNew(Guid presentationId)
        {
            // Set by GetGraphicsOverlay and read only after the Slide is built, because the upload
            // goes through the new slide's GraphicsOverlay.
            var useOldImageFix = false;
            
            // Returns the converted overlay, or a fresh one with BackgroundImageFit set to Fit
            // when none was stored. It also flags the legacy Image for upload when that image
            // carries data.
            SlideGraphicsOverlay GetGraphicsOverlay()
            {
                var graphicsOverlay = GraphicsOverlay?.ToNiceObject();
                if (graphicsOverlay == null)
                {
                    graphicsOverlay = new SlideGraphicsOverlay(new SlideGraphicsOverlay.State
                    {
                        BackgroundImageFit = ImageFitSetting.Fit
                    });
                }

                if (Image != null && Image.HasData)
                {
                    useOldImageFix = true;
                }

                return graphicsOverlay;
            }
            
            // GetGraphicsOverlay runs inside this initializer, so useOldImageFix is settled before
            // the check below.
            var slideState = new Slide.State
            {
                Name = Name,
                Thumbnail = Thumbnail?.ToNiceObject(),
                GraphicsOverlay = GetGraphicsOverlay()
            };
            slideState.NavigationProperties = NavigationProperties?.ToNiceObject();
            slideState.EnterSpeed = EnterSpeed;
            // Old slides start with an empty OldSettings dictionary rather than null layer
            // settings.
            slideState.LayerSettings = new LayerStates
            {
                OldSettings = new Dictionary<Guid, ISubLayerSettings>()
            };
            // Missing filter settings become a new FilterSettings instead of null.
            slideState.FilterSettings = FilterSettings?.ToNiceObject() ?? new FilterSettings();
            slideState.UiLayoutSettings = UiLayoutSettings?.ToNiceObject();

            var slide = new Slide(slideState);

            if (useOldImageFix)
            {
                // The upload name is the slide name plus a suffix, so a slide named Intro gives
                // Intro_image.png. The presentation id is passed along with the bytes.
                slide.GraphicsOverlay.BackgroundImage.UploadNewImage(Name + "_image.png", Image.ImageBytes, presentationId);
            }
            
            return slide;
        }
    }
}
