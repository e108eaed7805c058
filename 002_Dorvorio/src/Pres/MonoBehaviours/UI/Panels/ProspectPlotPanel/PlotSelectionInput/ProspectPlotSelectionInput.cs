/*
 * Selection list of plottable prospect attributes. It sorts each attribute into a
 * resources-totals, resources, probability or parameters section and lets the user narrow choices
 * by unit symbol. BaseInit2 runs once to create an item pool and bind fixed rows to known names.
 * SetLayout rebuilds everything for a new property array and routes two paths into FilterUnit:
 * selecting a property filters to its unit, and picking a unit filters directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.NOD.Prospect;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.ProspectPlotPanel.PlotSelectionInput
{
	public class ProspectPlotSelectionInput : AbstractListSelectionInput<PlottableProspectAttributeValue, IconTextItem>
	{
		[Header("Units")]
		[SerializeField] private TMP_Text _unitLabel;
		[SerializeField] private ListSelectionInput _unitSelection;
		
		[Header("Table")]
		[SerializeField] private PlainDrawerRect _resourcesDrawer;
		[SerializeField] private RectTransform _resourcesTotalsLayout;
		[SerializeField] private RectTransform _resourcesLayout;
		[SerializeField] private PlainDrawerRect _probabilityDrawer;
		[SerializeField] private RectTransform _probabilityLayout;
		[SerializeField] private PlainDrawerRect _parametersDrawer;
		[SerializeField] private FlexVerticalLayout _parametersLayout;

		[Header("Prefabs")] 
		[SerializeField] private IconTextItem _itemPrefab;
		
		[Header("Stylables")] 
		[SerializeField]  private TMP_Text[] _text;
		[SerializeField] private Image[] _borders;

		private readonly Dictionary<string, IconTextItem> _fixedResourcesTotalsLayout = new();
		private readonly Dictionary<string, IconTextItem> _fixedResourcesLayout = new();
		private readonly Dictionary<string, IconTextItem> _fixedProbabilityLayout = new();
		private readonly List<IconTextItem> _activeParameterItems = new();

		private Pool<IconTextItem> _itemPool;
		
		protected override void BaseInit2()
		{
			// The pool doubles as the already-initialised flag, so later calls leave the fixed
			// rows and drawers untouched.
			if (_itemPool != null) return;
			
			_itemPool = new Pool<IconTextItem>(
				() => Instantiate(_itemPrefab, _parametersLayout.RectTr),
				_ => { },
				i => i.gameObject.SetActive(false)
				);
			
			_unitSelection.SetSelectionType(SelectionType.SingleAndNone);
			
			_fixedResourcesTotalsLayout.Clear();
			_fixedResourcesLayout.Clear();
			_fixedProbabilityLayout.Clear();

			string[] resourcesTotals = new []
			{
				"(in place) Total HC volume",
				"(in place) Total HC volume risked",
				"(recoverable) Total HC volume",
				"(recoverable) Total HC volume risked",
			};
			
			string[] resources = new []
			{
				"(in place) Oil main phase",
				"(in place) Oil associated phase",
				"(in place) Gas main phase",
				"(in place) Gas associated phase",
				"(recoverable) Oil main phase",
				"(recoverable) Oil associated phase",
				"(recoverable) Gas main phase",
				"(recoverable) Gas associated phase"
			};
			
			string[] probabilities = new []
			{
				"Total case",
				"Oil case",
				"Gas case",
				"Oil and gas case",
				"Reservoir (P1)",
				"Trap (P2)",
				"Charge (P3)",
				"Retention (P4)"
			};
			
			// The i-th child of each layout is bound to the i-th name, so the scene's child order
			// must match these arrays. Each layout also needs at least that many children, or
			// GetChild throws. All fixed rows start hidden until an attribute claims them.
			for (int i = 0; i < resourcesTotals.Length; i++)
			{
				string name = resourcesTotals[i];
				IconTextItem icon = _resourcesTotalsLayout.GetChild(i).GetComponent<IconTextItem>();
				icon.gameObject.SetActive(false);
				_fixedResourcesTotalsLayout.Add(name, icon);
			}
			for (int i = 0; i < resources.Length; i++)
			{
				string name = resources[i];
				IconTextItem icon = _resourcesLayout.GetChild(i).GetComponent<IconTextItem>();
				icon.gameObject.SetActive(false);
				_fixedResourcesLayout.Add(name, icon);
			}
			for (int i = 0; i < probabilities.Length; i++)
			{
				string name = probabilities[i];
				IconTextItem icon = _probabilityLayout.GetChild(i).GetComponent<IconTextItem>();
				icon.gameObject.SetActive(false);
				_fixedProbabilityLayout.Add(name, icon);
			}

			_resourcesDrawer.Init("Resources", true);
			_probabilityDrawer.Init("Probability", true);
			_parametersDrawer.Init("Parameters", true);
		}

		public void SetLayout(PlottableProspectAttributeValue[] properties)
		{
			// The old handler is dropped before InitLayout and one is added after. This keeps a
			// single unit-filter handler instead of adding one more per call.
			OnSelectedChanged = null;

			// Example: unit symbols m, m and % give units [m, %]. _unitToProperties then maps m to
			// the first two attribute names and % to the third.
			string[] units = properties.Select(p => p.GetUnitSymbol()).Distinct().ToArray();
			_unitToProperties.Clear();
			
			foreach (string unit in units)
				_unitToProperties.Add(unit, properties.Where(p => p.GetUnitSymbol() == unit).Select(p => p.AttributeName).ToArray());

			// Pooled rows go back to the pool and fixed rows are hidden, so nothing from the
			// previous property set lingers. GetAndInitUiItem shows again only the rows it claims.
			_activeParameterItems.ReturnToPoolAndClear(_itemPool);

			foreach (Dictionary<string, IconTextItem> fixedLayout in new []
			         {
				         _fixedResourcesTotalsLayout, _fixedResourcesLayout, _fixedProbabilityLayout
			         })
			{
				foreach (IconTextItem item in fixedLayout.Values)
				{
					item.gameObject.SetActive(false);
				}
			}
			
			InitLayout(properties);

			OnSelectedChanged += (prop, selected) =>
			{
				if (selected)
					FilterUnit(prop.GetUnitSymbol());
			};

			_parametersLayout.SetChildrenAuto(true);
			LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);

			// The unit handler is detached while the unit list is rebuilt, so any selection change
			// raised then does not reach FilterUnit. It is reattached once the list is in place.
			_unitSelection.OnSelectionChanged = null;
			_unitSelection.SetLayout(units);
			_unitSelection.RectTr.SetOffset(new RectOffset(30, 0, 0, 0));
			_unitSelection.OnSelectionChanged = FilterUnit;
			
			// Forcing an empty unit clears the filter even when _currentUnit is already empty, so
			// every row starts interactable.
			FilterUnit(string.Empty, true);

			SetTheme(ApplicationSettings.Theme.UiStyle);
		}

		protected override void SetTheme2(IUiStyle style)
		{
			_unitLabel.StyleText();
			_unitSelection.SetTheme(style);

			foreach (var drawerRect in new []{_resourcesDrawer, _parametersDrawer, _probabilityDrawer})
			{
				drawerRect.SetTheme(style);
			}
		}

		/// <summary>
		/// Sections are chosen from the raw attribute name, while the fixed-row lookup uses its
		/// display name. Example: "Resources (in place) Total HC volume" contains "total" once
		/// lower-cased, so it goes under the totals layout. "Resources (in place) Oil main phase"
		/// goes under the resources layout, and "Temperature top res." under the parameters layout.
		/// </summary>
		protected override IconTextItem GetAndInitUiItem(PlottableProspectAttributeValue item)
		{
			string itemName = item.AttributeName;
			string trimmedDisplayText = ProspectAttributeFormatter.GetDisplayName(itemName);

			RectTransform GetParent()
			{
				if (itemName.StartsWith("Resources"))
				{
					if (!itemName.ToLower().Contains("total"))
						return _resourcesLayout;

					return _resourcesTotalsLayout;
				}
				
				if (itemName.StartsWith("Probability"))
					return _probabilityLayout;

				return _parametersLayout.RectTr;
			}
			
			IconTextItem GetItem()
			{
				foreach (Dictionary<string,IconTextItem> fixedLayout in new []
				         {
					         _fixedResourcesTotalsLayout, _fixedResourcesLayout, _fixedProbabilityLayout
				         })
				{
					foreach (KeyValuePair<string,IconTextItem> kvp in fixedLayout)
					{
						// Matching ignores case. A display name that matches no fixed row takes a
						// pooled row instead, placed last and tracked so the next SetLayout
						// returns it.
						if (string.Equals(kvp.Key, trimmedDisplayText, StringComparison.InvariantCultureIgnoreCase))
							return kvp.Value;
					}
				}
				IconTextItem i = _itemPool.Get();
				i.RectTr.SetAsLastSibling();
				_activeParameterItems.Add(i);
				return i;
			}

			IconTextItem instance = GetItem().Init(null, trimmedDisplayText);
			instance.SetInteractableVisuals(true);
			instance.RectTr.SetParent(GetParent());
			instance.gameObject.SetActive(true);
			return instance;
		}

		private void FilterUnit(IEnumerable<IconLabelPair> selection)
		{
			FilterUnit(selection?.FirstOrDefault()?.Label);
		}

		private void ResetUnit()
		{
			FilterUnit(string.Empty);
		}

		private string _currentUnit;
		private bool _unitFilterInProgress = false;
		/// <summary>
		/// _unitFilterInProgress makes a re-entrant call return at once. The selection calls below
		/// may lead back here through the handlers set in SetLayout.
		/// </summary>
		private void FilterUnit(string unit, bool force = false)
		{
			if (_unitFilterInProgress) return;
			_unitFilterInProgress = true;
			
			// Repeating the current unit does nothing unless force is set. The flag is cleared on
			// this early exit too, or every later call would be ignored.
			if (!force && _currentUnit == unit)
			{
				_unitFilterInProgress = false;
				return;
			}

			_currentUnit = unit;
			// A null or empty unit means no filter: the selection is cleared and every row shows
			// as interactable.
			bool noUnitFilter = unit.IsNullOrEmpty();
			
			if (HasSelection)
			{
				if(noUnitFilter)
					ClearSelection();
				else
					SetSelected(Selection.Where(p => p.GetUnitSymbol() == unit), false);
			}
			
			foreach (KeyValuePair<PlottableProspectAttributeValue,IconTextItem> kvp in UiItems)
			{
				// Example: with unit "m", rows of "m" properties look interactable and "%" rows
				// are dimmed. With no unit, all rows look interactable.
				kvp.Value.SetInteractableVisuals(noUnitFilter || unit == kvp.Key.GetUnitSymbol());
			}

			// Selects the unit entry whose label equals the unit, or passes null when none
			// matches, as with an empty unit.
			_unitSelection.SetSelected(_unitSelection.LayoutItems.FirstOrDefault(p => p.Label == unit));
			
			_unitFilterInProgress = false;
		}

		protected override bool MatchesSearch(PlottableProspectAttributeValue item, string searchText)
		{
			// Case-insensitive substring match on the raw attribute name. An empty search text
			// matches every item.
			return item.AttributeName.ToLower().Contains(searchText.ToLower());
		}

		/// <summary>
		/// Sample attribute names in the forms GetAndInitUiItem sorts. Those without a Resources or
		/// Probability prefix land in the parameters section.
		/// </summary>
		public static string[] TestData => new[]
		{
			"Resources (in place) Total HC volume",
			"Resources (in place) Total HC volume risked",
			"Resources (in place) Oil main phase",
			"Resources (in place) Oil associated phase",
			"Resources (in place) Gas main phase",
			"Resources (in place) Gas associated phase",
			"Resources (recoverable) Total HC volume",
			"Resources (recoverable) Total HC volume risked",
			"Resources (recoverable) Oil main phase",
			"Resources (recoverable) Oil associated phase",
			"Resources (recoverable) Gas main phase",
			"Resources (recoverable) Gas associated phase",

			"Probability: Oil and gas case",
			"Probability: Oil case",
			"Probability: Gas case",
			"Probability: Total case",
			"Probability: Reservoir(P1)",
			"Probability: Trap(P2)",
			"Probability: Charge(P3)",
			"Probability: Retention(P4)",
			
			"Parameters: Depth to top of prospect",
			"Parameters: Area of closure",
			"Parameters: Reservoir thickness",
			"Parameters: HC column in prospect",
			"Parameters: Gross rock vol.",
			"Parameters: Net / gross",
			"Parameters: Porosity",
			"Parameters: Permeability",
			"Parameters: Bg",
			"Parameters: 1 / Bo",
			"Parameters: GOR free gas",
			"Parameters: GOR oil",
			"Parameters: Recov.factor oil main phase",
			"Parameters: Recov.factor gas ass.phase",
			"Parameters: Recov.factor gas main phase",
			"Parameters: Recov.factor liquid ass.phase",
			"Temperature top res.",
			"Pressure top res.",
			"Water Depth Meter MSL"
		};

		private Dictionary<string, string[]> _unitToProperties = new Dictionary<string, string[]>();
	}
}
