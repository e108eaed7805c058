/*
 * A plain property bag with the same IUserPreferences members as UserPreferences, plus FontSize,
 * but with no watchables, change events or save scheduling. Assignments simply store values.
 * ApplicationState groups navigation, filter and layer-setting data in a struct whose members are
 * all private.
 */
using System;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication;
using Dorvorio.Pres.Utils;
using UnityEngine;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Models.Colors;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Newtonsoft.Json;

namespace Dorvorio.Models.ApplicationSettings.UserPreferences
{
    public class UserPreferencesObject : IUserPreferences
    {
        public NavigationProperties Navigation { get; set; }
        public FilterSettings FilterSettings { get; set; }
        public Dorvorio.Pres.MonoBehaviours.UI.Dockables.UiLayoutSettings UiLayoutSettings { get; set; }
        public IMainPanelsIndividualLayoutSettings MainPanelsIndividualLayoutSettings { get; set; }
        /// <summary>
        /// Unlike UserPreferences, this setter keeps the assigned array as given.
        /// </summary>
        public IMainLayerSettings[] LayerSettings { get; set; }
        public WatchableList<ColorMappingCloudUserSetting> ColorMappingCloudUserSettings {get;set;}
        public SurfaceSettingsCollection SurfaceSettingsCollection { get; set; }
        public bool KeepNotificationsOpen {get;set;}
        public bool HideDataSourcesOnStartup {get;set;}
        public WatchableList<Guid> DataSourceModalStarredItems { get; set; }
        public int Theme { get; set; }
        /// <summary>
        /// No FontSize appears in UserPreferences, so this value is not copied by its constructor.
        /// </summary>
        public float FontSize { get; set; }
        public bool DisplayMapRulerFrame { get; set; }
        public CoordinateFormatting MapRulerFrameFormatting { get; set; }
        public Guid MapSetup2d { get; set; }
        public Guid MapSetupGlobe { get; set; }
        public bool Retina { get; set; }
        public bool Compression { get; set; }
        public bool MipMap { get; set; }
        public int InspectorSortTypeIndex { get; set; }
        public ApaModalPreferences ApaPreferences { get; set; }
        public int RulerTheme { get; set; }
        public int MapRulerUnit { get; set; }  
        public bool ScreenshotIncludeWatermark { get; set; }
        public bool ScreenshotIncludeRulerFrame { get; set; }
        public string ScreenshotName { get; set; }
        public string ScreenshotExportPath { get; set; }
        public bool HighlightFadeMapObjects { get; set; }
        public bool RunInBackground { get; set; }
        public int TargetFrameRate { get; set; }
        public WellViewPreferences WellViewPrefs { get; set; }
        public float CanvasScale { get; set; }
        public int NorthArrowStyle { get; set; }
        public Texture2D LogoWidgetImage { get; set; }
        public Size LogoWidgetSize { get; set; }
    }
    /// <summary>
    /// None of the members declare an access modifier except LayerSettings, which is explicitly
    /// private. All struct members are therefore private, and code outside the struct cannot read
    /// or set any of them.
    /// </summary>
    public struct ApplicationState
    {
        NavigationProperties NavigationSettings { get; set; }
        string[] LayerSettingIds { get; set; }
        private System.Collections.Generic.Dictionary<Dorvorio.Pres.Layers.Id, Dorvorio.Pres.Layers.ISubLayerSettings> LayerSettings { get; set; }
        FilterSettings FilterSettings { get; set; }
    }
}
