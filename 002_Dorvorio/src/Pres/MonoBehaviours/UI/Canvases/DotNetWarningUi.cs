/*
 * Panel telling the user that the needed .NET version is missing. Init wires its button to open
 * the how-to page and themes the panel from the current application theme.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.Utils.WebGlUtils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Canvases {
	public class DotNetWarningUi : MonoBehaviour {
		[SerializeField] private Image BackgroundImage;
		[SerializeField] private Image WarningIcon;
		[SerializeField] private TMP_Text Header;
		[SerializeField] private TMP_Text WarningText;
		[SerializeField] private Button OpenWebpageButton;


		/// <summary>
		/// Called by LoadingScreenCanvas just before the panel is shown, and only when the version
		/// check fails. The theme is read once here from ApplicationSettings.Theme, so later theme
		/// changes don't reach this panel.
		/// </summary>
		public void Init() {
			OpenWebpageButton.OpenURLOnClick(DorvorioConstants.DorvorioDotNetVersionHowToPage);
			SetTheme(ApplicationSettings.Theme.UiStyle);
		}

		private void SetTheme(IUiStyle style) {
			BackgroundImage.sprite = style.UiElements.FreeWindowFill;
			BackgroundImage.color = style.UiMedium;

			WarningIcon.sprite = style.UiIcons.Warning;
			WarningIcon.color = style.UiOrange;

			Header.font = style.MediumUiFontTmp;
			Header.color = style.UiOrange;

			WarningText.color = style.UiMainFontColor;
			WarningText.StyleText(TextType.Regular);
		}
	}
}
