/*
 * Shows one change-log entry. Init writes the entry's version, release date and comment into three
 * text fields, then subscribes to the application-wide theme event and applies the current theme
 * at once, so fonts and colours match now and after any later theme switch. OnDestroy detaches the
 * handler from the static event.
 */
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using System;
using TMPro;
using Dorvorio.Updater.Scripts.Core;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.ChangeLog
{
    public class ChangeLogItemPrefab : MonoBehaviour
    {
        [SerializeField] private TMP_Text _changeLogVersionText;
        [SerializeField] private TMP_Text _changeLogReleaseDateText;
        [SerializeField] private TMP_Text _changeLogText;

        public void Init(ChangeLogItem item)
        {
            _changeLogVersionText.text = $"{item.Version}";
            // ToShortDateString formats with the current culture, so the order of day, month and
            // year and the separators vary by locale.
            _changeLogReleaseDateText.text = "Release date: " + item.Date.ToShortDateString();
            _changeLogText.text = item.Comment;

            ApplicationSettings.OnSetTheme += OnThemeChanged;
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        private void OnThemeChanged(ITheme theme) => SetTheme(theme.UiStyle);

        private void OnDestroy() => ApplicationSettings.OnSetTheme -= OnThemeChanged;

        private void SetTheme(IUiStyle style)
        {
            _changeLogVersionText.StyleText(TextType.Header1);
            _changeLogVersionText.color = style.UiMainFontColor;
            _changeLogReleaseDateText.StyleText(TextType.Header2);
            _changeLogReleaseDateText.color = style.UiBlue;
            _changeLogText.StyleText(TextType.Regular);
            _changeLogText.color = style.UiMainFontColor;
        }
    }
}
