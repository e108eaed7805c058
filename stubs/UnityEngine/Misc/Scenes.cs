// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    /// <summary>How a scene is loaded.</summary>
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    /// <summary>A scene: the one the start builds holds every root object.</summary>
    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;

        /// <summary>
        /// Every Scene reports the active scene's name, and buildIndex is always 0, unlike Unity,
        /// where each scene has its own name and build settings index.
        /// </summary>
        public string name => SceneManager.ActiveSceneName;
        public string path => "Assets/Scenes/" + SceneManager.ActiveSceneName + ".unity";
        public int buildIndex => 0;
        public bool isLoaded => m_Handle != 0;
        public bool isDirty => false;
        public int handle => m_Handle;
        public int rootCount => GameObject.Roots().Length;
        public bool IsValid() => m_Handle != 0;

        /// <summary>The root objects, in order.</summary>
        public GameObject[] GetRootGameObjects() => GameObject.Roots();
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GameObject.Roots());
        }

        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    }

    /// <summary>The scene manager: one active scene, built in code by the start.</summary>
    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();

        internal static string ActiveSceneName { get; private set; } = "Main";

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>
        /// This stub always gives 1, unlike Unity, where the count grows as scenes are loaded
        /// additively.
        /// </summary>
        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => s_Builders.Count;

        public static Scene GetActiveScene() => new Scene { m_Handle = 1 };
        public static Scene GetSceneAt(int index) => GetActiveScene();
        public static Scene GetSceneByName(string name) => name == ActiveSceneName ? GetActiveScene() : default;
        /// <summary>
        /// The active scene is not changed here; the call only reports whether the handle is valid,
        /// unlike Unity, which switches the active scene.
        /// </summary>
        public static bool SetActiveScene(Scene scene) => scene.IsValid();

        /// <summary>Registers the code that builds a scene's objects (Unity would load them from the scene file).</summary>
        public static void RegisterScene(string sceneName, Action build) => s_Builders[sceneName] = build;

        /// <summary>Loads a scene: Single mode destroys the objects not kept with DontDestroyOnLoad, then runs the scene's builder.</summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(s_Builders.Keys.ElementAtOrDefault(sceneBuildIndex) ?? ActiveSceneName, LoadSceneMode.Single);
        /// <summary>
        /// The scene is built and the events fire before this call returns, unlike Unity, where the
        /// load completes on the next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Scene old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject root in GameObject.Roots())
                    if (!root.m_DontDestroyOnLoad) Object.DestroyImmediate(root);
                sceneUnloaded?.Invoke(old);
                ActiveSceneName = sceneName;
            }
            if (s_Builders.TryGetValue(sceneName, out Action build)) build();
            else Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
            sceneLoaded?.Invoke(GetActiveScene(), mode);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, GetActiveScene());
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// The load runs synchronously, and the returned operation is already complete, unlike
        /// Unity, which loads over later frames.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            LoadScene(sceneName, mode);
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(s_Builders.Keys.ElementAtOrDefault(sceneBuildIndex) ?? ActiveSceneName);
    }
}
