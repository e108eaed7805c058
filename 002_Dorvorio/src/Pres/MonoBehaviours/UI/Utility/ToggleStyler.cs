/*
 * Restyles a Toggle's icon from the current theme once the scene is initialized, and again on
 * every value change, raising OnStyled with the new state after each restyle. After setup the
 * toggle is disabled and then re-enabled on the next frame through InputHandler.
 */
using System;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility {
	// Applies theming to the iconbutton if it's a toggle. Attach to those when handling the toggle logic separately.
	public class ToggleStyler : MonoBehaviour {
		public Action<bool> OnStyled;
		/// <summary>
		/// Passed to StyleIconToggle together with OverrideColor each time the toggle is styled.
		/// </summary>
		public bool OverrideSprites;
		public bool OverrideColor;
		
		[UsedImplicitly]
		private void Awake() {
			SceneInitBase.CallOnInitialized(() => {
				Toggle toggle = GetComponent<Toggle>();
				Style();
				toggle.onValueChanged.AddListener(isOn => {
					Style();
					OnStyled?.Invoke(isOn);
				});
				
				void Style() {
					ComponentStyling.StyleIconToggle(toggle, ApplicationSettings.Theme.UiStyle,
						OverrideColor, OverrideSprites);
				}
				
				toggle.enabled = false;
				
				InputHandler.Instance.CallNextFrame(() => {
					toggle.enabled = true;
				});
			});
		}
	}
}
