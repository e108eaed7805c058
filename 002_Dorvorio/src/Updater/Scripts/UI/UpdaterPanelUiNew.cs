/*
 * Runs the update prompt panel. Init must be called first: it finds the controller, subscribes to
 * the static updater events, hides the widgets, and then either starts a changelog check or shows
 * a known update. If no update is reported, the panel destroys itself. Otherwise the button starts
 * a download and is then rewired to restart or close, depending on which download event fires.
 * Theme changes restyle the panel while it lives, and OnDestroy drops every static subscription.
 */
using System.Linq;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Updater.Scripts.Core;
using Dorvorio.Updater.Scripts.Utils;
using Dorvorio.Startup;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Updater.Scripts.UI
{
    public class UpdaterPanelUiNew : MonoBehaviour
    {
        [SerializeField] private Image _bg;
        [SerializeField] private TMP_Text _infoText;
        [SerializeField] private Button _updateButton;
        [SerializeField] private UIManagerProgressBarLoop _loadingSpinner;
        [SerializeField] private UIManagerProgressBarLoop _downloadLoadingBar;

        private UpdaterController _controller;

        public void Init()
        {
            // StartDownload relies on this lookup having found a controller.
            _controller = FindObjectOfType<UpdaterController>();

            // The next line is to subject the Ui to the updater events.
            UpdaterController.OnGotUpdateAvailable += UpdateUi;

            // the next few lines are to setup the UI in a default state.
            _updateButton.onClick.AddListener(StartDownload);
            // The button stays hidden and disabled until UpdateUi reports an update.
            _updateButton.interactable = false;
            _updateButton.gameObject.SetActive(false);
            _infoText.text = string.Empty;
            _loadingSpinner.gameObject.SetActive(false);
            _downloadLoadingBar.gameObject.SetActive(false);

            // check for version if not yet checked, or update ui directly if there is a new version known.
            if (UpdaterController.HaveNewVersionAvailable == false)
                // Start the checking process.
                CheckForNewVersion();
            else
                // we already know there is a newer version so we can update the UI directly.
                UpdateUi(UpdaterController.HaveNewVersionAvailable, null);
            // Applies the current theme now; the subscription below restyles the panel on later
            // theme changes.
            SetTheme(ApplicationSettings.Theme.UiStyle);
            ApplicationSettings.OnSetTheme += OnThemeChanged;
        }

        private void OnThemeChanged(ITheme theme)
        {
            SetTheme(theme.UiStyle);
        }

        private void SetTheme(IUiStyle style)
        {
            _bg.color = style.UiMedium;
            _infoText.StyleText(TextType.Regular);
            _infoText.color = style.UiBlue;
            _updateButton.StyleButton(style, SelectableStyle.Standard, setBackgroundSprite: true);
        }

        private void CheckForNewVersion()
        {
            _infoText.text = "Checking for new version...";
            _loadingSpinner.gameObject.SetActive(true);
            // The answer comes back through OnGotUpdateAvailable, which Init wired to UpdateUi.
            UpdaterController.CheckChangelogOnServer();
        }

        private void UpdateUi(bool hasUpdate, ChangeLog changelog)
        {
            if (hasUpdate)
            {
                // The spinner only needs hiding here; in the no-update case the whole panel is
                // destroyed.
                _loadingSpinner.gameObject.SetActive(false);

                _infoText.text = "New version available!";
                _updateButton.gameObject.SetActive(true);
                _updateButton.interactable = true;
            }
            else
            {
                // Destroying the GameObject triggers OnDestroy, which removes this panel's event
                // handlers.
                Close();
            }
        }

        private void StartDownload()
        {
            _infoText.text = "Downloading...";
            _updateButton.interactable = false;
            _downloadLoadingBar.gameObject.SetActive(true);
            // Subscribe to the events from the controller.
            UpdaterController.NewVersionDownloaded += ShowRestartDialog;
            // The download events are subscribed only once a download begins, so they only affect
            // a panel that started one.
            UpdaterController.NewVersionDownloadFailed += ShowFailedDialog;
            // Progress ends in either ShowRestartDialog or ShowFailedDialog through the events
            // above.
            _controller.StartUpdateNew();
        }

        private void ShowFailedDialog()
        {
            _downloadLoadingBar.gameObject.SetActive(false);

            _infoText.text = "Download failed. Try again later.";
            _updateButton.interactable = true;

            // Takes the first text component on the button or its children; First throws if there
            // is none.
            var buttonText = _updateButton.GetComponentsInChildren<TMP_Text>().First();
            buttonText.text = "Close";

            // After this swap the next click closes the panel instead of retrying the download.
            _updateButton.onClick.RemoveListener(StartDownload);
            _updateButton.onClick.AddListener(Close);
        }

        private void ShowRestartDialog(string path)
        {
            _downloadLoadingBar.gameObject.SetActive(false);

            _infoText.text = "New version downloaded.\nRestart and start installation?";
            _updateButton.interactable = true;

            var buttonText = _updateButton.GetComponentsInChildren<TMP_Text>().First();
            buttonText.text = "Restart";
            _updateButton.onClick.RemoveListener(StartDownload);
            // The lambda captures the downloaded file path, so the restart uses that exact file.
            _updateButton.onClick.AddListener(() => _controller.CloseApplicationAndStartUpdate(path));
        }

        private void Close()
        {
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Unsubscribe from the events.
            ApplicationSettings.OnSetTheme -= OnThemeChanged;
            // These events are static, so without removal they would keep calling into this
            // destroyed panel. Removing a handler that was never added does nothing.
            UpdaterController.OnGotUpdateAvailable -= UpdateUi;
            UpdaterController.NewVersionDownloaded -= ShowRestartDialog;
            UpdaterController.NewVersionDownloadFailed -= ShowFailedDialog;
        }
    }
}
