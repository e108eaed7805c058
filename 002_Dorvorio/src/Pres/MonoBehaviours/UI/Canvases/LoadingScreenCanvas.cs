/*
 * Drives the startup canvas. Init themes it, shows the version label, sets up the settings,
 * loading and updater panels, opens the login page, shows the .NET warning when needed and
 * rescales the canvas. The login and password-reset panels share one slot and slide sideways
 * between each other through SetLoginPage. When SessionManager reports that sign-in has finished,
 * the login panel gives way to the loading panel and OnLoadingScreenOn is raised; when
 * SceneInitBase reports that initialization has finished, DestroyCanvas runs. SetCanvasScale
 * relies on the reference resolution that Init reads.
 */
using System;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.LoadingScreen;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.Utils.WebGlUtils;
using Dorvorio.Startup;
using Dorvorio.Updater.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Canvases {
	public class LoadingScreenCanvas : CanvasBase {
		public Image BackgroundImage;
		public Image ApplicationLogo;
		public TMPro.TMP_Text VersionText;
		public LoadingSettingsUi1 LoadingSettingsPanel;
		public DotNetWarningUi DotNetWarningPanel;
		public LoadingScreenUi LoadingPanel;
		public LogInPanelUi LogInPanel;
		public SendPasswordRequestUi1 SendPwRequestPanel;
		public UpdaterPanelUiNew UpdatePanel;

		/// <summary>
		/// Scale presets for SetCanvasScale, each combined with _scaleRatio to give the factor
		/// applied to the reference resolution.
		/// </summary>
		private readonly float _smallScale = 0.1f;
		private readonly float _mediumScale = 0.5f;
		private readonly float _largeScale = 0.7f;
		private readonly float _scaleRatio = 0.34f;

		/// <summary>
		/// Reference resolution read from the CanvasScaler in Init, before any rescale.
		/// SetCanvasScale multiplies this stored base rather than the scaler's current value, so
		/// repeated calls don't compound.
		/// </summary>
		private Vector2 _referenceResolution;

		/// <summary>
		/// Last slide tweens of the two login pages, kept so SetLoginPage can kill them before
		/// starting new ones.
		/// </summary>
		private Tween _loginTween;
		private Tween _passwordTween;

		public event Action OnLoadingScreenOn;

		public enum LoginPage {
			Login,
			ResetPassword
		}

		/// <summary>
		/// The page that SetLoginPage showed last.
		/// </summary>
		public LoginPage CurrentLoginPage { get; private set; }

		public void Init() {
			ToggleBackground(true);
			SetTheme(ApplicationSettings.Theme.UiStyle);

			VersionText.text = GetVersionText();

			LoadingSettingsPanel.Init();
			LoadingPanel.Init();
			UpdatePanel.Init();

			ShowLogInScreen();

			// The warning panel starts hidden; CheckDotNetVersion turns it on only when it is
			// needed.
			DotNetWarningPanel.gameObject.SetActive(false);
			CheckDotNetVersion();

			// Read after the panels are set up and before SetMediumScale, which writes a scaled
			// value back to this same CanvasScaler.
			_referenceResolution = gameObject.GetComponent<CanvasScaler>().referenceResolution;

			// Force resolution to Medium, for a more natural resolution display
			SetMediumScale(true);

			SessionManager.Instance.OnSignInFinished += ShowLoadingScreen;
			SceneInitBase.OnInitializationFinished += DestroyCanvas;
		}

		/// <summary>
		/// Builds the label from Application.version plus a build-type hint: a beta build gets "v."
		/// + version + " (beta)". Other build types keep the empty hint, which leaves a trailing
		/// space.
		/// </summary>
		private string GetVersionText() {
			var buildTypeHint = string.Empty;
			if (SceneInitBase.CurrentBuildType == SceneInitBase.BuildType.Development)
				buildTypeHint = "(development)";
			if (SceneInitBase.CurrentBuildType == SceneInitBase.BuildType.Beta)
				buildTypeHint = "(beta)";

			return "v." + Application.version + " " + buildTypeHint;
		}

		protected override void SetTheme(IUiStyle style) {
			BackgroundImage.color = style.UiDark;

			ApplicationLogo.sprite = style.Logo;

			VersionText.StyleText(TextType.Regular);

			LoadingPanel.SetTheme(style);

			LogInPanel.SetTheme(style);
			SendPwRequestPanel.SetTheme(style);
		}

		private void ToggleBackground(bool backgroundOn) => BackgroundImage.gameObject.SetActive(backgroundOn);

		/// <summary>
		/// Hides the loading panel, passes this canvas to both login pages, and snaps to the login
		/// page without animation.
		/// </summary>
		public void ShowLogInScreen() {
			LoadingPanel.gameObject.SetActive(false);

			SendPwRequestPanel.Init(this);

			LogInPanel.gameObject.SetActive(true);
			LogInPanel.Init(this);
			SetLoginPage(LoginPage.Login, tween: false);
		}

		/// <summary>
		/// Runs on SessionManager.OnSignInFinished. Swaps the logo and login panel for the loading
		/// panel with a "Loading..." header, then notifies OnLoadingScreenOn subscribers.
		/// </summary>
		private void ShowLoadingScreen() {
			ApplicationLogo.gameObject.SetActive(false);

			LogInPanel.gameObject.SetActive(false);
			LoadingPanel.gameObject.SetActive(true);
			LoadingPanel.UpdateLoadingHeaderText("Loading...");
			OnLoadingScreenOn?.Invoke();
		}

		/// <summary>
		/// The warning appears only in a Windows player and only when DotNetVersionTest reports
		/// that the needed version is not installed.
		/// </summary>
		private void CheckDotNetVersion() {
			if (Application.platform == RuntimePlatform.WindowsPlayer &&
				DotNetVersionTest.IsNeededVersionInstalled() == false) {
				DotNetWarningPanel.Init();
				DotNetWarningPanel.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Turns a preset into a multiplier for the stored reference resolution: small is 0.1 +
		/// 0.34·4 = 1.46, medium is 0.5 + 0.34·2 = 1.18 and large is 0.7 + 0.34 = 1.04. On a 960 by
		/// 720 base, medium gives 1132.8 by 849.6. The exact float comparisons match because
		/// callers pass the same readonly fields.
		/// </summary>
		private void SetCanvasScale(float value) {
			var widthScale = 0f;
			if (value == _smallScale)
				widthScale = _smallScale + _scaleRatio * 4;
			if (value == _mediumScale)
				widthScale = _mediumScale + _scaleRatio * 2;
			if (value == _largeScale)
				widthScale = _largeScale + _scaleRatio;

			var w = _referenceResolution.x * widthScale;
			var h = _referenceResolution.y * widthScale;

			gameObject.GetComponent<CanvasScaler>().referenceResolution = new Vector2(w, h);
		}

		/// <summary>
		/// Each preset setter applies its preset only when passed true; false leaves the canvas
		/// unchanged.
		/// </summary>
		private void SetSmallScale(bool on) {
			if (!on) return;
			SetCanvasScale(_smallScale);
		}

		private void SetMediumScale(bool on) {
			if (!on) return;
			SetCanvasScale(_mediumScale);
		}

		private void SetLargeScale(bool on) {
			if (!on) return;
			SetCanvasScale(_largeScale);
		}

		/// <summary>
		/// The shown page moves to x = 0, a hidden login page to -400 and a hidden reset page to
		/// +400. With tween, both pages fade and slide over 0.2 s with OutCubic. Without it,
		/// visibility switches at once and the zero-length tween jumps straight to the target.
		/// Running tweens are killed first so that quick switches don't leave two tweens driving
		/// the same anchor.
		/// </summary>
		public void SetLoginPage(LoginPage page, bool tween = true) {
			CurrentLoginPage = page;

			var loginFadeable = LogInPanel.EnsureComponent<FadeableElement>();
			var pwFadeable = SendPwRequestPanel.EnsureComponent<FadeableElement>();

			var loginShown = page == LoginPage.Login;
			var pwShown = page == LoginPage.ResetPassword;
			var loginX = loginShown ? 0 : -400;
			var pwX = pwShown ? 0 : 400;

			if (tween) {
				loginFadeable.SetVisible(loginShown);
				pwFadeable.SetVisible(pwShown);
			}
			else {
				loginFadeable.SetActiveImmediate(loginShown);
				pwFadeable.SetActiveImmediate(pwShown);
			}

			var dur = tween ? 0.2f : 0f;
			_loginTween?.Kill();
			_passwordTween?.Kill();
			var ease = Ease.OutCubic;
			_loginTween = loginFadeable.RectTr().DOAnchorPosX(loginX, dur).SetEase(ease);
			_passwordTween = pwFadeable.RectTr().DOAnchorPosX(pwX, dur).SetEase(ease);
		}
	}
}
