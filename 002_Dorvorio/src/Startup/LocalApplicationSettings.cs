using Dorvorio.IO.ApplicationSettings;
using Dorvorio.Pres.Theme;

namespace Dorvorio.Startup {
    /// <summary>
    /// Local application settings. Loaded in SceneInitBase.Init()
    /// </summary>
    public class LocalApplicationSettings {
        /// <summary>
        /// Set only through Init, which SceneInitBase.Init calls on every scene start, so any read
        /// before that returns null.
        /// </summary>
        public static CursorIconSet CursorIcons { get; private set; }
        /// <summary>
        /// Starts as an empty array rather than null, so readers can use it before any map setups
        /// are supplied.
        /// </summary>
        private static MapSetup[] _generalMapSetups = new MapSetup[0];

        /// <summary>
        /// Gets the local user settings instance.
        /// </summary>
        public static ILocalUserSettings LocalUserSettings => _localUserSettings ?? (_localUserSettings = new LocalUserSettings());
        /// <summary>
        /// Created lazily on first access to LocalUserSettings and then kept for the rest of the
        /// process.
        /// </summary>
        private static ILocalUserSettings _localUserSettings;

        /// <summary>
        /// Initializes the general map setups.
        /// </summary>
        /// <param name="mapSetups">The array of map setups to be used.</param>
        public static void InitGenericMapSetups(MapSetup[] mapSetups) {
            // Replaces the whole array by reference; SceneInitBase calls this only when its own
            // list is non-empty, so an empty scene list keeps the previous setups.
            _generalMapSetups = mapSetups;
        }

        /// <summary>
        /// Gets or sets the UI icon set.
        /// </summary>
        public static UserInterfaceIconSet UiIcons { get; set; }

        /// <summary>
        /// Gets or sets the data type icon set.
        /// </summary>
        public static DataTypeIconSet DataTypeIcons { get; set; }

        /// <summary>
        /// Gets or sets the user interface elements.
        /// </summary>
        public static UserInterfaceElements UiElements { get; set; }

        /// <summary>
        /// Initializes the local application settings.
        /// </summary>
        /// <param name="cursorIcons">The cursor icon set.</param>
        /// <param name="uiIcons">The UI icon set.</param>
        /// <param name="dataTypeIcons">The data type icon set.</param>
        /// <param name="uiElements">The user interface elements.</param>
        public static void Init(CursorIconSet cursorIcons, UserInterfaceIconSet uiIcons, DataTypeIconSet dataTypeIcons, UserInterfaceElements uiElements) {
            // Each call overwrites all four sets, including with null if a scene leaves a field
            // unassigned.
            CursorIcons = cursorIcons;
            UiIcons = uiIcons;
            DataTypeIcons = dataTypeIcons;
            UiElements = uiElements;
        }
    }
}
