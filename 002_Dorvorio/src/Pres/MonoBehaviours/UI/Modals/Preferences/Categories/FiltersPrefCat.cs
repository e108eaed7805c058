/*
 * Shows a short summary of the user's saved filter settings on the preferences page and styles its
 * texts as regular text.
 */
using Dorvorio.Core.Filters;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Preferences.Categories
{
    /// <summary>
    /// Filters preferences page: tells how many of the saved content filters are on.
    /// </summary>
    public class FiltersPrefCat : MonoBehaviour
    {
        [SerializeField] private TMP_Text _summary;

        [Header("Stylables")]
        [SerializeField] private TMP_Text[] _text;

        public void Init()
        {
            RefreshSummary();
        }

        private void OnEnable()
        {
            // The null check skips the refresh when _summary is not assigned. Otherwise the
            // summary is rebuilt each time the page is shown, so it reflects filter changes made
            // since Init.
            if (_summary != null) RefreshSummary();
        }

        private void RefreshSummary()
        {
            _summary.text = FilterSettings.ShortSummary(ApplicationSettings.UserPreferences.FilterSettings);
        }

        public void SetTheme(IUiStyle style)
        {
            _summary.StyleText(TextType.Regular);
            _text.StyleText(TextType.Regular);
        }
    }
}
