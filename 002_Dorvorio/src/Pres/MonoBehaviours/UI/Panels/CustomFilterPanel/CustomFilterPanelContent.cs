/*
 * Holds the serialized references to the advanced filters panel's buttons, scroll area, filter
 * drawer and visualization radio group, which CustomFilterPanel wires up. SetTheme applies one UI
 * style to all of them.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel.FilterControllers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.CustomFilterPanel
{
	public class CustomFilterPanelContent : MonoBehaviour
	{
		public Button CreateFilterButton;
		public Button ViewFiltersButton;
		public Button ActivateAllFilterButton;
		public Button DeactivateAllFilterButton;
		public ScrollRect ScrollRect;
		public DrawerRect FilterDrawer;
		public Button ShowHideButton;
		public Button HighlightFadeButton;
		public RadioButtonGroup FilterVisualizationRadioGroup;

		/// <summary>
		/// Called from CustomFilterPanel.SetTheme, both at init and whenever OnSetTheme fires.
		/// </summary>
		public void SetTheme(IUiStyle style)
		{
			CreateFilterButton.StyleSelectable(style, DropdownStyle.Regular);
			ViewFiltersButton.StyleSelectable(style, DropdownStyle.Regular);
			ScrollRect.StyleScrollRect(style, false);
			// The activate-all and deactivate-all buttons share the same dark button style.
			ActivateAllFilterButton.StyleButton(style, SelectableStyle.Dark, true);
			DeactivateAllFilterButton.StyleButton(style, SelectableStyle.Dark, true);
			FilterDrawer.SetTheme(style);
			FilterVisualizationRadioGroup.SetTheme(style);
		}
	}
}
