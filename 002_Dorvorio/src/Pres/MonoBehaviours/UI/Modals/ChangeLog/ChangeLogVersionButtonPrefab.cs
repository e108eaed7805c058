/*
 * Builds one version button for the change-log list. Init shows the version and wires the button
 * to report that version as a string through the supplied callback. It hooks into the theme event
 * the same way the change-log item does and detaches on destroy.
 */
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using System;
using TMPro;
using Dorvorio.Updater.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.ChangeLog
{
    public class ChangeLogVersionButtonPrefab : MonoBehaviour
    {
        [SerializeField] private TMP_Text _changeLogVersionText;
        [SerializeField] private Button _jumpToVersionButton;

        public void Init(ChangeLogItem item, Action<string> onClick)
        {
            _changeLogVersionText.text = $"{item.Version}";
            // The lambda captures this item, so a click hands its version, formatted by ToString,
            // to onClick.
            _jumpToVersionButton.onClick.AddListener(() => onClick(item.Version.ToString()));

            ApplicationSettings.OnSetTheme += OnThemeChanged;
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        private void OnThemeChanged(ITheme theme) => SetTheme(theme.UiStyle);

        private void OnDestroy() => ApplicationSettings.OnSetTheme -= OnThemeChanged;

        private void SetTheme(IUiStyle style)
        {
            _changeLogVersionText.StyleText(TextType.Header3);
            _changeLogVersionText.color = ApplicationSettings.Theme.UiStyle.UiMainFontColor;
            _jumpToVersionButton.StyleButton(style, SelectableStyle.Standard);
        }
    }
}
