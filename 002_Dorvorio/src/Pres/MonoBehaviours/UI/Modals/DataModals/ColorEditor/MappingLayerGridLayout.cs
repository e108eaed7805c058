/*
 * Lays out one pooled ColorSectionOptionDrawer per section name, sorted, with an optional search
 * field that filters them by label. BaseInit must run before the pool is used, and InitLayout
 * calls it once, lazily. InitLayout returns the current drawers to the pool, then re-adds drawers,
 * reusing a pooled one whose label matches. A reused drawer has its open color section drawer and
 * sub-option deactivated. The ColorDataModal stack-view toggle switches the first drawer's active
 * section between a library grid and a single mapping grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.ColorScheme;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.Theme;
using Sirenix.Utilities;
using TMPro;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor
{
	public class MappingLayerGridLayout : MonoBehaviour
	{
		[SerializeField] private ColorSectionOptionDrawer _itemPrefab = null;
		[Header("Optional search-field")]
		[SerializeField] private TMP_InputField _searchField = null;
		[SerializeField] private Button _clearSearchButton = null;
		
		private RectTransform _rectTr = null;
		private Pool<ColorSectionOptionDrawer> _itemPool = null;
		private readonly List<ColorSectionOptionDrawer> _activeItems = new List<ColorSectionOptionDrawer>();
		
		private ColorDataModal _colorModal;
		private bool _baseInitialized;
		public RectTransform RectTr => _rectTr ??= gameObject.GetComponent<RectTransform>();

		/// <summary>
		/// Guarded so the pool and listeners are created only once, even though InitLayout runs on
		/// each rebuild.
		/// </summary>
		private void BaseInit()
		{
			if (_baseInitialized)
			{
				return;
			}
			_baseInitialized = true;
			// The pool creates drawers under this object, does nothing on get, and deactivates
			// them on release.
			_itemPool = new Pool<ColorSectionOptionDrawer>(
				() => Instantiate(_itemPrefab, RectTr),
				(ColorSectionOptionDrawer i) => { },
				(ColorSectionOptionDrawer i) => { i.gameObject.SetActive(false); });

			if (_searchField)
			{
				_searchField.onValueChanged.AddListener(SearchOptions);
				_clearSearchButton.onClick.AddListener(ClearSearch);
			}

			_colorModal = UiManager.Instance.Modals.GetModal<ColorDataModal>();
		}
		
		
		public void InitLayout(IEnumerable<string> sectionName)
		{
			List<string> originalListOfSectionNames = sectionName.ToList(); 
			// Reuses the input when it is already an array, so Array.Sort can then reorder the
			// caller's array in place.
			string[] sortedSectionNameArray = sectionName as string[] ?? originalListOfSectionNames.ToArray();
			Array.Sort(sortedSectionNameArray);
			
			BaseInit();
			
			Clear();

			foreach (string item in sortedSectionNameArray) 
			{
				// Looks for a pooled drawer whose label matches ignoring case, so an existing
				// drawer keeps its state instead of being rebuilt.
				var drawer = _itemPool.GetAllPooled().FirstOrDefault(drawer => string.Equals(drawer.Label, item, StringComparison.CurrentCultureIgnoreCase));

				if (drawer == null)
				{
					drawer = _itemPool.Get();
 
					drawer.Init(item);
					drawer.SetDrawerOpen(false);
				}
				else
				{
					//Only clear items if reusing
					
					var drawerActive = drawer.GetActiveColorSectionDrawer();
					var suboptionDrawerActive = drawer.GetActiveSubOption();
					if (drawerActive != null)
					{
						drawer.DeactivateColorSectionDrawer();
					}
					if (suboptionDrawerActive != null)
					{
						suboptionDrawerActive.DeactivateSubOption();
					}

				}

				// Moving each drawer to the end in sorted order makes the sibling order match the
				// alphabetical order.
				drawer.RectTr().SetAsLastSibling();
				drawer.gameObject.SetActive(true);
				drawer.SetDrawerOpen(false);
				_activeItems.Add(drawer);
			}
			// Subscribed on every InitLayout call without being removed, so ToggleStackView can be
			// attached more than once.
			_colorModal.OnToggleStackView += ToggleStackView;
			
			// Re-applies any existing search text so a rebuilt list stays filtered.
			if (_searchField && !string.IsNullOrEmpty(_searchField.text))
			{
				SearchOptions(_searchField.text);
			}
		}

		private void ToggleStackView(bool isOn)
		{
			// Only the first active drawer is checked, and each step returns early when there is
			// no active section, layout items or sub-option.
			var firstItem = _activeItems.FirstOrDefault();
			var activeColorSectionDrawer = firstItem.GetActiveColorSectionDrawer();

			if (activeColorSectionDrawer == null)
			{
				return;
			}

			if (activeColorSectionDrawer.GetSubOptionLayout().LayoutUiItems == null)
			{
				return;
			}
			var subOption = activeColorSectionDrawer.GetSubOptionLayout().LayoutUiItems.FirstOrDefault().GetActiveSubOption();

			if (subOption == null)
			{
				return;
			}
			
			if (isOn)
			{
				// On shows the library grid for the sub-option's mapping; off shows the grid for
				// that single mapping.
				activeColorSectionDrawer.RefreshLibraryColorGrid(subOption.ColorMap.Mapping);
			}
			else
			{
				activeColorSectionDrawer.GenerateSingleMappingColorGrid(subOption.ColorMap.Mapping);
			}
		}

		public void SetTheme(IUiStyle style)
		{
			foreach (ColorSectionOptionDrawer item in _activeItems)
			{
				item.SetTheme(style);
			}

			if (_searchField)
			{
				_searchField.StyleInputField(style);
				_clearSearchButton.StyleButton(style, SelectableStyle.Icon, true);
			}
		}

		private void ClearSearch()
		{
			SearchOptions(string.Empty);
		}

		private void SearchOptions(string searchText)
		{
			// Empty or whitespace text shows every drawer and hides the clear button.
			bool noSearch = searchText.IsNullOrWhitespace();
			_searchField.SetTextWithoutNotify(searchText);
			_clearSearchButton?.gameObject.SetActive(!noSearch);

			foreach (var option in _activeItems)
			{
				// Matching is a lowercase substring test, so the query "oil" shows a label such as
				// "Soil".
				bool optionVisible = noSearch || option.Label.ToLower().Contains(searchText.ToLower());
				option.gameObject.SetActive(optionVisible);
			}

			LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
		}

		public IEnumerable<ColorSectionOptionDrawer> GetActiveMenu()
		{
			return _activeItems;
		}

		public void Clear()
		{
			// Returns all active drawers to the pool, which deactivates them, and empties the
			// active list.
			_activeItems.ReturnToPoolAndClear(_itemPool);
		}
	}
}
