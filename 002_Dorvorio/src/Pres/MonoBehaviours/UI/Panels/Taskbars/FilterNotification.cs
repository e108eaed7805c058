/*
 * Tints a toggle to show whether any map-object filter is active. SetTheme caches an active and an
 * inactive colour from the style, and OnFiltersActiveChanged picks between them. Init subscribes
 * OnFiltersActiveChanged to the content manager's filter watchable, so later filter changes
 * recolour the toggle.
 */
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars
{
    public class FilterNotification : MonoBehaviour
    {
        public Toggle FilterNotificationToggle;
        /// <summary>
        /// Both colours are set only in SetTheme, which OnFiltersActiveChanged depends on for its
        /// output.
        /// </summary>
        private Color _activeColor;
        private Color _inactiveColor;

        private ContentManager ContentManager => Singleton<ContentManager>.Instance;

        public void Init()
        {
            SetTheme(ApplicationSettings.Theme.UiStyle);
            FilterNotificationToggle.onValueChanged.AddListener(OpenFilterWidget);
            ContentManager.AnyMapObjectFiltered.OnChanged += OnFiltersActiveChanged;
            OnFiltersActiveChanged(false);
        }

        private void SetTheme(IUiStyle style)
        {
            _activeColor = style.UiYellow;
            _inactiveColor = style.UiMedium;

            // Called after both colours are assigned, so the refresh already uses the new style.
            OnFiltersActiveChanged(ContentManager.AnyMapObjectFiltered);
        }

        public void OpenFilterWidget(bool open)
        {
        }

        public void OnFiltersActiveChanged(bool filtersActive)
        {
            // When active, the first colour is the active colour at 0.8 alpha and the other two
            // are fully opaque; when inactive, all three are the same colour.
            if (filtersActive)
                FilterNotificationToggle.SetSelectableColorsCustom(_activeColor.Alpha(0.8f), _activeColor, _activeColor);
            else
                FilterNotificationToggle.SetSelectableColorsCustom(_inactiveColor, _inactiveColor, _inactiveColor);
        }
    }
}
