/*
 * Pairs a RangeSlider with a Toggle that enables it, and forwards the slider's change and edit-end
 * events through OnValueChanged and OnEditEnd. SetActive dims and locks the slider when it is off.
 * Both events then report the slider's full Range instead of its selected Value.
 */
using System;
using DG.Tweening;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility {
	public class ToggleRangeSlider : MonoBehaviour {
		[SerializeField] private Toggle _toggle;
		[SerializeField] private TMP_Text _label;
		[SerializeField] private RangeSlider _slider; 
		[SerializeField] private CanvasGroup _canvasGroup;
		public Action<FloatRange> OnValueChanged, OnEditEnd;
		public bool IsActiveAndEnabled => isActiveAndEnabled;
		/// <summary>
		/// Reads as off while the component is inactive or disabled, even if the toggle itself is
		/// checked.
		/// </summary>
		public bool IsOn => _toggle.isOn && IsActiveAndEnabled;
		public RangeSlider Slider => _slider;

		[UsedImplicitly]
		private void Start() {
			_toggle.onValueChanged.AddListener(SetActive);
			_slider.OnEditEnd += () => OnEditEnd?.Invoke(_slider.Value);
			_slider.OnValueChange += range => OnValueChanged?.Invoke(range);
		}

		public void SetTheme(IUiStyle style) {
			ComponentStyling.StyleTextKeepSize(_label);
			ComponentStyling.StyleRangeSlider(_slider, style);	
		}
		
		public void SetActive(bool active) {
			// Fades to half opacity over 0.2 seconds when inactive and back to full opacity when
			// active.
			_canvasGroup.DOFade(active ? 1 : .5f, .2f);
			_slider.Interactible = active;

			// Example: with Range 0 to 10 and Value 2 to 5, an inactive slider reports 0 to 10.
			FloatRange affectedRange = active ? _slider.Value : _slider.Range;
			OnValueChanged?.Invoke(affectedRange);
			OnEditEnd?.Invoke(affectedRange);
			// The toggle's own listener already passes its current state, so the check only writes
			// isOn when SetActive is called from elsewhere.
			if (active != IsOn) { _toggle.isOn = active; }
		}
	}
}
