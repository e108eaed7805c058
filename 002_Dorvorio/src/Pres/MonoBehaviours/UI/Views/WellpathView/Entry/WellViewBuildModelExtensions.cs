/*
 * Converts a slide that holds a well-view build into the WellViewBuildModel that the build preview
 * displays. Before wrapping them, it copies the slide's map object identifiers into its well-view
 * settings.
 */
using System;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Pres.Presentations;
using Sirenix.Utilities;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Entry {
    public static class WellViewBuildModelExtensions {
        /// <summary>
        /// It throws NotSupportedException for slides whose IsWellViewBuild is false. For a
        /// presentation "P" and slide "S" the name becomes "P:\nS"; a blank presentation name gives
        /// just "S".
        /// </summary>
        public static WellViewBuildModel GetWellViewBuild(this Slide slide, String presentationName) {
            if (!slide.IsWellViewBuild) {
                throw new NotSupportedException("This slide is not a well-view build");
            }

            WellViewPreferences wellView = slide.NavigationProperties.WellViewSettings;
            wellView.WellboreIdentifiers = slide.NavigationProperties.MapObjectIdentifiers;
            return new WellViewBuildModel {
                BuildName = presentationName.IsNullOrWhitespace() ? slide.Name : presentationName + ":\n" + slide.Name,
                WellBuild = wellView,
                Audit = slide.AuditInfo
                
            };
        }
    }
}
