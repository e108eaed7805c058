/*
 * Controls the collapsible settings area on the loading screen: a toggle fades the area's
 * background in and out, and a button wipes locally stored settings. Init must run first to hide
 * the area, reset the toggle and attach the listeners. Disable later closes the area and locks the
 * toggle.
 */
using Dorvorio.IO.ApplicationSettings;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Canvases {
	public class LoadingSettingsUi : MonoBehaviour {
		[SerializeField] private Toggle OpenCloseSettingsToggle;
		[SerializeField] private Transform SettingsTransform;
		[SerializeField] private FadeableElement SettingsTransformBg;
		[SerializeField] private Button DeleteStoredSettingsBtn;
		[SerializeField] private TMP_Text[] Text;

		public void Init() {
			SettingsTransform.gameObject.SetActive(false);

			OpenCloseSettingsToggle.isOn = false;
			// The toggle state drives only the background fade; the SettingsTransform itself is
			// switched by OpenCloseSettings.
			OpenCloseSettingsToggle.onValueChanged.AddListener(SettingsTransformBg.SetVisible);

			DeleteStoredSettingsBtn.onClick.AddListener(DeleteSavedDataSettings);

			SettingsTransformBg.HideImmediate();

			SetTheme(ApplicationSettings.Theme.UiStyle);
		}

		private void SetTheme(IUiStyle style) {
			var imgOpenCloseSettingsToggle = OpenCloseSettingsToggle.targetGraphic.GetComponent<Image>();
			imgOpenCloseSettingsToggle.sprite = style.UiIcons.SettingsPrimary;
			imgOpenCloseSettingsToggle.color = style.UiActivePrimary;

			SettingsTransformBg.GetComponent<Image>().color = style.UiMedium;

			DeleteStoredSettingsBtn.StyleSelectable(style, DropdownStyle.Regular);
			DeleteStoredSettingsBtn.SetTintedSelectableColor(style.UiRed);

			foreach (var text in Text) {
				text.StyleText(TextType.Regular);
			}
		}

		/// <summary>
		/// Setting isOn to false fires the toggle's onValueChanged if it was on, so the background
		/// fades out too. After that, the toggle can't be used to reopen the area.
		/// </summary>
		public void Disable() {
			OpenCloseSettings(false);
			OpenCloseSettingsToggle.isOn = false;
			OpenCloseSettingsToggle.interactable = false;
		}

		public void OpenCloseSettings(bool open) {
			SettingsTransform.gameObject.SetActive(open);
		}

		/// <summary>
		/// Clears the locally stored settings and nulls the loaded data-source settings in memory.
		/// The button is then disabled, so it acts only once after Init.
		/// </summary>
		public void DeleteSavedDataSettings() {
			ManageSettings.DeleteAllLocallyStoredSettings();
			ApplicationSettings.UserSettings.LoadedDataSourcesSettings = null;
			DeleteStoredSettingsBtn.interactable = false;
		}
	}
}
