using Dorvorio.Player;
using Dorvorio.Pres.Theme;
using Dorvorio.Startup;

namespace Dorvorio.Tests.Api
{
    /// <summary>
    /// Builds the program's UI objects as the player builds the scene's, under the icon sets and theme the start
    /// activates (what the UI's styling reads).
    /// </summary>
    internal static class ProgramUi
    {
        public static SceneBuilder Builder()
        {
            var builder = PlayerStart.NewBuilder();
            T Asset<T>() => (T)builder.Prefab(typeof(T));
            LocalApplicationSettings.Init(Asset<CursorIconSet>(), Asset<UserInterfaceIconSet>(), Asset<DataTypeIconSet>(), Asset<UserInterfaceElements>());
            ApplicationSettings.ActivateTheme(new ThemeFromScriptableObject(Asset<ScriptableTheme>(), 0));
            return builder;
        }
    }
}
