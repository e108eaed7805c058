using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DotSpatial.Projections;
using Dorvorio.Pres.Theme;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using Object = UnityEngine.Object;
using ProjectionInfo = DotSpatial.Projections.ProjectionInfo;

namespace Dorvorio.Startup {
    /// <summary>
    /// Abstract base class for scene initialization in the Dorvorio application.
    /// Handles the common initialization steps and provides default behavior for scene startup.
    /// </summary>
    public abstract class SceneInitBase : MonoBehaviour {
        
        #region Properties and fields

        /// <summary>
        /// An array of themes that can be used within the scene.
        /// </summary>
        [SerializeField]
        private ScriptableTheme[] _themes;

        /// <summary>
        /// An array of general map setups that can be used within the scene.
        /// </summary>
        [Space]
        [SerializeField]
        private ScriptableMapSetup[] _generalMapSetups;
        
        /// <summary>
        /// The set of cursor icons to be used within the scene.
        /// </summary>
        [Space]
        [Header("UI elements:")]
        public CursorIconSet CursorIcons;

        /// <summary>
        /// The set of data type icons to be used within the scene.
        /// </summary>
        public DataTypeIconSet DataTypeIcons;

        /// <summary>
        /// The set of user interface icons to be used within the scene.
        /// </summary>
        public UserInterfaceIconSet UiIcons;

        /// <summary>
        /// The set of user interface elements to be used within the scene.
        /// </summary>
        public UserInterfaceElements UiElements;

        /// <summary>
        /// The type of build for this project.
        /// </summary>
        [Space]
        [SerializeField]
        private BuildType _buildType;

        /// <summary>
        /// The environment sprite for Dev.
        /// </summary>
        [SerializeField]
        private Sprite _devIcon;

        /// <summary>
        /// The environment sprite for UAT.
        /// </summary>
        [SerializeField]
        private Sprite _uatIcon;

        /// <summary>
        /// The environment sprite for Prod.
        /// </summary>
        [SerializeField]
        private Sprite _prodIcon;

        /// <summary>
        /// The current environment for this project.
        /// </summary>
        protected string Environment;

        /// <summary>
        /// Event triggered when all startup steps have been executed.
        /// </summary>
        public static event Action OnInitializationFinished;

        /// <summary>
        /// Event triggered when a new startup step has been started.
        /// </summary>
        public static event Action<string, float> OnStepStarted;

        /// <summary>
        /// The build type set by UnityCloudBuild. Can also be set manually.
        /// </summary>
        public static BuildType CurrentBuildType;

        /// <summary>
        /// The sprite for the current UI environment.
        /// </summary>
        public static Sprite CurrentEnvironmentIcon;

        /// <summary>
        /// The current active theme within the scene.
        /// </summary>
        protected ITheme CurrentTheme;

        /// <summary>
        /// Gets an array of themes that can be used within the scene.
        /// </summary>
        public ScriptableTheme[] Themes => _themes;

        /// <summary>
        /// Gets or sets a value indicating whether initialization has finished.
        /// </summary>
        public static bool InitializationFinished { get; set; }

        /// <summary>
        /// Represents the type of build, such as Development, Beta, or Production.
        /// </summary>
        public enum BuildType {
            /// <summary>
            /// The member names, lowercased, become the Environment string passed to Sentry.
            /// </summary>
            Development,
            Beta,
            Production
        }
        
        #endregion
        

        /// <summary>
        /// Represents a startup step in the initialization process.
        /// </summary>
        protected class StartupStep {
            private readonly string _text;
            private readonly float _progress;
            private readonly Action _perform;

            /// <summary>
            /// Initializes a new instance of the StartupStep class.
            /// </summary>
            /// <param name="text">The text description of the startup step.</param>
            /// <param name="progress">The progress value of the startup step.</param>
            /// <param name="perform">The action to be performed during the startup step.</param>
            public StartupStep(string text, float progress, Action perform) {
                _text = text;
                _progress = progress;
                _perform = perform;
            }

            /// <summary>
            /// Invokes the StepStarted event with the text and progress
            /// </summary>
            public void StepStarted() {
                // Steps report through the static event, so listeners survive scene reloads but
                // must unsubscribe themselves.
                OnStepStarted?.Invoke(_text, _progress);
            }

            /// <summary>
            /// Performs the action associated with the startup step.
            /// </summary>
            public void Perform() {
                _perform();
            }
        }

        #region NativeSceneInitMethods

        /// <summary>
        /// Callback method called when the script is being loaded.
        /// </summary>
        [UsedImplicitly]
        private void Awake() {
            // A manifest branch overrides the serialized build type; without the manifest, or with
            // an unknown branch, the Inspector value stays.
            GetBuildTypeFromUnityCloudBuildAtResource();

            // Static copies let other code read the build type and icon without a reference to
            // this component.
            CurrentBuildType = _buildType;
            CurrentEnvironmentIcon = GetEnvironmentSprite(_buildType);
            Environment = _buildType.ToString().ToLower();

            // Set the resolution of the game window to the highest available resolution
            Screen.SetResolution(Screen.resolutions[Screen.resolutions.Length - 1].width, Screen.resolutions[Screen.resolutions.Length - 1].height, FullScreenMode.Windowed);

            // Ends the method before the local function below, which is only a helper for the
            // lines above.
            return;

            Sprite GetEnvironmentSprite(BuildType type) {
                switch (type) {
                    case BuildType.Development:
                        return _devIcon;
                    case BuildType.Beta:
                        return _uatIcon;
                    case BuildType.Production:
                        return _prodIcon;
                    default:
                        // Thrown only if a BuildType value outside the three listed ones is set.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Retrieves the build type from the Unity Cloud build manifest resource and sets the corresponding BuildType.
        /// </summary>
        private void GetBuildTypeFromUnityCloudBuildAtResource() {
            // Load the TextAsset containing the Unity Cloud build manifest
            var buildRevision = (TextAsset) Resources.Load("UnityCloudBuildManifest.json");

            // Check if the build revision file is not null
            if (buildRevision != null) {
                // Deserialize the JSON content into a dictionary
                var dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(buildRevision.text);

                // Retrieve the source control branch from the dictionary
                var scmBranch = (string) dictionary["scmBranch"];
                // Determine the build type based on the scm branch
                switch (scmBranch) {
                    // Maps branch names to build types: develop is Development, uat is Beta,
                    // master is Production.
                    case "develop":
                        _buildType = BuildType.Development;
                        break;
                    case "uat":
                        _buildType = BuildType.Beta;
                        break;
                    case "master":
                        _buildType = BuildType.Production;
                        break;
                    default:
                        Debug.LogError("Invalid build type");
                        break;
                }
            }
        }

        /// <summary>
        /// Initializes the settings and themes for the application.
        /// </summary>
        protected void Init() {
            // Reset because the flag is static and would otherwise stay true from a previous
            // scene.
            InitializationFinished = false;

            //this loop is necessary, because not all managers are in prefab container yet and might be stored in scene
            for (var i = 1; i < transform.childCount; i++) {
                // Index 0 is skipped on purpose: the first child is kept and every later child is
                // destroyed.
                var gObject = transform.GetChild(i).gameObject;
                print("Destroying manager from last session: " + gObject.name);
                // Destroy is deferred to the end of the frame, so these children still exist for
                // the rest of this frame.
                Destroy(gObject);
            }

            LocalApplicationSettings.Init(CursorIcons, UiIcons, DataTypeIcons, UiElements);

            //if genericMapSetups have been set, then init them as well. Otherwise keep current ones
            if (_generalMapSetups.Length > 0) {
                // Each scriptable setup is wrapped in a new MapSetup, so later changes to the
                // assets do not affect the copies.
                LocalApplicationSettings.InitGenericMapSetups(_generalMapSetups.Select(x => new MapSetup(x)).ToArray());
            }

            SetTheme();
        }

        /// <summary>
        /// Sets the theme for the application.
        /// </summary>
        protected void SetTheme() {
            // Before cloud settings load, preferences may be null and theme 0 is used;
            // StartLoadAndDraw calls this again to apply the user's stored theme.
            var themeIndex = ApplicationSettings.UserPreferences?.Theme ?? 0;
            // An out of range stored index, such as 5 with three themes, falls back to theme 0
            // instead of throwing.
            if (themeIndex < 0 || themeIndex >= Themes.Length) {
                themeIndex = 0;
            }

            ITheme sceneTheme = new ThemeFromScriptableObject(Themes[themeIndex], themeIndex);
            ApplicationSettings.ActivateTheme(sceneTheme);
            CurrentTheme = sceneTheme;
        }

        /// <summary>
        /// Loads the scene by performing the startup steps.
        /// </summary>
        protected void LoadScene() {
            StartCoroutine(DoSteps(StartupSteps()));
        }

        /// <summary>
        /// Coroutine that performs the startup steps in the scene initialization process.
        /// </summary>
        /// <param name="steps">The array of startup steps to be executed.</param>
        /// <returns>An IEnumerator representing the coroutine.</returns>
        private IEnumerator DoSteps(StartupStep[] steps) {
            // Each step announces itself, waits for end of frame so the loading screen can redraw
            // with the new text, then runs.
            foreach (var step in steps) {
                step.StepStarted();
                yield return new WaitForEndOfFrame();
                step.Perform();
            }

            InitializationFinished = true;
            OnInitializationFinished?.Invoke();
            // Cleared after invoking, so each subscriber runs once; later callers of
            // CallOnInitialized are run directly.
            OnInitializationFinished = null;

            // UI managers are created only after all steps and the finished callbacks have run.
            InitializeUi();
        }

        /// <summary>
        /// Invokes the event for starting a new step in the scene initialization process.
        /// </summary>
        /// <param name="text">The text description of the startup step.</param>
        /// <param name="value">The progress value of the startup step.</param>
        protected void InvokeOnStepStarted(string text, float value) {
            OnStepStarted?.Invoke(text, value);
        }

        /// <summary>
        /// Calls the specified action when initialization is finished.
        /// </summary>
        /// <param name="call">The action to be called.</param>
        public static void CallOnInitialized(Action call) {
            // Runs the action at once if initialization already finished; otherwise it waits for
            // the next finish.
            if (InitializationFinished) {
                call();
                return;
            }

            OnInitializationFinished += call;
        }

        /// <summary>
        /// Abstract method to initiate login.
        /// </summary>
        protected abstract void InitiateLogin();

        /// <summary>
        /// Abstract method to start loading the app, including downloading, initializing and drawing the data.
        /// </summary>
        protected abstract void StartLoadAndDraw();

        /// <summary>
        /// Abstract method to download data.
        /// </summary>
        protected abstract void DownloadData();

        /// <summary>
        /// Abstract method to initialize the map.
        /// </summary>
        protected abstract void InitializeMap();

        /// <summary>
        /// Abstract method to initialize navigation.
        /// </summary>
        protected abstract void InitializeNavigation();

        /// <summary>
        /// Abstract method to draw data.
        /// </summary>
        protected abstract void DrawData();

        /// <summary>
        /// Abstract method to initialize UI.
        /// </summary>
        protected abstract void InitializeUi();

        /// <summary>
        /// Abstract method to get startup steps.
        /// </summary>
        /// <returns>An array of StartupStep objects.</returns>
        protected abstract StartupStep[] StartupSteps();
        #endregion
    }
}
