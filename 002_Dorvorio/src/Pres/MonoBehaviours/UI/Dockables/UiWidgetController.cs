/*
 * Drives a widget's toolbar, which holds close, drag and settings buttons and a lock toggle.
 * Locking hides the drag, close and settings buttons, swaps the lock icon, raises OnLockedChange
 * and reapplies visibility. Visibility fades the CanvasGroup in and out, and the object is
 * deactivated once a fade-out completes. The listeners and the theme are set up on the first
 * enable.
 */
using System;
using DG.Tweening;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Preferences;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables
{
	public class UiWidgetController : MonoBehaviour
	{
		[SerializeField] private Button _closeButton;
		[SerializeField] private Button _dragButton;
		[SerializeField] private Button _settingsButton;
		[SerializeField] private Toggle _lockToggle;
		[Space]
		[SerializeField] private Image _lockIcon;
		[SerializeField] private Sprite _lockedSprite;
		[SerializeField] private Sprite _unlockedSprite;


		// Components
		private RectTransform _rectTr;
		public Button CloseButton => _closeButton;
		public Button DragButton => _dragButton;
		public Button SettingsButton => _settingsButton;
		public Toggle LockToggle => _lockToggle;

		/// <summary>
		/// Looked up once and then cached.
		/// </summary>
		public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();
		/// <summary>
		/// Looked up on every access; SetVisible needs a CanvasGroup on this object.
		/// </summary>
		public CanvasGroup CanvasGroup => GetComponent<CanvasGroup>();
		public bool IsLocked { get; private set; }
		public bool HasSettings { get; set; }
		private bool _isVisible;


		public Action<bool> OnLockedChange;

		[UsedImplicitly]
		private void OnEnable()
		{
			// Listeners are wired only once. After that, the lock state is taken from the toggle
			// without writing back to it.
			if (!_isInitialized) Init();
			SetLocked(LockToggle.isOn, false);
		}


		private bool _isInitialized;
		public void Init()
		{
			SettingsButton.onClick.AddListener(() => PreferencesModal.OpenAtTab(Tab.Widgets));
			// syncToggle is false because the toggle already holds the new value.
			LockToggle.onValueChanged.AddListener((on) => SetLocked(on, false));

			_isInitialized = true;
			SetTheme(ApplicationSettings.Theme.UiStyle);
		}

		public void SetTheme(IUiStyle style)
		{
			GetComponent<Image>().color = style.UiDark.Alpha(0.8f);
			LockToggle.SetSelectableColors(SelectableStyle.Icon);
			DragButton.SetSelectableColors(SelectableStyle.Icon);
			SettingsButton.SetSelectableColors(SelectableStyle.Icon);
			CloseButton.SetSelectableColors(SelectableStyle.Icon);
		}

		public void SetAlignment(Alignment alignment)
		{

		}

		/// <summary>
		/// The settings button shows only when the widget is unlocked and HasSettings is true.
		/// </summary>
		public void RefreshSettingsButton() => SettingsButton.gameObject.SetActive(!LockToggle.isOn && HasSettings);

		public void SetLocked(bool locked, bool syncToggle = true)
		{
			if (syncToggle) LockToggle.isOn = locked;
			DragButton.gameObject.SetActive(!locked);
			RefreshSettingsButton();
			CloseButton.gameObject.SetActive(!locked);

			_lockIcon.sprite = locked ? _lockedSprite : _unlockedSprite;
			IsLocked = locked;
			OnLockedChange?.Invoke(IsLocked);
			// Reapplies the fade so the alpha matches the new lock state. _isVisible starts false,
			// so until SetVisible(true) is called this fades the widget out and deactivates it.
			SetVisible(_isVisible);

			// Unselect in event system if its one of the buttons
			var currentSelectedObject = EventSystem.current;
			if (currentSelectedObject.currentSelectedGameObject == CloseButton.gameObject ||
				currentSelectedObject.currentSelectedGameObject == DragButton.gameObject ||
				currentSelectedObject.currentSelectedGameObject == SettingsButton.gameObject ||
				currentSelectedObject.currentSelectedGameObject == LockToggle.gameObject)
			{
				currentSelectedObject.SetSelectedGameObject(null);
			}
		}


		public void SetVisible(bool isVisible)
		{
			_isVisible = isVisible;
			if (isVisible) 
				gameObject.SetActive(true);
			// Killing running tweens stops an earlier fade-out's completion callback from
			// deactivating the object after it was shown again.
			CanvasGroup.DOKill();
			// Target alpha is 0 when hidden, 0.5 when visible and locked, and 1 when visible and
			// unlocked, reached over 0.2 seconds.
			CanvasGroup
			.DOFade(isVisible ? IsLocked ? .5f : 1f : 0f, .2f)
			.OnComplete(() =>
			{
				if (!isVisible)
					gameObject.SetActive(false);
			});
		}
	}
}
