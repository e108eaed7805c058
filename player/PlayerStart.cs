using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dorvorio.Player
{
    /// <summary>
    /// The host's part of a start, which Unity does for a built game: builds the main scene's objects in code,
    /// starts them through the engine's frame loop, signs in through the login panel and lets MainSceneInit run.
    /// The program's startup classes are reached by name, as the scene file names them.
    /// </summary>
    public static class PlayerStart
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Assembly Program = typeof(DorvorioConstants).Assembly;

        /// <summary>Components the prefabs carry without a field for them (the code looks them up with GetComponent).</summary>
        private static readonly Dictionary<string, Type[]> ExtraComponents = new Dictionary<string, Type[]>
        {
            ["LoadingScreenCanvas"] = new[] { typeof(CanvasScaler) },
            ["MainCanvas"] = new[] { typeof(CanvasScaler) },
            ["SendPasswordRequestUi1"] = new[] { T("Dorvorio.Pres.MonoBehaviours.UI.Components.SelectableTabber") },
            ["WellpathNavigationHandler._cursorIndicator"] = new[] { typeof(MeshFilter), typeof(MeshRenderer) },
            ["WellpathNavigationHandler._flatOnIndicator"] = new[] { typeof(MeshFilter), typeof(MeshRenderer) },
            ["WellpathTaskbar._colorWellpthToggle"] = new[] { T("Dorvorio.Pres.MonoBehaviours.UI.Utility.ToggleButtonSpriteSwap") },
            ["WellpathTaskbar._labelWellpathColorsToggle"] = new[] { T("Dorvorio.Pres.MonoBehaviours.UI.Utility.ToggleButtonSpriteSwap") },
            ["WellpathTaskbar._cuttingsPhotoToggle"] = new[] { T("Dorvorio.Pres.MonoBehaviours.UI.Utility.ToggleButtonSpriteSwap") },
            ["WellpathTaskbar"] = new[] { typeof(Image) },
            ["TableView"] = new[] { typeof(ScrollRect) },
            // The colour editor's legend items fade by their canvas group (ColorDataModal.SetLegendItemInteraction).
            ["ColorLegendItem"] = new[] { typeof(CanvasGroup) },
            // A list input's pooled items switch their own size fitter (ListSelectionInput.GetAndInitUiItem).
            ["ListSelectionInput._itemPrefab"] = new[] { typeof(ContentSizeFitter) },
            ["ProgressBar"] = new[] { T("Michsky.UI.ModernUIPack.UIManagerProgressBar, ModernUIPack") },
            // A map label lets the pointer through to the map (NonUiElement): its parts and the tool controls the code puts under it take no raycasts.
            ["ObjectLabel"] = new[] { typeof(CanvasGroup) },
            // A bare rect of a prefab is mostly a panel or a bar with its Image; Unity's UI menu gives these controls an Image as their background.
            ["RectTransform"] = new[] { typeof(Image) },
            ["Button"] = new[] { typeof(Image) },
            ["TMP_Dropdown"] = new[] { typeof(Image) },
            ["Toggle"] = new[] { typeof(Image) },
            ["Dropdown"] = new[] { typeof(Image) },
            ["Scrollbar"] = new[] { typeof(Image) },
            ["TMP_InputField"] = new[] { typeof(Image) },
        };

        /// <summary>Children that Unity's UI menu gives a control (by its names) and that the code finds with GetComponentInChildren.</summary>
        private static readonly Dictionary<string, (string, Type[])[]> ExtraChildren = new Dictionary<string, (string, Type[])[]>
        {
            ["Button"] = new[] { ("Text (TMP)", new[] { typeof(TMPro.TextMeshProUGUI) }) },
            // The hidden-text overlay sits in a holder that MainCanvas switches off (its parent).
            ["MainCanvas"] = new[] { ("HiddenTextOverlayHolder", new[] { typeof(Image) }), ("HiddenTextOverlayHolder/HiddenTextOverlay", new[] { typeof(TMPro.TextMeshProUGUI) }) },
            ["ModalsContainer"] = new[] { ("Header", new[] { typeof(Image) }), ("Header/ModalLabel", new[] { typeof(TMPro.TextMeshProUGUI) }) },
            ["LayerController._popupButtonIcon"] = new[] { ("Dot", new[] { typeof(Image) }), ("Icon", new[] { typeof(Image) }) },
            ["LayerSettingsPopup"] = new[] { "Label", "Layer" }.SelectMany(n => new[]
            {
                ($"{n}Range/{n}RangeSlider", new[] { T("Dorvorio.Pres.MonoBehaviours.UI.Utility.RangeSlider") }),
                ($"{n}Range/Min", new[] { typeof(Image) }), ($"{n}Range/Max", new[] { typeof(Image) }),
            }).ToArray(),
            // An icon button: its icon first (WellZoneToggleGroup.SetTheme colours child 0's image of each button of a toggle).
            ["LabeledWellboreToggle.DeleteButton"] = new[] { ("Icon", new[] { typeof(Image) }) },
            ["SearchableDropdown"] = new[] { ("Background", new[] { typeof(Image) }) },
            // The top search's geocoder listens to the search field it sits in.
            ["TopBarSearch._inputField"] = new[] { ("ForwardGeocoder", new[] { typeof(Mapbox.Examples.ForwardGeocodeUserInput) }) },
            ["Scrollbar"] = new[] { ("Sliding Area/Handle", new[] { typeof(Image) }) },
            // The project's scroll contents carry their layout group.
            ["ScrollRect"] = new[]
            {
                ("Viewport", new[] { typeof(Image), typeof(Mask) }), ("Viewport/Content", new[] { typeof(VerticalLayoutGroup) }),
                ("Scrollbar Horizontal", new[] { typeof(Image), typeof(Scrollbar) }), ("Scrollbar Vertical", new[] { typeof(Image), typeof(Scrollbar) }),
            },
            ["Slider"] = new[] { ("Background", new[] { typeof(Image) }), ("Fill Area/Fill", new[] { typeof(Image) }), ("Handle Slide Area/Handle", new[] { typeof(Image) }) },
            ["Toggle"] = new[] { ("Background", new[] { typeof(Image) }), ("Background/Checkmark", new[] { typeof(Image) }), ("Label", new[] { typeof(TMPro.TextMeshProUGUI) }) },
            // The dropdown as the project's prefabs lay it out: a template whose second child holds the item, whose second child is its label.
            ["TMP_Dropdown"] = new[]
            {
                ("Label", new[] { typeof(TMPro.TextMeshProUGUI) }), ("Arrow", new[] { typeof(Image) }), ("Template", new[] { typeof(Image), typeof(ScrollRect) }),
                ("Template/Scrollbar Vertical", new[] { typeof(Image), typeof(Scrollbar) }), ("Template/Viewport/Content/Item", new[] { typeof(Toggle) }),
                ("Template/Viewport/Content/Item/Item Background", new[] { typeof(Image) }), ("Template/Viewport/Content/Item/Item Label", new[] { typeof(TMPro.TextMeshProUGUI) }),
            },
            ["Dropdown"] = new[]
            {
                ("Label", new[] { typeof(Text) }), ("Arrow", new[] { typeof(Image) }), ("Template", new[] { typeof(Image), typeof(ScrollRect) }),
                ("Template/Scrollbar Vertical", new[] { typeof(Image), typeof(Scrollbar) }), ("Template/Viewport/Content/Item", new[] { typeof(Toggle) }),
                ("Template/Viewport/Content/Item/Item Background", new[] { typeof(Image) }), ("Template/Viewport/Content/Item/Item Label", new[] { typeof(Text) }),
            },
            ["TMP_InputField"] = new[]
            {
                ("Text Area", new[] { typeof(RectMask2D) }), ("Text Area/Placeholder", new[] { typeof(TMPro.TextMeshProUGUI) }), ("Text Area/Text", new[] { typeof(TMPro.TextMeshProUGUI) }),
            },
            ["InputField"] = new[] { ("Placeholder", new[] { typeof(Text) }), ("Text", new[] { typeof(Text) }) },
            // The prospect plot's attribute slots, one per name BaseInit2 lists (four resource totals, eight resources, eight probabilities).
            ["ProspectPlotSelectionInput._resourcesTotalsLayout"] = Slots(4),
            ["ProspectPlotSelectionInput._resourcesLayout"] = Slots(8),
            ["ProspectPlotSelectionInput._probabilityLayout"] = Slots(8),
        };

        /// <summary>What Unity's UI menu wires into the fields of the controls it makes: a child by its path ("." the control's own object).</summary>
        private static readonly Dictionary<string, string> MenuFields = new Dictionary<string, string>
        {
            ["Selectable.m_TargetGraphic"] = ".",
            ["Toggle.m_TargetGraphic"] = "Background",
            ["Toggle.graphic"] = "Background/Checkmark",
            ["Slider.m_TargetGraphic"] = "Handle Slide Area/Handle",
            ["Slider.m_FillRect"] = "Fill Area/Fill",
            ["Slider.m_HandleRect"] = "Handle Slide Area/Handle",
            ["Scrollbar.m_TargetGraphic"] = "Sliding Area/Handle",
            ["Scrollbar.m_HandleRect"] = "Sliding Area/Handle",
            ["ScrollRect.m_Viewport"] = "Viewport",
            ["ScrollRect.m_Content"] = "Viewport/Content",
            ["ScrollRect.m_HorizontalScrollbar"] = "Scrollbar Horizontal",
            ["ScrollRect.m_VerticalScrollbar"] = "Scrollbar Vertical",
            ["TMP_Dropdown.m_Template"] = "Template",
            ["TMP_Dropdown.m_CaptionText"] = "Label",
            ["TMP_Dropdown.m_ItemText"] = "Template/Viewport/Content/Item/Item Label",
            ["Dropdown.m_Template"] = "Template",
            ["Dropdown.m_CaptionText"] = "Label",
            ["Dropdown.m_ItemText"] = "Template/Viewport/Content/Item/Item Label",
            ["TMP_InputField.m_TextViewport"] = "Text Area",
            ["TMP_InputField.m_TextComponent"] = "Text Area/Text",
            ["TMP_InputField.m_Placeholder"] = "Text Area/Placeholder",
            ["InputField.m_TextComponent"] = "Text",
            ["InputField.m_Placeholder"] = "Placeholder",
            // The colour editor's attribute button is a button whose label (its first child, as the hierarchy reads it) is the attribute's.
            ["AttributeItemButton.AttributeLabel"] = "Text (TMP)",
        };

        /// <summary>Fields that hold a prefab (the code instantiates them) without "prefab" in their name.</summary>
        private static readonly string[] PrefabFields = { "WellpathViewHandler._pathLabel" };

        /// <summary>Arrays whose elements the code reads by an enum or in step with another array, with the length their prefab gives them.</summary>
        private static readonly Dictionary<string, int> ArrayLengths = new Dictionary<string, int>
        {
            ["RadioButtonGroup._buttons"] = 3,
            // One theme button per theme of MainSceneInit (dark and light).
            ["MainTaskbar._themeRadioButtons._buttons"] = 2,
            ["MoleculesSelectionInput._fixedInputLayout"] = (Get(T("Dorvorio.Models.WellLogs.CuttingsXrfLog"), "AvailableMolecules") as Array)?.Length ?? 0,
            ["PorPermSelectionInput._fixedLayout"] = (Get(T("Dorvorio.Pres.MapObjects.WellboreData.PorPermLibrary"), "All") as Array)?.Length ?? 0,
            ["SlideImageFitSelection._fixedLayout"] = Enum.GetValues(T("Dorvorio.Pres.MonoBehaviours.UI.Modals.ImageFitSetting")).Length,
            ["PortfolioViewModal._stackByButtons"] = Enum.GetValues(T("Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.DataStackingType")).Length,
            // One size button per Size (small, medium, large), the radio group's value being the size.
            ["LayerSettingsPopup._labelSizeButtons"] = Enum.GetValues(T("Dorvorio.Core.Utils.Size")).Length,
            ["LayerSettingsPopup._pointSizeButtons"] = Enum.GetValues(T("Dorvorio.Core.Utils.Size")).Length,
            ["BelnezaPanelContent._labelSizeButtons"] = Enum.GetValues(T("Dorvorio.Core.Utils.Size")).Length,
            // A chart's two threshold lines, top and base of the reservoir (ChartComponent.InitializeThresholdLines).
            ["E2ChartThresholdLines.thresholdInfo"] = 2,
            // The north arrow's model: its up and down halves.
            ["Renderer.m_Materials"] = 2,
            // A welltop input's columns and their labels, one per welltop level (WelltopInput.Init reads both by a level's position).
            ["WelltopInput._labels"] = Enum.GetValues(T("Dorvorio.Pres.MapObjects.WellboreData.Welltops+WelltopLevel")).Length,
            ["WelltopInput._layoutScrollRects"] = Enum.GetValues(T("Dorvorio.Pres.MapObjects.WellboreData.Welltops+WelltopLevel")).Length,
        };

        /// <summary>Arrays and lists whose elements the code finds by name.</summary>
        private static readonly Dictionary<string, string[]> ArrayNames = new Dictionary<string, string[]>
        {
            ["GraphPanelContent.MenusText"] = new[] { "Zones", "MapObjectType" },
            // The colour editor's tabs: library, attribute mapping, mapping layers.
            ["ColorEditorModalContent.TabButton"] = new[] { "Case1TabButton", "Case2TabButton", "Case3TabButton" },
        };

        /// <summary>
        /// Plain values the inspector sets in a field's part: the ratio categories of the element ratio input, one of each; the surface
        /// settings' interval dropdown with its band counts (the code reads the selected option before it rebuilds them); by
        /// "Control.field", what Unity's UI menu sets in the library controls it makes; and, by "Class.Component.field", what a prefab
        /// sets in a component that ExtraComponents gives it (a map label's canvas group, which blocks no raycasts).
        /// </summary>
        private static readonly Dictionary<string, object> Values = new[] { ("_sand", "Sand"), ("_shaleCarb", "ShaleCarbonate"), ("_bioProd", "BiogenicProd"),
            ("_orgPres", "OrganicPres"), ("_provDepos", "ProvDeposit"), ("_none", "NotSet") }
            .ToDictionary(c => "ElementRatioSelectionInput." + c.Item1 + ".RatioCategory", c => Enum.Parse(T("Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements.RatioCategory"), c.Item2))
            .Append(new KeyValuePair<string, object>("SurfaceSettingsPopup._labeledDropDownDepthInterval.DropdownTmp.options",
                Enum.GetNames(T("Dorvorio.Surfaces.SurfaceObject2D+ColorsRange")).Select(n => new TMPro.TMP_Dropdown.OptionData(n.TrimStart('_'))).ToList()))
            // A map label's canvas group lets the pointer through to the map.
            .Append(new KeyValuePair<string, object>("ObjectLabel.CanvasGroup.m_BlocksRaycasts", false))
            // A dropdown made from Unity's UI menu carries the menu's three options, the first selected.
            .Append(new KeyValuePair<string, object>("TMP_Dropdown.m_Options", (Func<object>)(() => new TMPro.TMP_Dropdown.OptionDataList
                { options = new[] { "Option A", "Option B", "Option C" }.Select(o => new TMPro.TMP_Dropdown.OptionData(o)).ToList() })))
            .Append(new KeyValuePair<string, object>("Dropdown.m_Options", (Func<object>)(() => new Dropdown.OptionDataList
                { options = new[] { "Option A", "Option B", "Option C" }.Select(o => new Dropdown.OptionData(o)).ToList() })))
            .ToDictionary(v => v.Key, v => v.Value);

        /// <summary>
        /// Objects that the prefab lays out in one holder, which the code switches on and off by their parent: the new graph's
        /// axis buttons (their labels read while the holder is on for prospects) and its axis dropdowns.
        /// </summary>
        private static readonly Dictionary<string, string> Holders = new Dictionary<string, string>
        {
            ["CreateNewGraph._xMultipleAttributesButton"] = "AxisButtons",
            ["CreateNewGraph._yMultipleAttributesButton"] = "AxisButtons",
            ["CreateNewGraph._xAttributeBarDropdown"] = "AxisDropdowns",
            ["CreateNewGraph._yAttributeBarDropdown"] = "AxisDropdowns",
        };

        /// <summary>Scene objects that the code finds with FindObjectOfType, with no field holding them.</summary>
        private static readonly string[] SceneObjects = { "Dorvorio.Pres.MonoBehaviours.UI.Widgets.NorthArrowPrefab", "Dorvorio.Pres.Utils.BrowserBridge" };

        /// <summary>Children of a layout that each hold an IconTextItem, as many as given.</summary>
        private static (string, Type[])[] Slots(int count) =>
            Enumerable.Range(0, count).Select(i => ($"Item {i}", new[] { T("Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput.IconTextItem") })).ToArray();

        /// <summary>Errors and exceptions logged since Run started.</summary>
        public static int Errors { get; private set; }

        /// <summary>The scene's MainSceneInit, once built.</summary>
        public static MonoBehaviour SceneInit { get; private set; }

        /// <summary>A type of the program (or, with an assembly name, of another assembly) by its full name; null when not compiled.</summary>
        public static Type T(string name) => name.Contains(',') ? Type.GetType(name) : Program.GetType(name);

        /// <summary>Whether SceneInitBase.InitializationFinished is set.</summary>
        public static bool InitializationFinished => Get(T("Dorvorio.Startup.SceneInitBase"), "InitializationFinished") as bool? == true;

        /// <summary>A builder of the program's objects with this start's lists (what the scene's prefabs hold beyond their fields).</summary>
        public static SceneBuilder NewBuilder() => new SceneBuilder(new[] { Program }, ExtraComponents.Where(e => e.Value.All(t => t != null)).ToDictionary(e => e.Key, e => e.Value),
            ExtraChildren, PrefabFields, ArrayLengths, MenuFields, Values, ArrayNames, Holders);

        /// <summary>Points the program at the API, sets the data folder and builds the scene.</summary>
        public static void BuildScene(string apiBaseUrl, string dataFolder)
        {
            var url = apiBaseUrl.TrimEnd('/') + "/";
            DorvorioConstants.DevBaseUrl = DorvorioConstants.BetaBaseUrl = DorvorioConstants.ProdBaseUrl = url;
            Azure.StorageServices.StorageServiceClient.BlobEndpointFormat = url + "blob/{0}/"; // the updater's storage account, served by the stand-in
            Application.persistentDataPath = dataFolder;
            var builder = NewBuilder();

            var managers = new GameObject("Managers");
            builder.AddToScene("ScreenshotManager", false, null, typeof(AlmostEngine.Screenshot.ScreenshotManager)).transform.SetParent(managers.transform);
            builder.AddToScene("EventSystem", false, null, T("UnityEngine.EventSystems.EventSystem, UnityEngine.UI"));
            builder.AddToScene("TextSizeMeasurer", false, null, typeof(RectTransform), T("Dorvorio.Pres.MonoBehaviours.UI.Utility.TextSizeMeasurer"));
            builder.AddToScene("PrefabContainer", true, null, T("Dorvorio.Pres.MonoBehaviours.Container.PrefabContainer"));
            // The map camera: orthographic, under the tilt pivot, above the map plane (y 0) looking straight down; the handler
            // moves the root over the map and sets the orthographic size from the zoom.
            var map = builder.AddToScene("MapNavigation", false, go =>
            {
                var tilt = (Transform)Get(go.GetComponent(T("Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers.MapNavigationHandler")), "_cameraTilt");
                var camera = go.GetComponentInChildren<Camera>(true);
                camera.transform.SetParent(tilt, false);
                camera.transform.localPosition = new Vector3(0f, 1000f, 0f);
                camera.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                camera.orthographic = true;
                camera.farClipPlane = 5000f;
            }, T("Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers.MapNavigationHandler"));
            builder.AddToScene("WellpathNavigation", false, null, T("Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers.WellpathNavigationHandler"),
                T("Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.WellpathViewHandler"));
            foreach (var camera in map?.GetComponentsInChildren<Camera>(true) ?? Array.Empty<Camera>())
            {
                camera.gameObject.tag = "MainCamera";
            }

            builder.AddToScene("UpdaterController", false, go =>
            {
                var config = Get(go.GetComponent(T("Dorvorio.Updater.Scripts.Core.UpdaterController")), "ConfigFile");
                Set(config, "BaseUrl", url.TrimEnd('/'));
                Set(config, "ContainerDev", string.Empty);
                // A storage account and its shared key (base64), as the updater's config asset holds them.
                Set(config, "StorageAccount", "dorvorioupdates");
                Set(config, "AccessKey", Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("dorvorio-updater-shared-key-0001")));
            }, T("Dorvorio.Updater.Scripts.Core.UpdaterController"));

            foreach (var name in SceneObjects)
            {
                builder.AddToScene(name.Substring(name.LastIndexOf('.') + 1), false, null, T(name));
            }

            Resources.Register("Fonts/OpenSans-Regular", new Font("OpenSans-Regular"));
            Resources.Register("Textures/RainbowGradient", new Texture2D(256, 1) { name = "RainbowGradient" });
            Resources.Register("Textures/GrayscaleGradient", new Texture2D(256, 1) { name = "GrayscaleGradient" });

            Subscribe(T("Dorvorio.Startup.SceneInitBase"), "OnStepStarted", new Action<string, float>((text, progress) => Console.WriteLine($"[player] step {progress:0.00}: {text}")));
            Subscribe(T("Dorvorio.Startup.SceneInitBase"), "OnInitializationFinished", new Action(() => Console.WriteLine("[player] initialization finished")));
            // Two themes, dark and light (MainTaskbar's theme buttons pick them by index).
            SceneInit = builder.AddToScene("MainSceneInit", false, go =>
            {
                var init = go.GetComponent(T("Dorvorio.Startup.MainSceneInit"));
                var dark = ((Array)Get(init, "_themes")).GetValue(0) as ScriptableObject;
                var light = Object.Instantiate(dark);
                dark.name = "Dark";
                light.name = "Light";
                foreach (var (field, color) in new[]
                {
                    ("UiDark", new Color32(0xE4, 0xE7, 0xEB, 0xFF)), ("UiMediumDark", new Color32(0xEC, 0xEE, 0xF1, 0xFF)), ("UiMedium", new Color32(0xF4, 0xF5, 0xF7, 0xFF)),
                    ("UiLight", new Color32(0xFF, 0xFF, 0xFF, 0xFF)), ("Button", new Color32(0xDD, 0xE1, 0xE6, 0xFF)), ("IconColor", new Color32(0x3A, 0x40, 0x48, 0xFF)),
                    ("UiMainFontColor", new Color32(0x1E, 0x22, 0x28, 0xFF)), ("UiSecondaryFontColor", new Color32(0x5F, 0x67, 0x72, 0xFF)),
                    ("UiBorderColor", new Color32(0xC4, 0xC9, 0xD0, 0xFF)), ("WidgetBackgroundColor", new Color32(0xF4, 0xF5, 0xF7, 0xE6)),
                })
                {
                    Set(light, field, (Color)color);
                }

                var themes = Array.CreateInstance(dark.GetType(), 2);
                themes.SetValue(dark, 0);
                themes.SetValue(light, 1);
                Set(init, "_themes", themes);
            }, T("Dorvorio.Startup.MainSceneInit"))?.GetComponent<MonoBehaviour>();
            builder.ActivateScene();
            Console.WriteLine("[player] scene built: " + string.Join(", ", Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null).Select(g => g.name)));
        }

        /// <summary>
        /// Starts the frame loop, plays the user's part of the sign-in (e-mail, tenant, password through the login
        /// panel's handlers) and runs frames until the startup finishes or the time is up; true when it finished.
        /// </summary>
        public static bool Run(string email, string password, float seconds)
        {
            PlayerLoop.Start();
            Application.logMessageReceived += (text, trace, type) => Errors += type == LogType.Error || type == LogType.Exception ? 1 : 0;
            var end = Time.realtimeSinceStartup + seconds;
            float Left() => Math.Max(0f, end - Time.realtimeSinceStartup);

            var panelType = T("Dorvorio.Pres.MonoBehaviours.UI.Panels.LoadingScreen.LogInPanelUi");
            MonoBehaviour panel = null;
            if (panelType != null && PlayerLoop.RunUntil(() => (panel = Object.FindObjectOfType(panelType) as MonoBehaviour) != null && Get(panel, "_loadingCanvas") != null, Left()))
            {
                var state = new Func<string>(() => Get(panel, "_loginState")?.ToString());
                Console.WriteLine("[player] sign-in: e-mail " + email);
                SetText(Get(panel, "_emailInputField"), email);
                if (state() == "Idle")
                {
                    Click(Get(panel, "_continueFromEmailButton"));
                }

                PlayerLoop.RunUntil(() => state() != "Idle" || ErrorText(panel) != string.Empty, Left());
                // A saved tenant is picked by the panel itself in the next frame.
                PlayerLoop.Step(2);
                var session = Get(T("Dorvorio.Core.Managers.AppManagers.SessionManager"), "Instance");
                var tenant = (Get(session, "EligibleTenants") as IEnumerable)?.Cast<object>().FirstOrDefault();
                if (state() == "EmailValid" && tenant != null)
                {
                    Console.WriteLine("[player] sign-in: tenant " + Get(tenant, "tenancyName"));
                    var list = Array.CreateInstance(tenant.GetType(), 1);
                    list.SetValue(tenant, 0);
                    Call(panel, "TenantSelectionChanged", list);
                }

                PlayerLoop.RunUntil(() => state() == "TenantValid" || ErrorText(panel) != string.Empty, Left());
                Console.WriteLine("[player] sign-in: password");
                SetText(Get(panel, "_passwordInputField"), password);
                Click(Get(panel, "_signInButton"));
                PlayerLoop.RunUntil(() => !panel || !panel.gameObject.activeInHierarchy || ErrorText(panel) != string.Empty, Left());
                if (panel && ErrorText(panel) != string.Empty)
                {
                    Console.WriteLine("[player] sign-in error: " + ErrorText(panel));
                }
            }
            else
            {
                Console.WriteLine("[player] no login panel came up");
            }

            var finished = PlayerLoop.RunUntil(() => InitializationFinished, Left());
            PlayerLoop.Step(10);
            Report();
            return finished;
        }

        /// <summary>Prints the data sources with their layers, and the map layers with their map objects.</summary>
        public static void Report()
        {
            var dataManager = Get(T("Dorvorio.Core.Managers.AppManagers.DataManager"), "Instance");
            foreach (var source in (Get(dataManager, "DataSources") as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                Console.WriteLine("[player] data source " + Get(source, "Name") + ": " + string.Join(", ",
                    ((Get(source, "SubLayers") as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>()).Select(l => $"{Get(l, "Name")} {Get(Get(l, "State"), "Value")}")));
            }

            var layerManager = Get(T("Dorvorio.Core.Managers.AppManagers.LayerManager"), "Instance");
            foreach (var layer in (Get(layerManager, "SubLayers") as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                var count = (Get(layer, "MapObjects") as IEnumerable)?.Cast<object>().Count();
                Console.WriteLine($"[player] map layer {Get(layer, "Name")}: {count?.ToString() ?? "no"} map objects");
            }

            Console.WriteLine($"[player] initialization finished: {InitializationFinished}, {Errors} errors logged");
        }

        private static string ErrorText(object panel) => Get(Get(panel, "_errorText"), "text") as string ?? string.Empty;

        private static void SetText(object inputField, string text) => Set(inputField, "text", text);

        private static void Click(object button) => Call(Get(button, "onClick"), "Invoke");

        /// <summary>A field or property (static when target is a Type), from the class or its bases.</summary>
        public static object Get(object target, string name)
        {
            if (target == null) return null;
            var type = target as Type ?? target.GetType();
            var instance = target is Type ? null : target;
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, All | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p.GetValue(instance);
                var f = t.GetField(name, All | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(instance);
            }

            return null;
        }

        private static void Set(object target, string name, object value)
        {
            for (var t = target?.GetType(); t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, All | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite)
                {
                    p.SetValue(target, value);
                    return;
                }

                var f = t.GetField(name, All | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
        }

        private static void Call(object target, string name, params object[] args)
        {
            var method = target?.GetType().GetMethods(All).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
            method?.Invoke(target, args);
        }

        private static void Subscribe(Type type, string eventName, Delegate handler) => type?.GetEvent(eventName, All)?.AddEventHandler(null, handler);
    }
}
