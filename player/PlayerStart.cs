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
            ["LogInPanelUi"] = new[] { T("Dorvorio.Pres.MonoBehaviours.UI.Components.SelectableTabber") },
            ["SendPasswordRequestUi1"] = new[] { T("Dorvorio.Pres.MonoBehaviours.UI.Components.SelectableTabber") },
            ["LoadingSettingsUi1.SettingsTransformBg"] = new[] { typeof(Image) },
            ["MainCanvas.GraphTooltip"] = new[] { typeof(Image) },
            ["WellpathNavigationHandler._cursorIndicator"] = new[] { typeof(MeshFilter), typeof(MeshRenderer) },
            ["WellpathNavigationHandler._flatOnIndicator"] = new[] { typeof(MeshFilter), typeof(MeshRenderer) },
            ["WellpathTaskbar._colorWellpthToggle"] = new[] { T("Dorvorio.Pres.MonoBehaviours.UI.Utility.ToggleButtonSpriteSwap") },
            ["WellpathTaskbar._labelWellpathColorsToggle"] = new[] { T("Dorvorio.Pres.MonoBehaviours.UI.Utility.ToggleButtonSpriteSwap") },
            ["WellpathTaskbar._cuttingsPhotoToggle"] = new[] { T("Dorvorio.Pres.MonoBehaviours.UI.Utility.ToggleButtonSpriteSwap") },
            ["WellpathTaskbar"] = new[] { typeof(Image) },
            ["TableView"] = new[] { typeof(ScrollRect) },
            ["ProgressBar"] = new[] { T("Michsky.UI.ModernUIPack.UIManagerProgressBar, ModernUIPack") },
            ["ScrollRect.m_Content"] = new[] { typeof(VerticalLayoutGroup) },
            ["WellpathLabel"] = new[] { T("Dorvorio.Pres.MonoBehaviours.UI.Components.FadeableElement") },
            // A bare rect of a prefab is mostly a panel or a bar with its Image; Unity's UI menu gives these controls an Image as their background.
            ["RectTransform"] = new[] { typeof(Image) },
            ["Button"] = new[] { typeof(Image) },
            ["TMP_Dropdown"] = new[] { typeof(Image) },
            ["Toggle"] = new[] { typeof(Image) },
            ["Dropdown"] = new[] { typeof(Image) },
            ["Scrollbar"] = new[] { typeof(Image) },
            ["TMP_InputField"] = new[] { typeof(Image) },
        };

        /// <summary>Children that Unity's UI menu gives a control and that the code finds with GetComponentInChildren.</summary>
        private static readonly Dictionary<string, (string, Type[])[]> ExtraChildren = new Dictionary<string, (string, Type[])[]>
        {
            ["Button"] = new[] { ("Text (TMP)", new[] { typeof(TMPro.TextMeshProUGUI) }) },
            // The hidden-text overlay sits in a holder that MainCanvas switches off (its parent).
            ["MainCanvas"] = new[] { ("HiddenTextOverlayHolder", new[] { typeof(Image) }), ("HiddenTextOverlayHolder/HiddenTextOverlay", new[] { typeof(TMPro.TextMeshProUGUI) }) },
            ["ModalsContainer"] = new[] { ("Header", new[] { typeof(Image) }), ("Header/ModalLabel", new[] { typeof(TMPro.TextMeshProUGUI) }) },
            // A layer row's colour preview shows the first and last colour of its section in two swatches.
            ["LayerController._colorPreviewContainer"] = new[] { ("First", new[] { typeof(Image) }), ("Last", new[] { typeof(Image) }) },
            ["LayerController._popupButtonIcon"] = new[] { ("Dot", new[] { typeof(Image) }), ("Icon", new[] { typeof(Image) }) },
            ["LayerSettingsPopup"] = new[] { "Label", "Layer" }.SelectMany(n => new[]
            {
                ($"{n}Range/{n}RangeSlider", new[] { T("Dorvorio.Pres.MonoBehaviours.UI.Utility.RangeSlider") }),
                ($"{n}Range/Min", new[] { typeof(Image) }), ($"{n}Range/Max", new[] { typeof(Image) }),
            }).ToArray(),
            ["MainCanvas.GraphTooltip"] = new[] { ("Text", new[] { typeof(TMPro.TextMeshProUGUI) }) },
            ["SearchableDropdown"] = new[] { ("Background", new[] { typeof(Image) }) },
            // The top search's geocoder listens to the search field it sits in.
            ["TopBarSearch._inputField"] = new[] { ("ForwardGeocoder", new[] { typeof(Mapbox.Examples.ForwardGeocodeUserInput) }) },
            ["Scrollbar"] = new[] { ("Sliding Area/HandleRect", new[] { typeof(Image) }) },
            ["Slider"] = new[] { ("Background", new[] { typeof(Image) }), ("Fill Area/FillRect", new[] { typeof(Image) }), ("Handle Slide Area/HandleRect", new[] { typeof(Image) }) },
            ["Toggle"] = new[] { ("Background", new[] { typeof(Image) }), ("Background/Checkmark", new[] { typeof(Image) }), ("Label", new[] { typeof(TMPro.TextMeshProUGUI) }) },
            // The dropdown as the project's prefabs lay it out: caption, arrow, and a template whose second child holds the item.
            ["TMP_Dropdown"] = new[]
            {
                ("CaptionText", new[] { typeof(TMPro.TextMeshProUGUI) }), ("Arrow", new[] { typeof(Image) }), ("Template", new[] { typeof(Image), typeof(ScrollRect) }),
                ("Template/Scrollbar", new[] { typeof(Image), typeof(Scrollbar) }), ("Template/Viewport/Content/Item", new[] { typeof(Toggle) }),
                ("Template/Viewport/Content/Item/Item Background", new[] { typeof(Image) }), ("Template/Viewport/Content/Item/ItemText", new[] { typeof(TMPro.TextMeshProUGUI) }),
            },
            ["Dropdown"] = new[]
            {
                ("CaptionText", new[] { typeof(Text) }), ("Arrow", new[] { typeof(Image) }), ("Template", new[] { typeof(Image), typeof(ScrollRect) }),
                ("Template/Scrollbar", new[] { typeof(Image), typeof(Scrollbar) }), ("Template/Viewport/Content/Item", new[] { typeof(Toggle) }),
                ("Template/Viewport/Content/Item/Item Background", new[] { typeof(Image) }), ("Template/Viewport/Content/Item/ItemText", new[] { typeof(Text) }),
            },
        };

        /// <summary>Fields that hold a prefab (the code instantiates them) without "prefab" in their name.</summary>
        private static readonly string[] PrefabFields = { "WellpathViewHandler._pathLabel" };

        /// <summary>Arrays whose elements the code reads by index, with the length their prefab gives them.</summary>
        private static readonly Dictionary<string, int> ArrayLengths = new Dictionary<string, int> { ["SelectionTaskbar._borders"] = 2, ["RadioButtonGroup._buttons"] = 3, ["ColorLegendItem._image"] = 2 };

        /// <summary>Errors and exceptions logged since Run started.</summary>
        public static int Errors { get; private set; }

        /// <summary>The scene's MainSceneInit, once built.</summary>
        public static MonoBehaviour SceneInit { get; private set; }

        /// <summary>A type of the program (or, with an assembly name, of another assembly) by its full name; null when not compiled.</summary>
        public static Type T(string name) => name.Contains(',') ? Type.GetType(name) : Program.GetType(name);

        /// <summary>Whether SceneInitBase.InitializationFinished is set.</summary>
        public static bool InitializationFinished => Get(T("Dorvorio.Startup.SceneInitBase"), "InitializationFinished") as bool? == true;

        /// <summary>Points the program at the API, sets the data folder and builds the scene.</summary>
        public static void BuildScene(string apiBaseUrl, string dataFolder)
        {
            var url = apiBaseUrl.TrimEnd('/') + "/";
            DorvorioConstants.DevBaseUrl = DorvorioConstants.BetaBaseUrl = DorvorioConstants.ProdBaseUrl = url;
            Application.persistentDataPath = dataFolder;
            var builder = new SceneBuilder(new[] { Program }, ExtraComponents.Where(e => e.Value.All(t => t != null)).ToDictionary(e => e.Key, e => e.Value), ExtraChildren, PrefabFields, ArrayLengths);

            var managers = new GameObject("Managers");
            builder.AddToScene("ScreenshotManager", false, null, typeof(AlmostEngine.Screenshot.ScreenshotManager)).transform.SetParent(managers.transform);
            builder.AddToScene("EventSystem", false, null, T("UnityEngine.EventSystems.EventSystem, UnityEngine.UI"));
            builder.AddToScene("TextSizeMeasurer", false, null, typeof(RectTransform), T("Dorvorio.Pres.MonoBehaviours.UI.Utility.TextSizeMeasurer"));
            builder.AddToScene("PrefabContainer", false, null, T("Dorvorio.Pres.MonoBehaviours.Container.PrefabContainer"));
            var map = builder.AddToScene("MapNavigation", false, null, T("Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers.MapNavigationHandler"));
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
            }, T("Dorvorio.Updater.Scripts.Core.UpdaterController"));

            Resources.Register("Fonts/OpenSans-Regular", new Font("OpenSans-Regular"));
            Resources.Register("Textures/RainbowGradient", new Texture2D(256, 1) { name = "RainbowGradient" });
            Resources.Register("Textures/GrayscaleGradient", new Texture2D(256, 1) { name = "GrayscaleGradient" });

            Subscribe(T("Dorvorio.Startup.SceneInitBase"), "OnStepStarted", new Action<string, float>((text, progress) => Console.WriteLine($"[player] step {progress:0.00}: {text}")));
            Subscribe(T("Dorvorio.Startup.SceneInitBase"), "OnInitializationFinished", new Action(() => Console.WriteLine("[player] initialization finished")));
            SceneInit = builder.AddToScene("MainSceneInit", false, null, T("Dorvorio.Startup.MainSceneInit"))?.GetComponent<MonoBehaviour>();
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
