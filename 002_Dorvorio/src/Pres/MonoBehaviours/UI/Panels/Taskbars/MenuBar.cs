/*
 * Builds the application's top menu bar and runs the bar while the app is open. At Init it creates
 * one dropdown button for each top-level menu, using a fixed description of menus and rows, and
 * drops any row whose platform target does not fit the current build. Each row is an IMenuRow: an
 * action, a toggle bound to a panel or widget's open state, a link, a separator or a submenu. Its
 * callbacks are bound when the menu is built. The bar's Canvas overrides sorting only while a
 * dropdown is open, driven by each button's GroupIsOpen event. Init must run before SetTheme or
 * GetMenuButton, since both read the button list it fills.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.IO.utils;
using Dorvorio.IO.ValueStorage;
using Dorvorio.Pres.MonoBehaviours.Container;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Attributions;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.ChangeLog;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataSources;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.FilterEditor;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Import;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Ownership;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Preferences;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.CustomFilterPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.DataTablePanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.GraphPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Inspector;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.LayerPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.NewsFeedPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.ProspectPlotPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.TagsPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.BelnezaPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.UsersPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets.ColorLegendWidget;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets.HoverInfoWidget;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets.Minimap;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets.PresentationController;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets.ToolsWidget;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Sentry;
using UnityEngine;
using IMenuRow = Dorvorio.Pres.Utils.IMenuRow;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars {

  /// <summary>
  /// Must sit on a GameObject that also carries a Canvas and a RectTransform, because Init and
  /// RectTr fetch both with GetComponent. The main buttons are created as children of that
  /// RectTransform.
  /// </summary>
  public class MenuBar : MonoBehaviour {

    
    /// <summary>
    /// Fetches the component on first access and caches it in _rectTr, so later reads skip
    /// GetComponent. GenerateTaskbar uses it as the parent for each instantiated button.
    /// </summary>
    public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
    
    private RectTransform _rectTr;

    /// <summary>
    /// Prefab cloned once per top-level menu. Each clone receives the menu title and its filtered
    /// rows through Init.
    /// </summary>
    [SerializeField] private MenuBarButtonPrefab _mainOptionPrefab;

    /// <summary>
    /// These sprites are passed into the Views menu rows, so they must be assigned in the inspector
    /// before Init builds the menu.
    /// </summary>
    [Header("Icons")]
    [SerializeField] private Sprite _mapViewIcon;

    [SerializeField] private Sprite _wellViewIcon;
    [SerializeField] private Sprite _prodProfileViewIcon;
    
    private Canvas _canvas;
    /// <summary>
    /// Filled only by GenerateTaskbar, in menu order (File, Edit, Views, Windows, Widgets, Help).
    /// RefreshCanvas, SetTheme and GetMenuButton all read from this list.
    /// </summary>
    private readonly List<MenuBarButtonPrefab> _mainButtons = new List<MenuBarButtonPrefab>();

    /// <summary>
    /// These public titles name four of the top-level menus and are the texts passed to those
    /// buttons' Init. The File and Help titles are inline literals in GetTaskbarMenu.
    /// </summary>
    public const string Edit = "Edit";
    public const string Views = "Views";
    public const string Windows = "Windows";
    public const string Widgets = "Widgets";

    /// <summary>
    /// The order matters here. _canvas must be set before GenerateTaskbar subscribes RefreshCanvas
    /// to each button, because that handler dereferences _canvas. RefreshCanvas then sets the
    /// starting override state from the new buttons. GenerateTaskbar appends to _mainButtons
    /// without clearing it.
    /// </summary>
    public void Init()
    {
      _canvas = GetComponent<Canvas>();
      // In Unity, a nested Canvas's sortingOrder only applies while overrideSorting is true. The
      // order of 2 therefore stays dormant until RefreshCanvas turns the override on.
      _canvas.sortingOrder = 2; // Set sorting to below tooltips in layer UI
      _canvas.overrideSorting = false;
      
      GenerateTaskbar();
      RefreshCanvas();
    }

    /// <summary>
    /// For each menu from GetTaskbarMenu, this instantiates a button, hands it the menu title and
    /// the rows that pass IsPlatformValid, and listens for its open state. A menu whose rows all
    /// fail the filter still gets a button, with an empty row array.
    /// </summary>
    private void GenerateTaskbar()
    {
      // All always passes. DevUatOnly passes only when CurrentBuildType is Development or Beta, so
      // a Release-type build hides it. For any other target, the result is decided by the final
      // equality test with WindowsOnly.
      bool IsPlatformValid(Option option)
      {
        if (option.PlatformTarget == PlatformTarget.All)
          return true;
        if (option.PlatformTarget == PlatformTarget.DevUatOnly &&
            (SceneInitBase.CurrentBuildType == SceneInitBase.BuildType.Development || SceneInitBase.CurrentBuildType == SceneInitBase.BuildType.Beta))
          return true;
        return option.PlatformTarget == PlatformTarget.WindowsOnly;
      }

      foreach (MainOption mainOption in GetTaskbarMenu())
      {
        MenuBarButtonPrefab btn = Instantiate(_mainOptionPrefab, RectTr);

        // Where keeps the declared order of rows, so separators stay between the same items.
        // Select then unwraps each Option into the IMenuRow that the button renders.
        IMenuRow[] options = mainOption.Options.Where(IsPlatformValid).Select(o => o.Content).ToArray();
        btn.Init(mainOption.Text, options);
        
        // Opening or closing any dropdown re-runs RefreshCanvas. This keeps the canvas override in
        // step with whether at least one menu is open.
        btn.GroupIsOpen.OnValueChanged += RefreshCanvas;
        _mainButtons.Add(btn);
      }
    }
    
    /// <summary>
    /// Describes every menu and row. It runs once per Init, so text computed here is fixed at that
    /// moment: the version label, the web app URL with the tenant code, and the clear-settings
    /// note. Method groups such as UiManager.Instance.ToggleFullscreenMode are bound to the
    /// instance that exists at that time.
    /// </summary>
    private MainOption[] GetTaskbarMenu()
    {
      // These four singletons are read once and captured by the row lambdas. A click later acts on
      // these references, not on a fresh Instance lookup.
      WidgetsContainer widgetsContainer = AppManagers.UiManager.Instance.UiContainer.Widgets;
      Modals.ModalsContainer modals = AppManagers.UiManager.Instance.Canvases.MainCanvas.ModalsContainer;
      CameraManager camMan = CameraManager.Instance;
      // The Exit and Clear settings rows both route through this shared warning. Each passes its
      // own confirm action, button labels and message, so the real action runs only from the
      // warning.
      DeleteWarning deleteWarning = AppManagers.UiManager.Instance.Canvases.MainCanvas.DeleteWarning;
      
      // This is the body text of the Clear settings confirmation. It is split with a newline so
      // the message shows on two lines in the warning.
      string clearSettingsNote = "This will close Dorvorio";
      clearSettingsNote += "\nwhen finished";

      // The array order is the left-to-right order of the bar's buttons. Within each MainOption,
      // row order is the top-to-bottom order of that dropdown. Help rows omit target, so they fall
      // back to PlatformTarget.All.
      return new[]
      {
        new MainOption("File",
          new Option(new LabeledAction("Load data", () => modals.Open<LayersModal>()), target: PlatformTarget.All),
          new Option(new LabeledAction("Data sources (old)", () => modals.Open<DataSourcesModal>()), target: PlatformTarget.DevUatOnly),
          new Option(new LabeledAction("Import", () => modals.Open<ImportModal>()), target: PlatformTarget.WindowsOnly),
          new Option(new LabeledAction("Exit Dorvorio", () => deleteWarning.SetWarning(null, PlatformSpecificCodeSwitcher.QuitApplication, "Exit", "No, cancel", "Exit Dorvorio?", 125)), target: PlatformTarget.WindowsOnly)
        ),

        new MainOption(Edit,
          new Option(new LabeledAction("APA applications", () => modals.Open<ApaApplicationModal>()), target: PlatformTarget.All),
          new Option(new LabeledAction("Color editor (beta)", () => modals.Open<ColorDataModal>()), target: PlatformTarget.All),
          new Option(new LabeledAction("Filter editor", () => modals.Open<AdvancedFilterModal>()), target: PlatformTarget.All),
          new Option(new LabeledAction("Ownership editor", () => modals.Open<OwnershipEditorModal>()), target: PlatformTarget.All),
          new Option(new MenuRowSpacing(SpacingType.SeparatorLine), target: PlatformTarget.All),
          new Option(new LabeledAction("Take screenshots", () => AppManagers.UiManager.Instance.TakeScreenshot()), target: PlatformTarget.All),
          new Option(new LabeledAction("Toggle fullscreen", AppManagers.UiManager.Instance.ToggleFullscreenMode), target: PlatformTarget.All),
          new Option(new MenuRowSpacing(SpacingType.SeparatorLine), target: PlatformTarget.All),
          new Option(SubMenu.OptionsPopup("Debug", new LabeledAction("Go to log folder", OpenPlayerLogDirectory), new LabeledAction("Reset UI layout", AppManagers.UiManager.Instance.ResetDockedLayout), new LabeledAction("Toggle map on/off", AppManagers.MapManager.Instance.ToggleMap), new LabeledAction("Clear settings", () => deleteWarning.SetWarning(null, CloudJsonValueStorage.DeleteAllCloudPrefs, "Yes", "No, cancel", clearSettingsNote, 125))), target: PlatformTarget.All),
          new Option(SubMenu.OptionsPopup("Dev Debug", new LabeledAction("Trigger Sentry error", () => SentrySdk.CaptureMessage("Triggered error from Menu bar", SentryLevel.Info)), new LabeledAction("Launch REP with UID", () => CommandLauncher.LaunchExecutable("C://logicomep//REP5//rep5.exe", new System.Guid("eb9f9be9-c920-4c0a-a17f-84f5a896bbf7"), "C://logicomep//REP5//data//demo//alpha.ppr")),new LabeledAction("Launch REP without UID", () => CommandLauncher.LaunchExecutable("C://logicomep//REP5//rep5.exe", System.Guid.Empty, "C://logicomep//REP5//data//demo//alpha.ppr")),new LabeledAction("Invalidate auth token", () => AppManagers.SessionManager.Instance.WebClient.SetAuthToken("fdsfkjsflisj")),new LabeledAction( "Refresh auth token", () => AppManagers.SessionManager.Instance.WebClient.RefreshAuth(success => Debug.Log($"Refresh auth success: {success}")))), target: PlatformTarget.DevUatOnly),
          new Option(new MenuRowSpacing(SpacingType.SeparatorLine), target: PlatformTarget.All),
          new Option(new LabeledAction("Preferences", () => modals.Open<PreferencesModal>()), target: PlatformTarget.All)
        ),
        
        new MainOption(Views,
          new Option(new LabeledAction("Map view", _mapViewIcon, () => camMan.ForceEnterMapView()), target: PlatformTarget.All),
          new Option(new LabeledAction("Portfolio view", _prodProfileViewIcon, PortfolioViewModal.OpenByScenario), target: PlatformTarget.All),
          new Option(new LabeledAction("Well view", _wellViewIcon, () => camMan.ActivateCamera(camMan.WellpathCamera, true)), target: PlatformTarget.All)
          ),

        new MainOption(Windows,
          new Option(new LabeledToggleAction("Inspector", MainPanels.SetOpen<InspectorPanel>, MainPanels.IsOpen<InspectorPanel>), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Layers", MainPanels.SetOpen<LayersPanel>, MainPanels.IsOpen<LayersPanel>), target: PlatformTarget.All),
          new Option(new MenuRowSpacing(SpacingType.SeparatorLine), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Advanced filters", MainPanels.SetOpen<CustomFilterPanel.CustomFilterPanel>, MainPanels.IsOpen<CustomFilterPanel.CustomFilterPanel>), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Quick filters", MainPanels.SetOpen<FilterPanel>, MainPanels.IsOpen<FilterPanel>), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Strat filter", MainPanels.SetOpen<BelnezaPanel.BelnezaPanel>, MainPanels.IsOpen<BelnezaPanel.BelnezaPanel>), target: PlatformTarget.All),
          new Option(new MenuRowSpacing(SpacingType.SeparatorLine), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Prospect plot", MainPanels.SetOpen<ProspectPlotPanel.ProspectPlotPanel>, MainPanels.IsOpen<ProspectPlotPanel.ProspectPlotPanel>), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Zone attributes plot", MainPanels.SetOpen<GraphPanel.GraphPanel>, MainPanels.IsOpen<GraphPanel.GraphPanel>), target: PlatformTarget.All),
          new Option(new MenuRowSpacing(SpacingType.SeparatorLine), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Attribute table", MainPanels.SetOpen<DataTablePanel.DataTablePanel>, MainPanels.IsOpen<DataTablePanel.DataTablePanel>), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("News feed", MainPanels.SetOpen<NewsFeedPanel.NewsFeedPanel>, MainPanels.IsOpen<NewsFeedPanel.NewsFeedPanel>), target: PlatformTarget.DevUatOnly),
          new Option(new LabeledToggleAction("Tags (beta)", MainPanels.SetOpen<TagsPanel.TagsPanel>, MainPanels.IsOpen<TagsPanel.TagsPanel>), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Users", MainPanels.SetOpen<UserPanel>, MainPanels.IsOpen<UserPanel>), target: PlatformTarget.All),
          new Option(SubMenu.OptionsPopup("Close", new LabeledAction("Close all info windows", AppManagers.UiManager.Instance.CloseAllInfoPanels), new LabeledAction("Close all windows", AppManagers.UiManager.Instance.CloseAllPanels)), target: PlatformTarget.All)
        ),
        
        new MainOption(Widgets,
          new Option(new LabeledToggleAction("Presentation player", widgetsContainer.SetOpen<PresentationPlayerWidget>, widgetsContainer.IsOpen<PresentationPlayerWidget>), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Tools", widgetsContainer.SetOpen<ToolsWidget>, widgetsContainer.IsOpen<ToolsWidget>), target: PlatformTarget.All),
          new Option(new MenuRowSpacing(SpacingType.SeparatorLine), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Color legend", widgetsContainer.SetOpen<ColorLegendWidget>, widgetsContainer.IsOpen<ColorLegendWidget>), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Context map", widgetsContainer.SetOpen<MinimapWidget>, widgetsContainer.IsOpen<MinimapWidget>), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Filter info", widgetsContainer.SetOpen<FilterInfoWidget>, widgetsContainer.IsOpen<FilterInfoWidget>), target: PlatformTarget.DevUatOnly),
          new Option(new LabeledToggleAction("Hover info", widgetsContainer.SetOpen<HoverInfoWidget>, widgetsContainer.IsOpen<HoverInfoWidget>), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Map ruler", widgetsContainer.SetOpen<MapRulerWidget>, widgetsContainer.IsOpen<MapRulerWidget>), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("North arrow", widgetsContainer.SetOpen<NorthArrowWidget>, widgetsContainer.IsOpen<NorthArrowWidget>), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Surface legend", widgetsContainer.SetOpen<SurfaceLegendWidget>, widgetsContainer.IsOpen<SurfaceLegendWidget>), target: PlatformTarget.All),
          new Option(new MenuRowSpacing(SpacingType.SeparatorLine), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Logo", widgetsContainer.SetOpen<LogoWidget>, widgetsContainer.IsOpen<LogoWidget>), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Mapbox attribution", widgetsContainer.SetOpen<MapboxAttributionsWidget>,  widgetsContainer.IsOpen<MapboxAttributionsWidget>), target: PlatformTarget.All),
          new Option(new MenuRowSpacing(SpacingType.SeparatorLine), target: PlatformTarget.All),
          new Option(new LabeledToggleAction("Statistics", widgetsContainer.SetOpen<DebugWidget>, widgetsContainer.IsOpen<DebugWidget>), target: PlatformTarget.All)
        ),

        new MainOption("Help",
          new Option(new UrlAction("Contact support", DorvorioConstants.DorvorioCustomerCenterUrl)),
          new Option(new UrlAction("Documentation", DorvorioConstants.DorvorioDocumentationUrl)),
          new Option(new UrlAction("Terms of service", DorvorioConstants.DorvorioTermsOfService)),
          new Option(new UrlAction("Privacy Policy", DorvorioConstants.DorvorioPrivacyPolicy)),
          new Option(new MenuRowSpacing(SpacingType.SeparatorLine)),
          new Option(new UrlAction("product.example", DorvorioConstants.DorvorioCommercialWebsiteUrl)),
          new Option(new UrlAction("Dorvorio Energy web application", GetWebAppUrl())),
          new Option(new MenuRowSpacing(SpacingType.SeparatorLine)),
          new Option(new LabeledAction("Attributions", () => modals.Open<AttributionsModal>())),
          new Option(new MenuRowSpacing(SpacingType.SeparatorLine)),
          new Option(new MenuRowText("Current version " + GetVersionText(), MenuRowTextType.Header)),
          new Option(new LabeledAction("What's new", () => modals.Open<WhatsNewModal>())),
          new Option(new LabeledToggleAction("Check for updates", widgetsContainer.SetOpen<UpdaterWidget>, widgetsContainer.IsOpen<UpdaterWidget>), target: PlatformTarget.DevUatOnly)
        )
      };
    }

    /// <summary>
    /// One top-level menu: the title shown on its button and its rows before platform filtering.
    /// The params constructor lets GetTaskbarMenu list rows inline.
    /// </summary>
    private class MainOption
    {
      public readonly string Text;
      public readonly Option[] Options;

      public MainOption(string text, params Option[] options)
      {
        Text = text;
        Options = options;
      }
    }

    /// <summary>
    /// Pairs a row with the build condition that IsPlatformValid checks. The target defaults to
    /// All, so rows with no target argument are always kept.
    /// </summary>
    private class Option
    {
      public readonly IMenuRow Content;
      public readonly PlatformTarget PlatformTarget;

      public Option(IMenuRow content, PlatformTarget target = PlatformTarget.All)
      {
        Content = content;
        PlatformTarget = target;
      }
    }

    /// <summary>
    /// Backs the Debug row "Go to log folder". It hands Unity's persistentDataPath to
    /// Application.OpenURL, which opens that folder in the system's file browser.
    /// </summary>
    private void OpenPlayerLogDirectory()
    {
      Application.OpenURL(Application.persistentDataPath);
    }

    private string GetWebAppUrl()
    {
      return SceneInitBase.CurrentBuildType == SceneInitBase.BuildType.Development ?
        DorvorioConstants.DorvorioDevWebAppUrl :
        "https://" + AppManagers.SessionManager.Instance.CurrentUserTenantCode + ".app.product.example";
    }
    
    /// <summary>
    /// Forwards the style to each top-level button, and each button styles itself. Buttons are only
    /// present after Init, so a call before Init styles nothing.
    /// </summary>
    public void SetTheme(IUiStyle style)
    {
      foreach (MenuBarButtonPrefab option in _mainButtons)
        option.SetTheme(style);
    }
    
    /// <summary>
    /// The override turns on while any main button's GroupIsOpen value is true, which lifts the bar
    /// to sorting order 2 above sibling UI so the open dropdown is not hidden. It turns off again
    /// once every dropdown is closed. Both Init and every GroupIsOpen change call this.
    /// </summary>
    private void RefreshCanvas() {
      _canvas.overrideSorting = _mainButtons.HasAny(ui => ui.GroupIsOpen.Value);
    }

    /// <summary>
    /// Returns the RectTransform of the first main button whose GameObject name equals optionName,
    /// using the RectTr extension. The match is by GameObject name, so it depends on how each
    /// button's Init names its object.
    /// </summary>
    public RectTransform GetMenuButton(string optionName) =>
      _mainButtons.FirstOrDefault(ui => ui.gameObject.name == optionName).RectTr();

    /// <summary>
    /// Appends a build label to Unity's Application.version. For version "1.4.0", a Beta build
    /// gives "v.1.4.0 (beta)", a Development build gives "v.1.4.0 (development)", and any other
    /// build type gives "v.1.4.0 " with a trailing space. The Help menu shows the result in its
    /// version header row.
    /// </summary>
    private static string GetVersionText()
    {
      string versionLabel = string.Empty;
      if( SceneInitBase.CurrentBuildType == SceneInitBase.BuildType.Development)
        versionLabel = "(development)";
      if( SceneInitBase.CurrentBuildType == SceneInitBase.BuildType.Beta)
        versionLabel = "(beta)";
      
      return "v." + Application.version + " " + versionLabel;
    }
  }
}
