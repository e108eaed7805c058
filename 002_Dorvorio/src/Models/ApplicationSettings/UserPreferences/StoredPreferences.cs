/*
 * Saves the user's preferences to a value store under the name "Preferences" and loads them back.
 * The live IUserPreferences object is converted to PreferencesJson, a flat serializable record.
 * Nested settings become their own Json types, enums become name strings or ints, and collections
 * become plain lists. Loading goes through PreferencesJson.ToNiceObject, which builds a
 * UserPreferencesObject. Several nested settings that are missing or fail to convert are replaced
 * by defaults rather than left null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.IO.Serialization;
using Dorvorio.IO.ValueStorage;
using Dorvorio.Models.Colors;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Models.Media;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Models.Filters;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Models.ApplicationSettings.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Models.ApplicationSettings.UserPreferences
{
  /// <summary>
  /// Binds the preferences interface to its Json record. The base type receives the value storage
  /// and the "Preferences" name, and this subclass supplies only the conversion to Json.
  /// </summary>
  public class StoredPreferences : StoredObjectReference<IUserPreferences, StoredPreferences.PreferencesJson>
  {
    public StoredPreferences(IValueStorage values) : base(values, "Preferences") { }

    protected override PreferencesJson ToJson(IUserPreferences value) => new PreferencesJson(value);

    [Serializable]
    public class PreferencesJson : ISerializable<IUserPreferences> {

      public NavigationPropertiesJson Navigation;
      public FilterSettingsJson FilterSettings;
      public UiLayoutSettingsJson UiLayoutSettings;
      public MainPanelsIndividualLayoutSettingsJson MainPanelsIndividualLayoutSettings;
      public MainLayerSettingsJson[] LayerSettings;
      public List<ColorMappingCloudUserSetting> ColorMappingUserSettings;
      public SurfaceSettingsCollection SurfaceSettingsCollection;
      public List<Guid> DataSourceModalStarredItems;
      public bool KeepNotificationsOpen;
      public bool HideDataSourcesOnStartup;
      public int Theme;
      public float FontSize;
      public bool DisplayMapRulerFrame;
      /// <summary>
      /// Stores the CoordinateFormatting value by name, for example "DD". Loading parses it with DD
      /// as the fallback.
      /// </summary>
      public string MapRulerFrameFormatting;
      public string MapStyle2d;
      public string MapSetupGlobe;
      /// <summary>
      /// Stored inverted, so a record whose field keeps its default false loads with Retina set to
      /// true.
      /// </summary>
      public bool RetinaOff;
      public bool Compression;
      public bool MipMap;
      public int InspectorSortTypeIndex;
      public ApaModalPreferences ApaPreferences;
      public int MapRulerUnit;
      public int RulerTheme;
      public bool ScreenshotIncludeWatermark;
      public bool ScreenshotIncludeRulerFrame;
      public string ScreenshotName; 
      public string ScreenshotExportPath;
      public bool HighlightFadeMapObjects;
      public int TargetFrameRate;
      public bool RunInBackground;
      public WellViewPreferencesJson WellViewPrefs;
      public float CanvasScale;
      public int NorthArrowStyle;
      public ImageJson LogoWidgetImage;
      public int LogoWidgetSize;

      /// <summary>
      /// Leaves every field at its type default, giving a serializer an empty instance to fill
      /// before ToNiceObject is called.
      /// </summary>
      public PreferencesJson() { }

      public PreferencesJson(IUserPreferences source)
      {
        Navigation = new NavigationPropertiesJson(source.Navigation);
        FilterSettings = new FilterSettingsJson(source.FilterSettings);
        UiLayoutSettings = new UiLayoutSettingsJson(source.UiLayoutSettings);
        MainPanelsIndividualLayoutSettings = new MainPanelsIndividualLayoutSettingsJson(source.MainPanelsIndividualLayoutSettings);
        // A null layer collection stays null here instead of becoming an empty array, and
        // ToNiceObject carries that null back.
        LayerSettings = source.LayerSettings?.Select(l => new MainLayerSettingsJson(l)).ToArray();
        // ToList copies both watchable collections into new List objects. Later adds or removes on
        // the live preferences therefore do not change this record.
        ColorMappingUserSettings = source.ColorMappingCloudUserSettings.ToList();
        SurfaceSettingsCollection = source.SurfaceSettingsCollection;
        KeepNotificationsOpen = source.KeepNotificationsOpen;
        HideDataSourcesOnStartup = source.HideDataSourcesOnStartup;
        DataSourceModalStarredItems = source.DataSourceModalStarredItems.ToList();
        Theme = source.Theme;
        DisplayMapRulerFrame = source.DisplayMapRulerFrame;
        MapRulerFrameFormatting = source.MapRulerFrameFormatting.ToString();
        // Both map setups are stored by their ToString text. ToNiceObject turns them back with the
        // TryParse extension on the string.
        MapStyle2d = source.MapSetup2d.ToString();
        MapSetupGlobe = source.MapSetupGlobe.ToString();
        // Inverts Retina to match the RetinaOff field.
        RetinaOff = !source.Retina;
        Compression = source.Compression;
        MipMap = source.MipMap;
        InspectorSortTypeIndex = source.InspectorSortTypeIndex;
        ApaPreferences = source.ApaPreferences;
        HighlightFadeMapObjects = source.HighlightFadeMapObjects;
        TargetFrameRate = source.TargetFrameRate;
        RunInBackground = source.RunInBackground;
        MapRulerUnit = source.MapRulerUnit;
        ScreenshotIncludeWatermark = source.ScreenshotIncludeWatermark;
        ScreenshotIncludeRulerFrame = source.ScreenshotIncludeRulerFrame;
        ScreenshotName = source.ScreenshotName;
        ScreenshotExportPath = source.ScreenshotExportPath;
        RulerTheme = source.RulerTheme;
        WellViewPrefs = new WellViewPreferencesJson(source.WellViewPrefs);
        CanvasScale = source.CanvasScale;
        NorthArrowStyle = source.NorthArrowStyle;
        LogoWidgetImage = new ImageJson(source.LogoWidgetImage);
        // The size value is cast to int for storage and cast back to Core.Utils.Size on load. The
        // numeric values must therefore stay stable for stored records to read correctly.
        LogoWidgetSize = (int)source.LogoWidgetSize;
      }

      /// <summary>
      /// Builds the live preferences object from the stored fields. Navigation, UI layout, filter
      /// settings and well view preferences fall back to defaults when absent, while main panel
      /// layout, layer settings and the logo image may come back null.
      /// </summary>
      public IUserPreferences ToNiceObject() {
        var nav = Navigation?.ToNiceObject();
        var ui = UiLayoutSettings?.ToNiceObject();
        // Navigation and UI layout are resolved before the object is built, so a null from either
        // conversion can be replaced by its Default and logged.
        if(nav == null)
        {
          nav = NavigationProperties.Default;
          Debug.Log("Preferences.navigation failed or is null. Setting default");
        }
        if (ui == null)
        {
          ui = Pres.MonoBehaviours.UI.Dockables.UiLayoutSettings.Default;
          Debug.Log("Preferences.uiLayoutSettings failed or is null. Setting default");
        }

        // MapRulerFrameFormatting treats null as "DD" before parsing, so a record without that
        // field loads as CoordinateFormatting.DD. Unreadable text also gets DD through ParseEnum's
        // fallback.
        return new UserPreferencesObject
        {
          Navigation = nav,
          FilterSettings = FilterSettings?.ToNiceObject() ?? default,
          UiLayoutSettings = ui,
          MainPanelsIndividualLayoutSettings = MainPanelsIndividualLayoutSettings?.ToNiceObject(),
          LayerSettings = LayerSettings?.Select(l => l.ToNiceObject()).ToArray(),
          ColorMappingCloudUserSettings = new WatchableList<ColorMappingCloudUserSetting>(ColorMappingUserSettings),
          SurfaceSettingsCollection = SurfaceSettingsCollection,
          KeepNotificationsOpen = KeepNotificationsOpen,
          HideDataSourcesOnStartup = HideDataSourcesOnStartup,
          DataSourceModalStarredItems = new WatchableList<Guid>(DataSourceModalStarredItems),
          Theme = Theme,
          FontSize = FontSize,
          DisplayMapRulerFrame = DisplayMapRulerFrame,
          MapRulerFrameFormatting = (MapRulerFrameFormatting ?? CoordinateFormatting.DD.ToString()).ParseEnum(CoordinateFormatting.DD),
          MapSetup2d = MapStyle2d.TryParse(),
          MapSetupGlobe = MapSetupGlobe.TryParse(),
          Retina = !RetinaOff,
          Compression = Compression,
          MipMap = MipMap,
          InspectorSortTypeIndex = InspectorSortTypeIndex,
          ApaPreferences = ApaPreferences,
          HighlightFadeMapObjects = HighlightFadeMapObjects,
          TargetFrameRate = TargetFrameRate,
          RunInBackground = RunInBackground,
          MapRulerUnit = MapRulerUnit,
          RulerTheme = RulerTheme,
          ScreenshotIncludeWatermark = ScreenshotIncludeWatermark,
          ScreenshotIncludeRulerFrame = ScreenshotIncludeRulerFrame,
          ScreenshotName = ScreenshotName,
          ScreenshotExportPath = ScreenshotExportPath,
          WellViewPrefs = WellViewPrefs?.ToNiceObject() ?? WellViewPreferences.Default,
          CanvasScale = CanvasScale,
          NorthArrowStyle = NorthArrowStyle,
          LogoWidgetImage = LogoWidgetImage?.ToNiceObject(),
          LogoWidgetSize = (Core.Utils.Size)LogoWidgetSize
      };
      }
    }
  }
}
