/*
 * Live user preferences, with each setting kept in a watchable whose change calls SetDirty.
 * SetDirty schedules Save through the named 5-second timer "userprefs-save", and Save hands this
 * object to ApplicationSettings.UserSettings.Preferences. The constructor copies the stored
 * preferences, or applies defaults when none are stored. It subscribes the watchables only after
 * that copying, then enables saving. Save does nothing until scene initialization has finished.
 * Work that needs a running scene or map is deferred through CallOnInitialized: tracking layout
 * changes, applying the frame rate and background setting, and applying texture quality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Models.Colors;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;

namespace Dorvorio.Models.ApplicationSettings.UserPreferences
{
    public class UserPreferences : IUserPreferences
    {
        private readonly Watchable<NavigationProperties> _wNavigation = new();
        private readonly SWatchable<FilterSettings> _wFilterSettings = new();
        private readonly Watchable<Dorvorio.Pres.MonoBehaviours.UI.Dockables.UiLayoutSettings> _wUiLayoutSettings = new(null);
        private readonly Watchable<IMainPanelsIndividualLayoutSettings> _wMainPanelsIndividualLayoutSettings = new(null);
        private readonly List<EditableMainLayerSettings> _layerSettings = new();
        /// <summary>
        /// True while the constructor runs, so Save returns early even when a handler subscribed
        /// during loading fires.
        /// </summary>
        private bool _pauseSaving;
        public NavigationProperties Navigation
        {
            get => _wNavigation.Value;
            set => _wNavigation.Value = value;
        }

        public FilterSettings FilterSettings
        {
            get => _wFilterSettings.Value;
            set => _wFilterSettings.Value = value;
        }

        public Dorvorio.Pres.MonoBehaviours.UI.Dockables.UiLayoutSettings UiLayoutSettings
        {
            get => _wUiLayoutSettings.Value;
            set
            {
                // After initialization, writes made while the camera is in the Wellbore view are
                // dropped. Before initialization every write passes, so the layout loaded in the
                // constructor is always applied.
                if (SceneInitBase.InitializationFinished && CameraManager.Instance.CurrentViewType.Value == ViewType.Wellbore)
                {
                    return;
                }

                _wUiLayoutSettings.Value = value;
            }
        }

        public IMainPanelsIndividualLayoutSettings MainPanelsIndividualLayoutSettings
        {
            get => _wMainPanelsIndividualLayoutSettings.Value;
            set => _wMainPanelsIndividualLayoutSettings.Value = value;
        }

        public IMainLayerSettings[] LayerSettings
        {
            get
            {
                // Returns a new array on every read. Assignments are discarded, so layer settings
                // enter only through the constructor and EnsureLayerSetting.
                return _layerSettings.ToArray(_layerSettings.Count);
            }
            set {}
        }

        /// <summary>
        /// Not a watchable itself. It is still subscribed to SetDirty in the constructor's
        /// subscription loop, since it is passed there as an IWatchable.
        /// </summary>
        public WatchableList<ColorMappingCloudUserSetting> ColorMappingCloudUserSettings {get;set;}
        public SurfaceSettingsCollection SurfaceSettingsCollection { get; set; }
        /// <summary>
        /// Returns the editable setting for a piece of content, matched by ContentId in the
        /// internal list. If none is found, it creates one from the LayerManager defaults and
        /// registers it for saving.
        /// </summary>
        public EditableMainLayerSettings EnsureLayerSetting(AbstractContent content)
        {
            var ds = content.GetDataSource();
            // Content named "Custom polygons" gets a fresh setting built from the stored entry
            // with the same layer name, when there is one. That setting is never added to the
            // internal list. Without a stored entry it gets the layer defaults below.
            var existingSetting = content.ContentName.Equals("Custom polygons") &&
                Dorvorio.Startup.ApplicationSettings.UserSettings.MainLayerSettingsInfos.FirstOrDefault(l => l.LayerName == content.ContentName) is { } stored ?
                new EditableMainLayerSettings(content.ContentId).ChangeTo(stored)
                    : _layerSettings.FirstOrDefault(l => l.ContentId.Equals(content.ContentId));

            // A new setting starts from the per-content defaults. It is hooked to SetDirty so
            // later edits are saved, and SetDirty is called at once so the new entry itself gets
            // stored.
            if (existingSetting == null)
            {
                existingSetting = new EditableMainLayerSettings(content.ContentId).ChangeTo(
                    Singleton<LayerManager>.Instance.DefaultLayerSettings.GetDefaultMainLayerSettings(content));

                existingSetting.OnChanged += SetDirty;
                _layerSettings.Add(existingSetting);
                SetDirty();
            }

            // Runs for found, created and custom-polygon settings alike, so the name always
            // follows the current data source. For example, content without a data source gets its
            // ContentName.
            existingSetting.LayerName = ds?.Name ?? content.ContentName;

            return existingSetting;
        }
        
        private readonly BoolWatchable _wKeepNotificationsOpen = new();
        public bool KeepNotificationsOpen 
        { 
            // Returning the watchable where a bool is expected relies on an implicit conversion
            // from BoolWatchable to bool. The other properties that return their watchable
            // directly rely on the same kind of conversion.
            get => _wKeepNotificationsOpen;
            set => _wKeepNotificationsOpen.Value = value;
        }
        
        private readonly BoolWatchable _wHideDataSourcesOnStartup = new();
        public bool HideDataSourcesOnStartup
        {
            get => _wHideDataSourcesOnStartup;
            set => _wHideDataSourcesOnStartup.Value = value;
        }

        /// <summary>
        /// Get-only and created with the object; loading adds to it rather than replacing it, so
        /// subscribers keep the same list.
        /// </summary>
        public WatchableList<Guid> DataSourceModalStarredItems { get; } = new();

        private readonly IntWatchable _wTheme = new();

        public int Theme
        {
            get => _wTheme;
            set => _wTheme.Value = value;
        }
        
        private readonly BoolWatchable _wDisplayMapRulerFrame = new();

        public bool DisplayMapRulerFrame
        {
            get => _wDisplayMapRulerFrame;
            set => _wDisplayMapRulerFrame.Value = value;
        }

        private readonly SWatchable<CoordinateFormatting> _wMapRulerFrameFormatting = new();
        public CoordinateFormatting MapRulerFrameFormatting
        {
            get => _wMapRulerFrameFormatting;
            set => _wMapRulerFrameFormatting.Value = value;
        }

        private readonly SWatchable<Guid> _wMapSetup2d = new();

        public Guid MapSetup2d
        {
            get => _wMapSetup2d;
            set => _wMapSetup2d.Value = value;
        }

        private readonly SWatchable<Guid> _wMapSetupGlobe = new();

        public Guid MapSetupGlobe
        {
            get => _wMapSetupGlobe;
            set => _wMapSetupGlobe.Value = value;
        }

        private readonly BoolWatchable _wRetina = new();
        
        public bool Retina
        {
            get => _wRetina;
            set => _wRetina.Value = value;
        }

        private readonly BoolWatchable _wCompression = new();
      
        public bool Compression
        {
            get => _wCompression;
            set => _wCompression.Value = value;
        }

        private readonly BoolWatchable _wMipMap = new();
        
        public bool MipMap
        {
            get => _wMipMap;
            set => _wMipMap.Value = value;
        }

        private readonly IntWatchable _wInspectorSortTypeIndex = new();
        public int InspectorSortTypeIndex
        {
            get => _wInspectorSortTypeIndex.Value;
            set => _wInspectorSortTypeIndex.Value = value;
        }

        private readonly Watchable<ApaModalPreferences> _wApaPreferences = new();
        public ApaModalPreferences ApaPreferences
        {
            get => _wApaPreferences.Value;
            set => _wApaPreferences.Value = value;
        }
        
        public readonly BoolWatchable _wHighlightFadeMapObjects = new();
        public bool HighlightFadeMapObjects
        {
            get => _wHighlightFadeMapObjects;
            set => _wHighlightFadeMapObjects.Value = value;
        }
        
        private readonly IntWatchable _wTargetFrameRate = new();
        public int TargetFrameRate
        {
            get => _wTargetFrameRate;
            set => _wTargetFrameRate.Value = value;
        }

        /// <summary>
        /// Starts as true. The no-stored-preferences branch never sets it, so that default holds
        /// there.
        /// </summary>
        private readonly BoolWatchable _wRunInBackground = new(true);
        public bool RunInBackground
        {
            get => _wRunInBackground;
            set => _wRunInBackground.Value = value;
        }
        
        private readonly Watchable<WellViewPreferences> _wWellViewPrefs = new();
        public WellViewPreferences WellViewPrefs
        {
            get => _wWellViewPrefs.Value;
            set => _wWellViewPrefs.Value = value;
        }
        
        /// <summary>
        /// Set to 0.5 when there are no stored preferences; otherwise taken from the stored value.
        /// </summary>
        private readonly FloatWatchable _wCanvasScale = new();
        public float CanvasScale
        {
            get => _wCanvasScale.Value;
            set => _wCanvasScale.Value = value;
        }
        
        private readonly IntWatchable _wNorthArrowStyle = new();
        public int NorthArrowStyle
        {
            get => _wNorthArrowStyle.Value;
            set => _wNorthArrowStyle.Value = value;
        }
        
        private readonly Watchable<Texture2D> _wLogoWidgetImage = new();
        public Texture2D LogoWidgetImage
        {
            get => _wLogoWidgetImage.Value;
            set => _wLogoWidgetImage.Value = value;
        }
        private readonly SWatchable<Core.Utils.Size> _wLogoWidgetSize = new();
        public Core.Utils.Size LogoWidgetSize
        {
            get => _wLogoWidgetSize.Value;
            set => _wLogoWidgetSize.Value = value;
        }
        
        private readonly IntWatchable _wMapRulerUnit = new();
        public int MapRulerUnit
        {
            get => _wMapRulerUnit.Value;
            set => _wMapRulerUnit.Value = value;
        }
        
        private readonly IntWatchable _wRulerTheme = new();
        public int RulerTheme
        {
            get => _wRulerTheme.Value;
            set => _wRulerTheme.Value = value;
        }
        
        private readonly BoolWatchable _wScreenshotIncludeWatermark = new();
        public bool ScreenshotIncludeWatermark
        {
            get => _wScreenshotIncludeWatermark.Value;
            set => _wScreenshotIncludeWatermark.Value = value;
        }
        
        private readonly BoolWatchable _wScreenshotIncludeRulerFrame = new();
        public bool ScreenshotIncludeRulerFrame
        {
            get => _wScreenshotIncludeRulerFrame.Value;
            set => _wScreenshotIncludeRulerFrame.Value = value;
        }
        
        private readonly StringWatchable _wScreenshotName = new();
        public string ScreenshotName
        {
            get => _wScreenshotName.Value;
            set => _wScreenshotName.Value = value;
        }
        
        private readonly StringWatchable _wScreenshotExportPath = new();
        public string ScreenshotExportPath
        {
            get => _wScreenshotExportPath.Value;
            set => _wScreenshotExportPath.Value = value;
        }

        /// <summary>
        /// Order matters: values are copied first, change handlers are attached afterwards, and
        /// saving is enabled last. A Save attempted earlier is blocked by _pauseSaving.
        /// </summary>
        public UserPreferences()
        {
#pragma warning disable CS0618 // Type or member is obsolete
            var u = Dorvorio.Startup.ApplicationSettings.UserSettings;
            _pauseSaving = true;
            var prefs = u.Preferences;
            // Stored preferences exist, so every value is copied across. Subscriptions for nested
            // objects are set up here as they are created.
            if (prefs != null)
            {
                Navigation = prefs.Navigation;
                FilterSettings = prefs.FilterSettings;
                UiLayoutSettings = prefs.UiLayoutSettings;
                // A missing stored list becomes an empty one, so later code and the subscription
                // loop never see null.
                ColorMappingCloudUserSettings = prefs.ColorMappingCloudUserSettings ?? new WatchableList<ColorMappingCloudUserSetting>();
                if (prefs.SurfaceSettingsCollection != null)
                {
                    SurfaceSettingsCollection = prefs.SurfaceSettingsCollection;
                    // A loaded collection gets the save handler here. A newly created
                    // collection is subscribed where it is created.
                    SurfaceSettingsCollection.OnSettingsChanged += SetDirty;

                }
                else
                {
                    SurfaceSettingsCollection = new SurfaceSettingsCollection();
                    SurfaceSettingsCollection.OnSettingsChanged += SetDirty;
                }

                // Each stored entry is wrapped in a new EditableMainLayerSettings with the same
                // ContentId and subscribed to SetDirty. The stored objects are not kept.
                if (prefs.LayerSettings != null)
                {
                    foreach (var t in prefs.LayerSettings)
                    {
                        var layerSetting = new EditableMainLayerSettings(t.ContentId).ChangeTo(t);
                        layerSetting.OnChanged += SetDirty;
                        _layerSettings.Add(layerSetting);
                    }
                }
                
                HideDataSourcesOnStartup = prefs.HideDataSourcesOnStartup;

                KeepNotificationsOpen = prefs.KeepNotificationsOpen;

                DataSourceModalStarredItems.AddRange(prefs.DataSourceModalStarredItems);

                Theme = prefs.Theme;
                DisplayMapRulerFrame = prefs.DisplayMapRulerFrame;
                MapRulerFrameFormatting = prefs.MapRulerFrameFormatting;
                MapSetup2d = prefs.MapSetup2d;
                MapSetupGlobe = prefs.MapSetupGlobe;
                Retina = prefs.Retina;
                Compression = prefs.Compression;
                MipMap = prefs.MipMap;
                InspectorSortTypeIndex = prefs.InspectorSortTypeIndex;
                ApaPreferences = prefs.ApaPreferences;
                HighlightFadeMapObjects = prefs.HighlightFadeMapObjects;
                TargetFrameRate = prefs.TargetFrameRate;
                RunInBackground = prefs.RunInBackground;
                MapRulerUnit = prefs.MapRulerUnit;
                RulerTheme = prefs.RulerTheme;
                ScreenshotIncludeWatermark = prefs.ScreenshotIncludeWatermark;
                ScreenshotIncludeRulerFrame = prefs.ScreenshotIncludeRulerFrame;
                ScreenshotName = prefs.ScreenshotName;
                ScreenshotExportPath = prefs.ScreenshotExportPath;
                CanvasScale = prefs.CanvasScale;
                NorthArrowStyle = prefs.NorthArrowStyle;
                LogoWidgetImage = prefs.LogoWidgetImage;
                LogoWidgetSize = prefs.LogoWidgetSize;
                
                // Texture quality is pushed to the map only once MapManager is initialized, using
                // the stored Retina, Compression and MipMap values.
                MapManager.CallOnInitialized(() => { MapManager.Instance.SetQualitySettings(prefs.Retina, prefs.Compression, prefs.MipMap); });
            }
            else
            {
                // First run without stored preferences. Only these values are set; the rest keep
                // the defaults of their watchables.
                UiLayoutSettings = Dorvorio.Pres.MonoBehaviours.UI.Dockables.UiLayoutSettings.Default;
                ColorMappingCloudUserSettings = new WatchableList<ColorMappingCloudUserSetting>();
                SurfaceSettingsCollection = new SurfaceSettingsCollection();
                SurfaceSettingsCollection.OnSettingsChanged += SetDirty;
                Theme = 0;
                MapSetup2d = Guid.Empty;
                MapSetupGlobe = Guid.Empty;
                HideDataSourcesOnStartup = false;
                Retina = true;
                CanvasScale = 0.5f;
            }
            
            // Runs for both branches; a missing stored value gets a new WellViewPreferences.
            WellViewPrefs = prefs?.WellViewPrefs ?? new WellViewPreferences();

            // The stored layout is passed into a new MainPanelsIndividualLayoutSettings. The new
            // object's own OnValueChanged is subscribed to SetDirty, in addition to the watchable
            // that holds it.
            var mainPanelsLayoutSettings = prefs != null ? new MainPanelsIndividualLayoutSettings(prefs.MainPanelsIndividualLayoutSettings) : new MainPanelsIndividualLayoutSettings();
            MainPanelsIndividualLayoutSettings = mainPanelsLayoutSettings;
            mainPanelsLayoutSettings.OnValueChanged += SetDirty;
            
            // Deferred until the scene has finished initializing, because it touches UiBlock,
            // InputHandler and Unity's Application settings.
            SceneInitBase.CallOnInitialized(() =>
            {
                UiBlock.OnAnyLayoutChanges += () =>
                {
                    // Changes raised while UiManager is building a layout are ignored. Other
                    // changes capture UiLayoutSettings.Current through the named timer
                    // "Dirty_UiLayoutSettings" after 5 seconds, and that capture passes through
                    // the Wellbore check in the setter.
                    if (!UiManager.LayoutBuildingInProgress)
                    {
                        InputHandler.Instance.CallTimerId("Dirty_UiLayoutSettings", 5f, () =>
                        {
                            UiLayoutSettings = Dorvorio.Pres.MonoBehaviours.UI.Dockables.UiLayoutSettings.Current;
                        });
                    }
                };

                // Zero is treated as unset: a stored 0 gives 60 frames per second, while a stored
                // 30 gives 30.
                if (TargetFrameRate != 0)
                {
                    Application.targetFrameRate = TargetFrameRate;
                }
                else
                {
                    Application.targetFrameRate = 60;
                }
                
                Application.runInBackground = RunInBackground;
            });
#pragma warning restore CS0618 // Type or member is obsolete

            // Attached after all values are assigned, so the loading above does not reach SetDirty
            // through these handlers.
            foreach (var watchable in new IWatchable[]
                     {
                         _wNavigation, _wFilterSettings, _wUiLayoutSettings, _wMainPanelsIndividualLayoutSettings,
                         _wWellViewPrefs, _wKeepNotificationsOpen, _wHideDataSourcesOnStartup,
                         DataSourceModalStarredItems, _wTheme, ColorMappingCloudUserSettings,
                         _wDisplayMapRulerFrame, _wMapRulerFrameFormatting, _wMapSetup2d, _wMapSetupGlobe,
                         _wRetina, _wCompression, _wMipMap, _wInspectorSortTypeIndex, _wApaPreferences,
                         _wHighlightFadeMapObjects, _wTargetFrameRate, _wRunInBackground, _wMapRulerUnit, _wRulerTheme,
                         _wScreenshotIncludeWatermark, _wScreenshotIncludeRulerFrame, _wScreenshotName,
                         _wScreenshotExportPath, _wCanvasScale, _wNorthArrowStyle, _wLogoWidgetImage, _wLogoWidgetSize
                     })
            {
                watchable.OnValueChanged += SetDirty;
            }
            
            _pauseSaving = false;
            // Saving is enabled, then attempted at once. Save still returns without storing if
            // scene initialization has not finished.
            Save();
        }

        /// <summary>
        /// Uses the user's logo texture when it exists and is not an error texture. Unity's bool
        /// conversion makes a null or destroyed texture count as absent. Otherwise the theme's logo
        /// texture is encoded to PNG and reloaded as a new texture before the sprite is made.
        /// </summary>
        public Sprite LoadLogoWidget()
        {
            var tex = LogoWidgetImage;
            if (tex && !tex.IsErrorTexture())
            {
                return tex.GetSprite();
            }

            return ImageUtils.LoadTextureFromBytes(Dorvorio.Startup.ApplicationSettings.Theme.UiStyle.Logo.texture.EncodeToPNG())
                .GetSprite();
        }
        
        /// <summary>
        /// The entry point for all change handlers here. Each call schedules Save on the
        /// "userprefs-save" timer id with a 5-second delay.
        /// </summary>
        public void SetDirty()
        {
            InputHandler.Instance.CallTimerId("userprefs-save", 5f, Save);
        }
        
        /// <summary>
        /// Hands this live object to UserSettings.Preferences. It is skipped while loading is
        /// paused or before scene initialization has finished.
        /// </summary>
        private void Save()
        {
            if (_pauseSaving || SceneInitBase.InitializationFinished == false)
            {
                return;
            }

            Dorvorio.Startup.ApplicationSettings.UserSettings.Preferences = this;
        }
    }
}
