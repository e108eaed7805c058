/*
 * Swaps a Toggle's target Image between an on and an off sprite as the toggle changes, using
 * either sprites assigned in the inspector or the current theme's checkbox icons. Init runs once
 * the scene is initialized and subscribes to value changes. If no custom sprite is assigned, it
 * also follows theme changes and stores the matching unsubscribe in _onDestroy, which OnDestroy
 * runs. UpdateSprite hides the image by setting its alpha to zero whenever the sprite for the
 * current state is null.
 */
using System;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility {
	public class ToggleButtonSpriteSwap : MonoBehaviour {
		private Toggle _toggle;
		[Header("Custom sprites. Keep all unassigned to use theme")]
		[SerializeField] private Sprite _offSprite;
		[SerializeField] private Sprite _onSprite, _hoverSprite;
		private bool _usingCustomSprites;
		private Action _onDestroy;

		/// <summary>
		/// Looks up the Toggle on the same GameObject on first use and caches it.
		/// </summary>
		private Toggle Toggle => _toggle ??= GetComponent<Toggle>();
		/// <summary>
		/// Image on the toggle's target graphic, or null when there is no toggle or target graphic.
		/// </summary>
		private Image TargetImage => Toggle != null ? Toggle.targetGraphic?.GetComponent<Image>() : null;
		private Sprite OffSprite => _offSprite;
		private Sprite OnSprite => _onSprite;
		private Sprite HoverSprite => _hoverSprite;

		public void Start() {
			SceneInitBase.CallOnInitialized(Init);
		}

		private void Init() {
			// SetTheme will NRE if something is missing. This assert avoids that spam.
			if (!Toggle) { return; }
			
			Toggle.onValueChanged.AddListener(OnToggleValueChanged);
			// Assigning any one sprite switches to custom mode, so unassigned custom sprites stay
			// null and that state shows a transparent image.
			_usingCustomSprites = _offSprite || _onSprite || _hoverSprite;
			if (!_usingCustomSprites) {
				Action<ITheme> setThemeAction = theme => SetTheme(theme.UiStyle);
				ApplicationSettings.OnSetTheme += setThemeAction;
				// The lambda is held in a local so that this same delegate instance can be removed
				// from OnSetTheme when the component is destroyed.
				_onDestroy += () => ApplicationSettings.OnSetTheme -= setThemeAction;
				SetTheme(ApplicationSettings.Theme.UiStyle);
				// SetTheme already calls UpdateSprite once the theme sprites are assigned; this
				// second call keeps the sprite in step with the toggle state.
				UpdateSprite();
			} else {
				UpdateSprite();
			}
		}

		public void SetTheme(IUiStyle style) {
			ComponentStyling.SetSelectableColors(Toggle, SelectableStyle.Icon);
			TargetImage.color = style.IconColor;
			// In custom mode the theme never overwrites the sprites; only the selectable colors
			// and the icon color come from it.
			if (_usingCustomSprites) { UpdateSprite(); return; }
			_onSprite = style.UiIcons.CheckboxChecked;
			_offSprite = style.UiIcons.CheckboxUnchecked;
			if (!TargetImage) {
				Debug.LogError("ToggleButtonSpriteSwap Theme-bug hotfix");
				return;
			}
			TargetImage.preserveAspect = true;
			UpdateSprite();
		}

		public void RefreshSprites() {
			SetTheme(ApplicationSettings.Theme.UiStyle);
		}
		
		private void OnToggleValueChanged(bool isOn) {
			UpdateSprite();
		}

		/// <summary>
		/// The hover sprite lasts only until the next UpdateSprite call, for example on the next
		/// value change.
		/// </summary>
		public void SetHoverSprite() {
			if (TargetImage) { TargetImage.sprite = _hoverSprite; }
		}

		public void UpdateSprite() {
			if (Toggle == null || TargetImage == null) {
				Debug.LogError("Cannot update toggle sprite, missing references");
				return;
			}

			TargetImage.sprite = Toggle.isOn ? _onSprite : _offSprite;
			// Alpha becomes 0 when there is no sprite for the current state, so Unity does not
			// draw the empty Image as a plain rectangle.
			TargetImage.color =
				TargetImage.color.Alpha(TargetImage.sprite == null ? 0 : 1);
		}

		[UsedImplicitly]
		private void OnDestroy() {
			// Runs the theme unsubscription that Init registered, if any.
			_onDestroy?.Invoke();
		}
	}
}
