/*
 * Shows or hides an indicator made of a background and either an add or a remove icon.
 * SetIndicator activates the object and only the icon that matches the type. SetTheme colors the
 * background and both icons from the UI style.
 */
using Dorvorio.Pres.Theme;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility {
	public class ToolEditIndicator : MonoBehaviour {
		private RectTransform _rectTr;
		[SerializeField] private Image _bg, _add, _remove;
		/// <summary>
		/// Looks up the RectTransform on first access and caches it.
		/// </summary>
		public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();

		public void SetIndicator(IndicatorType type) {
			gameObject.SetActive(true);
			_add.gameObject.SetActive(type == IndicatorType.Add);
			_remove.gameObject.SetActive(type == IndicatorType.Remove);
		}
		
		public void HideIndicator() {
			gameObject.SetActive(false);
		}

		public void SetTheme(IUiStyle style) {
			_bg.color = style.UiActivePrimary;
			_add.color = style.IconColor;
			_remove.color = style.IconColor;
		}
		
		public enum IndicatorType {
			Add = 0,
			Remove = 1
		}
	}
}
