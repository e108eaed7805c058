/*
 * Runs a small settings overlay on the loading screen, with an open/close button pair and a button
 * that deletes all locally stored settings. Init hides the settings transform and its background,
 * wires the three buttons, clears the status text and applies the current theme. Opening hides the
 * open button and clears any earlier confirmation, and closing shows the open button again.
 * Deleting calls ManageSettings, shows a confirmation in the theme's secondary colour and disables
 * the delete button.
 */
using Dorvorio.IO.ApplicationSettings;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.LoadingScreen
{
    public class LoadingSettingsUi1 : MonoBehaviour
    {
        [SerializeField] private Button OpenSettings;
        [SerializeField] private Button CloseSettings;
        [SerializeField] private Transform SettingsTransform;
        [SerializeField] private FadeableElement SettingsTransformBg;
        [SerializeField] private Button DeleteStoredSettingsBtn;

        /// <summary>
        /// Every label in this array gets the regular text style in SetTheme; an empty array is
        /// skipped.
        /// </summary>
        [SerializeField] private TMP_Text[] Text;
        [SerializeField] private TMP_Text DataClearText;


        public void Init()
        {
            SettingsTransform.gameObject.SetActive(false);
            DeleteStoredSettingsBtn.onClick.AddListener(DeleteSavedDataSettings);

            // The background starts hidden with no fade.
            SettingsTransformBg.HideImmediate();
            // The listeners are crossed: opening hides the open button, and closing restores it.
            OpenSettings.onClick.AddListener(Disable);
            CloseSettings.onClick.AddListener(Enable);
            // Cleared so that no confirmation text shows before a deletion.
            DataClearText.text = "";

            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        private void SetTheme(IUiStyle style)
        {
            OpenSettings.targetGraphic.GetComponent<Image>().sprite =
                style.UiIcons.SettingsPrimary;
            OpenSettings.targetGraphic.GetComponent<Image>().color = style.UiActivePrimary;

            CloseSettings.targetGraphic.GetComponent<Image>().color = style.UiActivePrimary;
            
            SettingsTransformBg.GetComponent<Image>().color = style.UiMedium;
            DeleteStoredSettingsBtn.image.color = style.UiRed;
            // Passes three alpha levels of the red colour (0.8, 0.6, 0.4) as the button's
            // selectable state colours.
            DeleteStoredSettingsBtn.SetSelectableColorsCustom(
                ColorTools.Alpha(style.UiRed, 0.8f), ColorTools.Alpha(style.UiRed, 0.6f), ColorTools.Alpha(style.UiRed, 0.4f), true);
            DeleteStoredSettingsBtn.GetComponentInChildren<TextMeshProUGUI>().color = style.UiActiveFontColor;
            DeleteStoredSettingsBtn.GetComponentInChildren<TextMeshProUGUI>().StyleText(TextType.Menu);
            
            DataClearText.StyleText(TextType.Regular);

            foreach (var txt in Text)
            {
                txt.StyleText(TextType.Regular);
            }
        }

        public void Enable()
        {
            OpenSettings.gameObject.SetActive(true);
        }

        public void Disable()
        {
            OpenSettings.gameObject.SetActive(false);
            // Each opening clears the confirmation from an earlier deletion.
            DataClearText.text = "";
        }

        public void DeleteSavedDataSettings()
        {
            // Data is deleted first, and the confirmation is shown only after the call returns.
            ManageSettings.DeleteAllLocallyStoredSettings();
            DataClearText.color = ApplicationSettings.Theme.UiStyle.UiActiveSecondary;
            DataClearText.text = "User data and user setting successfully cleared";
            // Nothing in this class re-enables the button, so only one deletion is possible while
            // this instance lives.
            DeleteStoredSettingsBtn.interactable = false;
            // The button's image is dimmed to 0.4 alpha to match its disabled state.
            DeleteStoredSettingsBtn.image.color = ApplicationSettings.Theme.UiStyle.UiRed.Alpha(0.4f);
        }
    }
}
