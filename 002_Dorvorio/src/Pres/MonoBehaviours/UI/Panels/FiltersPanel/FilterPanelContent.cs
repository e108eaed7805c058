/*
 * Holds inspector-assigned references for the quick filters area and applies theme styling to its
 * scroll view and header text.
 */
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel
{
	public class FilterPanelContent : MonoBehaviour
	{
		public ScrollRect ScrollRect;
		public Transform  QuickFiltersTransform;
		public TextMeshProUGUI QuickFiltersHeader;
		
		public void SetTheme(IUiStyle style)
		{
			ScrollRect.StyleScrollRect(style);
			QuickFiltersHeader.StyleTextCustomSize(12);
		}
	}
}
