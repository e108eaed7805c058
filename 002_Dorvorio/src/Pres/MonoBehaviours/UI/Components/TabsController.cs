/*
 * Switches between tab panels, where each Tab pairs a Button with optional content. SetTab shows
 * only the chosen tab's content, styles the chosen button as PrimarySelected and the rest as
 * Primary, and reports the index through OnTabChanged. Start wires every button's click to SetTab,
 * deferred one frame through InputHandler, and then applies the stored index. SetTheme remembers
 * the style so that SetTab can reapply it.
 */
using System;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Styling;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components {
public class TabsController : MonoBehaviour {
	[SerializeField] Tab[] _tabs;
	[SerializeField] Image _border;
	public Tab[] Tabs => _tabs;

	/// <summary>
	/// Defaults to 0 and is applied in Start, so a SetTab call made before Start is kept.
	/// </summary>
	int _tabIndex;
	public Action<int> OnTabChanged;
	IUiStyle _style;
	[Serializable]
	public struct Tab {
		public Button Button;
		public RectTransform Content;
	}

	[UsedImplicitly]
	void Start() {
		for (var index = 0; index < _tabs.Length; index++) {
			var tab = _tabs[index];
			// Copies the loop index so each listener captures its own tab number.
			var i = index;
			tab.Button.onClick.AddListener(() => {
				InputHandler.Instance.CallNextFrame(() => {
					SetTab(i);
				});
			});
		}
		
		SetTab(_tabIndex);
	}

	public void InitTabs(string[] tabs) {
		InitTabs(tabs.Select((t) => new IconLabelPair(t, null)).ToArray());
	}

	public void InitTabs(IconLabelPair[] tabs) {
	}

	public void SetTheme(IUiStyle style, Color? bgBlendColor = null) {
		_style = style;
		for (int i = 0; i < _tabs.Length; i++) {
			var isSelected = _tabIndex == i;
			var button = _tabs[i].Button;
			button.SetSelectableColors(isSelected ? SelectableStyle.PrimarySelected : SelectableStyle.Primary);
			button.GetComponent<MultiGraphicsColorTintSelectable>().ForceRefreshColors(false);
		}
		_border.StyleBorder(style, bgBlendColor);
	}

	/// <summary>
	/// The index is stored even when there are no tabs. An out-of-range index hides all content and
	/// styles no button as selected.
	/// </summary>
	public void SetTab(int index) {
		_tabIndex = index;
		if (_tabs.Length == 0) {
			return;
		}

		for (int i = 0; i < _tabs.Length; i++) {
			var tab = _tabs[i];
			if (tab.Content != null) {
				tab.Content.gameObject.SetActive(index == i);
			}
		}
		
		SetTheme(_style);

		OnTabChanged?.Invoke(index);

	}

	public void SetTabInteractible(int tabIndex, bool interactible) {
		// Throws if tabIndex is outside _tabs.
		_tabs[tabIndex].Button.interactable = interactible;
	}
}
}
