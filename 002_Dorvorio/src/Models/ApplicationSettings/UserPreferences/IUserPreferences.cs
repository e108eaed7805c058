/*
 * Defines one user's settings: navigation, filters, panel layout, layer settings, color mappings,
 * surfaces, notifications, map ruler and screenshot options, rendering flags and well view
 * preferences. Nearly every member can be read and replaced as a whole. LayerSettings and
 * DataSourceModalStarredItems are get-only, so callers change what those collections hold rather
 * than swapping in a new one.
 */
using Dorvorio.Core.Filters;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication;
using Dorvorio.Pres.Utils;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Models.Colors;
using Dorvorio.Models.DataSourceLayer;

namespace Dorvorio.Models.ApplicationSettings.UserPreferences
{
    public interface IUserPreferences
    {
        NavigationProperties Navigation { get; set; }
        FilterSettings FilterSettings { get; set; }
        UiLayoutSettings UiLayoutSettings { get; set; }
        IMainPanelsIndividualLayoutSettings MainPanelsIndividualLayoutSettings { get; set; }
        IMainLayerSettings[] LayerSettings { get; }
        WatchableList<ColorMappingCloudUserSetting> ColorMappingCloudUserSettings { get; set; }
        SurfaceSettingsCollection SurfaceSettingsCollection { get; set; }
        bool KeepNotificationsOpen { get; set; }
        bool HideDataSourcesOnStartup { get; set; } 
        WatchableList<System.Guid> DataSourceModalStarredItems { get; }
        /// <summary>
        /// Theme, MapRulerUnit, RulerTheme, NorthArrowStyle and InspectorSortTypeIndex are plain
        /// ints with no range set here, so each implementation decides which values are valid.
        /// </summary>
        int Theme { get; set; }
        bool DisplayMapRulerFrame { get; set; }
        
        CoordinateFormatting MapRulerFrameFormatting { get; set; } 
        System.Guid MapSetup2d { get; set; }
        System.Guid MapSetupGlobe { get; set; }
        bool Retina { get; set; }
        bool Compression { get; set; }
        bool MipMap { get; set; }
        int MapRulerUnit { get; set; }
        int RulerTheme { get; set; }
        bool ScreenshotIncludeWatermark { get; set; }
        bool ScreenshotIncludeRulerFrame { get; set; }
        string ScreenshotName { get; set; }
        string ScreenshotExportPath { get; set; } 
        int NorthArrowStyle { get; set; } 
        /// <summary>
        /// Holds a live Unity Texture2D rather than a path, so the preference carries the image
        /// object itself.
        /// </summary>
        UnityEngine.Texture2D LogoWidgetImage { get; set; } 
        Dorvorio.Core.Utils.Size LogoWidgetSize { get; set; } 
        int InspectorSortTypeIndex { get; set; } 
        ApaModalPreferences ApaPreferences { get; set; } 
        bool HighlightFadeMapObjects { get; set; } 
        int TargetFrameRate { get; set; } 
        bool RunInBackground { get; set; } 
        WellViewPreferences WellViewPrefs { get; set; } 
        float CanvasScale { get; set; }
	}
}
