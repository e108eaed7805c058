using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO.ApplicationSettings;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels
{
    /// <summary>
    /// Handles the initialization of the widget location in the user settings.
    /// </summary>
    public class Widgets
    {
        private IUserSettings _settings;
        public void Init(IUserSettings settings)
        {
            _settings = settings;

            var uiContainer = UiManager.Instance.UiContainer.Widgets;
            // Saved layout settings win. With none saved, the current widget layout is applied
            // back and becomes the starting point, stored as the user's layout.
            var widgetLayout =_settings.WidgetLayoutSettings != null
                ? new WidgetLayout(_settings.WidgetLayoutSettings) : UiManager.Instance.UiContainer.Widgets.GetCurrentWidgetLayout();

            uiContainer.SetWidgetLayout(widgetLayout);
            if (_settings.WidgetLayoutSettings == null)
            {
                _settings.WidgetLayoutSettings = widgetLayout;
            }
            // Any change to widget preferences from here on writes the whole current layout back
            // to the user settings.
            UiWidget.OnWidgetPrefsChanged += SaveLayoutSettings;
        }

        public void SaveLayoutSettings()
        {
            // Saving is only possible after Init has given the settings object.
            if (_settings == null)
            {
                UnityEngine.Debug.LogError("Settings is null");
                return;
            }
            var layout = UiManager.Instance.UiContainer.Widgets.GetCurrentWidgetLayout();
            _settings.WidgetLayoutSettings = layout;
        }
    }
}
