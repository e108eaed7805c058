using System;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Models.API.Auth;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Container;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using JetBrains.Annotations;
using UnityEngine;
using Console = System.Console;

namespace Dorvorio.Startup {
    /// <summary>
    /// The first startup class for the MainScene.
    /// Calls Init() on every different 'manager' class.
    /// </summary>
    public class MainSceneInit : SceneInitBase {
        /// <summary>
        /// Guards against Start running its login and logging sequence twice on this component.
        /// </summary>
        private bool _baseInitialized;
        private Action OnCloudPrefsReady;
        /// <summary>
        /// Counts cloud settings callbacks; user settings and data settings each raise one, and
        /// loading starts only when both have arrived.
        /// </summary>
        private int triggerCounter;

        [UsedImplicitly]
        public void Start() {
            // A second Start would register the loading screen callbacks again and duplicate the
            // login chain.
            if (_baseInitialized) { return; }
            // Init must run first: it removes leftover managers, fills LocalApplicationSettings
            // and sets a theme before the loading screen is created.
            Init();
            PerformPlatformDependentChecks();
            InitiateLogin();

            var cultureInfo = global::System.Globalization.CultureInfo.InstalledUICulture;
            Debug.Log("Current version: " + Application.version + " \nEnvironment: " + Environment + "\nOS language info: " + cultureInfo.Name);
            
            _baseInitialized = true;
        }

        public static bool IsExitingApplication { get; private set; }

        /// <summary>
        /// Called by Unity on quit; the static flag lets other code tell teardown apart from a
        /// normal destroy.
        /// </summary>
        [UsedImplicitly]
        private void OnApplicationQuit() {
            
            // Set the flag indicating that the application is exiting
            IsExitingApplication = true;

            // Stop all ongoing coroutines. 
            StopAllCoroutines();

            // Perform other necessary cleanup
            DestroyAllGameObjects();
            GC.Collect();

            // Quit the application
            Application.Quit();
        }

        private void DestroyAllGameObjects()
        {
            // Iterate through all GameObjects in the scene and destroy them immediately
            var allGameObjects = FindObjectsOfType<GameObject>();
            foreach (var obj in allGameObjects)
            {
                // This object is skipped because it is running this method; destroying it mid-loop
                // would end the component performing the cleanup.
                if (obj != null && obj != gameObject) // Exclude this object
                {
                    // Objects already destroyed earlier in the loop, such as children of a
                    // destroyed parent, compare equal to null and are skipped by the check above.
                    DestroyImmediate(obj); // Use DestroyImmediate to ensure immediate destruction
                }
            }

            Debug.Log("All GameObjects destroyed immediately.");
        }

        private void PerformPlatformDependentChecks() {
            // Check if the application is running on Windows
            if (Application.platform == RuntimePlatform.WindowsPlayer) {
                // Runs only on the Windows player, not in the editor or on other platforms.
                Dorvorio.Pres.Utils.DotNetVersionTest.GetAndLogVersionsFromRegistry();
            }
        }

        protected override void InitiateLogin() {

            // Sentry gets the lowercase environment name taken from the build type in Awake, so
            // events are grouped per build.
            Sentry.Unity.SentryUnity.Init(o => {
                o.Environment = Environment;
            });

            /// Load LoginScreen
            var loginScreen = Instantiate((FindObjectOfType<PrefabContainer>()).UiContainer.Canvases._loadingScreenCanvasPrefab);
            // Putting it last among its siblings draws it above other canvases.
            loginScreen.transform.SetAsLastSibling();
            loginScreen.Init();
            // Login validation is hooked only after the loading screen reports itself on, so the
            // user-info wait starts with the screen showing.
            loginScreen.OnLoadingScreenOn += ValidateLogin;
            loginScreen.OnLoadingScreenOn += loginScreen.LoadingSettingsPanel.Disable;
        }


        private void ValidateLogin() {
            // Subscribes instead of calling, so everything after this depends on the web client
            // eventually raising OnGotUserInfo.
            Dorvorio.Core.Managers.AppManagers.SessionManager.Instance.WebClient.OnGotUserInfo += GetCloudPrefs;
        }

        private void GetCloudPrefs(CurrentUserInfo userInfo) {
            // Settings are set up only after user info exists, so the cloud settings requests
            // follow login.
            ApplicationSettings.Init();
            Dorvorio.IO.ApplicationSettings.UserSettings.OnGotCloudUserSettings += GotCloudSettings;
            Dorvorio.IO.ApplicationSettings.DataSettings.OnGotCloudDataSettings += GotCloudSettings;
        }

        private void GotCloudSettings() {
            // With the handler registered on both events, the second arrival starts loading; more
            // events push the counter past 2, so loading never starts twice.
            if (++triggerCounter == 2) {
                StartLoadAndDraw();
            }
        }

        /// <summary>
        /// Starts the loading and drawing process.
        /// </summary>
        protected override void StartLoadAndDraw() {
            // Attribute colour mapping is fetched before the theme and UI so the colour data is
            // requested first.
            ColorManager.Instance.GetAttributeColorMapping();
            //Set theme before UI is initialized, so correct colors are applied
            SetTheme();
            InitializeNavigation();
            //Initializes geometry before anything loaded
            InitializeMap();
            // Only reports progress 0.1; the real load is queued through DataManager and runs in
            // LoadScene once dependencies are loaded.
            DownloadData();
            DataManager.Instance.CallOnDependenciesLoaded(LoadScene);
        }

        /// <summary>
        /// Initializes the navigation system.
        /// </summary>
        protected override void InitializeNavigation() {
            // ReSharper disable once UnusedVariable
            var cameraManager = CameraManager.Instance;
        }

        /// <summary>
        /// Initializes the map system.
        /// </summary>
        protected override void InitializeMap() {
            // ReSharper disable once UnusedVariable
            var mapManager = MapManager.Instance;
        }

        /// <summary>
        /// Downloads data from the server for the main scene initialization.
        /// </summary>
        protected override void DownloadData() {
            // Progress values go from 0 to 1 and are shown by whatever listens to OnStepStarted.
            InvokeOnStepStarted("Downloading data...", 0.1f);
        }

        /// <summary>
        /// Returns an array of startup steps for the main scene initialization.
        /// </summary>
        /// <returns>An array of <see cref="StartupStep"/> representing the steps in the initialization process.</returns>
        protected override StartupStep[] StartupSteps() => new[] {
            new StartupStep("Initializing data...", 0.7f, InitializeBaseContent),
            new StartupStep("Drawing data...", 0.8f, DrawData),
            new StartupStep("Finishing initialization...", 0.95f, () => { }),
            new StartupStep("Finishing initialization...", 0.95f, () => { }),
            new StartupStep("Finishing initialization...", 0.95f, () => { }),
            new StartupStep("Finishing initialization...", 1f, () => { }),
            new StartupStep("Finishing initialization...", 1f, () => { })
        };

        private void InitializeBaseContent() {
            // ReSharper disable once UnusedVariable
            var contentManager = ContentManager.Instance;
            // ReSharper disable once UnusedVariable
            var layerManager = LayerManager.Instance;
        }

        /// <summary>
        /// Draws the data in the main scene initialization process.
        /// </summary>
        protected override void DrawData() {
            // Last used data must be loaded before MakeClusters, which builds clusters from that
            // loaded content.
            ContentManager.Instance.LoadAndDrawLastUsedData();

            // ReSharper disable once UnusedVariable
            var colorManager = ColorManager.Instance;
            // ReSharper disable once UnusedVariable
            var tagsManager = TagsManager.Instance;


            MakeClusters();

            // The layers modal opens unless the preference is explicitly true; missing preferences
            // also open it.
            if (ApplicationSettings.UserPreferences?.HideDataSourcesOnStartup != true) {
                UiManager.Instance.Canvases.MainCanvas.ModalsContainer.Open<LayersModal>(null);
            }
        }

        private void DrawCustomData() {
            
        }
        
        private static void MakeClusters()
        {
            try
            {
                // Make cluster objects from newly loaded content
                ContentManager.Instance.InitClusters();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Debug.Log(string.Format("Stopped during InitClusters with Exception: {0}", e));
                // The exception is logged and then rethrown, so a cluster failure still stops
                // DoSteps and initialization never finishes.
                throw;
            }
        }

        /// <summary>
        /// Initializes the UI managers.
        /// </summary>
        protected override void InitializeUi() {
            // ReSharper disable once UnusedVariable
            var uiManager = UiManager.Instance;
            // ReSharper disable once UnusedVariable
            var selectionManager = SelectionManager.Instance;
            // ReSharper disable once UnusedVariable
            var inputHandler = Dorvorio.Pres.Input.InputHandler.Instance;
            // ReSharper disable once UnusedVariable
            var undo = UndoManager.Instance;
        }
    }
}
