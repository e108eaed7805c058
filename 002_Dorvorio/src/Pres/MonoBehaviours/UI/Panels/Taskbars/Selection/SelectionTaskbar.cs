/*
 * A taskbar that appears while there is a selection, a custom visibility override or an active
 * filter. It shows selection actions, a visibility mode switch and reset buttons for each of
 * these. InitBase must run once to wire the bar to SelectionManager, TagsManager, ContentManager,
 * FilterManager and its own buttons. Each selection change groups the selected map objects by data
 * type and keeps exactly one pooled DataTypeOptionsDrawer per present type. It also enables the
 * production profile and ownership actions to match and resets the visibility mode to None. Three
 * flags, each set by its own handler, are combined in RefreshTaskbarActive to decide whether the
 * bar and its two separator borders show.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Import.DocumentImport;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Ownership;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Inspector;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DataType = Dorvorio.Shared.Models.Internal.DataManagement.DataType;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.Selection
{
	public class SelectionTaskbar : TaskbarBase
	{
		/// <summary>
		/// Fixed height of 28.
		/// </summary>
		public override float TaskbarHeight { get; } = 28;
		
		[SerializeField] private Image _bg;
		
		[Header("Selection")]
		[SerializeField] private RectTransform _selectionContainer;
		[SerializeField] private DrawerRect _selectionDrawer;
		[SerializeField] private RectTransform _selectionActionDrawersContainer;
		[SerializeField] private DataTypeOptionsDrawer _dataTypeOptionsDrawerPrefab;
		[SerializeField] private Button _clearSelectionButton;
		
		[Space]
		[SerializeField] private Button _openAttributeTableButton;
		[SerializeField] private Button _openOwnershipsButton;
		[SerializeField] private Button _openProductionProfilesButton;
		
		/// <summary>
		/// Values are TagVisibilityControlType cast to int; its second and third children get the
		/// show-only and hide tooltips in InitBase.
		/// </summary>
		[SerializeField] private RadioButtonGroup _visibilityRadioButtons;

		[Header("Custom visibility")]
		[SerializeField] private RectTransform _customVisibilityContainer;
		[SerializeField] private Button _resetCustomVisibilityButton;
		
		[Header("Active Filter visibility")]
		[SerializeField] private RectTransform _activeFilterIndicatorContainer;
		[SerializeField] private Button _resetAllActiveFiltersButton;

		[Header("Other ui elements")]
		[SerializeField] private TMP_Text[] _text;
		/// <summary>
		/// RefreshTaskbarActive reads indices 0 and 1, so at least two borders are required.
		/// </summary>
		[SerializeField] private Image[]    _borders;
		[SerializeField] private Image _filterInfo;
		
		/// <summary>
		/// Null until InitBase runs.
		/// </summary>
		internal SelectionManager _selectionMan;
		private Pool<DataTypeOptionsDrawer> _dataTypeOptionsDrawerPool;
		/// <summary>
		/// Maps each data type present in the selection to its drawer; UpdateSelectionActions keeps
		/// the keys equal to the selection's data types.
		/// </summary>
		private readonly Dictionary<DataType, DataTypeOptionsDrawer> _activeOptionsDrawers = new Dictionary<DataType, DataTypeOptionsDrawer>();
		
		/// <summary>
		/// The three flags are each written by their own handler and only read together in
		/// RefreshTaskbarActive.
		/// </summary>
		private bool _hasSelection;
		private bool _hasCustomVisibility;
		private bool _hasActiveFilters;

		/// <summary>
		/// Must be called once before use. Selection and custom visibility state are applied
		/// immediately, while _hasActiveFilters stays false until FilterManager first raises
		/// OnFilterToggled.
		/// </summary>
		public void InitBase()
		{
			_selectionMan = SelectionManager.Instance;
			
			_selectionMan.AnySelected.OnChanged += SetHasSelectionVisuals;
			// Applies the current state at once so the bar is correct before the first change
			// event.
			SetHasSelectionVisuals(_selectionMan.AnySelected);

			// Subscribed before the visibility reset below, so on a selection change the drawers
			// update first, then the mode returns to None.
			_selectionMan.OnSelectionChanged += UpdateSelectionActions;
			_selectionDrawer.AutoInit();
			_selectionDrawer.Close();
			
			_clearSelectionButton.onClick.AddListener(_selectionMan.ClearSelection);
			
			_dataTypeOptionsDrawerPool = new Pool<DataTypeOptionsDrawer>(
				create: () =>
				{
					DataTypeOptionsDrawer instance = Instantiate(_dataTypeOptionsDrawerPrefab, _selectionActionDrawersContainer);
					// Each pooled drawer resizes the selection drawer when it expands; this
					// listener is restored whenever the drawer goes back to the pool.
					instance.IsExpanded.OnValueChanged += _selectionDrawer.RefreshHeight;
					return instance;
				},
				onGet: _ => {},
				onReturn: i => i.gameObject.SetActive(false)
			);

			_visibilityRadioButtons.OnValueChanged += OnVisibilityRadioButtonsValueChanged;
			// Any selection change resets the visibility mode to None, both in the manager and
			// on the radio buttons.
			SelectionManager.Instance.OnSelectionChanged += () =>
			{
				OnVisibilityRadioButtonsValueChanged((int)TagVisibilityControlType.None);
				_visibilityRadioButtons.Value = (int)TagVisibilityControlType.None;
			};
			
			RectTransform showSelectedRectTransform = _visibilityRadioButtons.transform.GetChild(1).RectTr();
			RectTransform hideSelectedRectTransform = _visibilityRadioButtons.transform.GetChild(2).RectTr();
			showSelectedRectTransform.SetTooltip(TooltipState.PointToRectTransform("Show only selected", showSelectedRectTransform, Alignment.Top));
			hideSelectedRectTransform.SetTooltip(TooltipState.PointToRectTransform("Hide selected", hideSelectedRectTransform, Alignment.Top));

			// When the tag visibility mode leaves None elsewhere, the radio buttons go back to
			// None so they never show a stale mode.
			TagsManager.Instance.VisibilityType.OnChanged += type =>
			{
				if (type != TagVisibilityControlType.None)
				{
					_visibilityRadioButtons.Value = (int)TagVisibilityControlType.None;
				}
			};
			
			
			_openAttributeTableButton.onClick.AddListener(() =>
			{
				UiManager.Instance.AddToDataTable(_selectionMan.SelectedMapObjects.Cast<MapObject>());
			});
			
			_openOwnershipsButton.onClick.AddListener(() =>
			{
				UiManager.Instance.Canvases.MainCanvas.ModalsContainer.Open<OwnershipEditorModal>();
				// The modal is opened before it is fetched, then handed a list of the current
				// selection.
				UiManager.Instance.Canvases.MainCanvas.ModalsContainer.GetModal<OwnershipEditorModal>().SelectAssets(_selectionMan.SelectedMapObjects.ToList());
				_selectionDrawer.Close();
			});
			
			_openProductionProfilesButton.onClick.AddListener(() =>
			{
				// Only objects of data types supported by production profile import are passed on.
				PortfolioViewModal.OpenAndLoad(GetPortfolioViewFilteredSelection(_selectionMan.SelectedMapObjects).ToArray());
				_selectionDrawer.Close();
			});
			
			_resetCustomVisibilityButton.onClick.AddListener(Singleton<ContentManager>.Instance.ResetAllCustomVisibility);
			_resetAllActiveFiltersButton.onClick.AddListener(ResetAllFilters);
			
			Singleton<ContentManager>.Instance.HasOverriddenIsActive.OnChanged += SetHasCustomVisibilityVisuals;
			FilterManager.Instance.OnFilterToggled += SetFilterAppliedVisuals;
			
			// Applies the current override state, as with selection above.
			SetHasCustomVisibilityVisuals(Singleton<ContentManager>.Instance.HasOverriddenIsActive);
		}

		/// <summary>
		/// Only drawers currently in _activeOptionsDrawers are restyled here.
		/// </summary>
		public void SetTheme(IUiStyle style)
		{
			_bg.color = style.UiDark;

			_openAttributeTableButton.StyleButton(style, SelectableStyle.Dark);
			_openOwnershipsButton.StyleButton(style, SelectableStyle.Dark);
			_openProductionProfilesButton.StyleButton(style, SelectableStyle.Dark);
			
			_selectionDrawer.SetTheme(style);
			_selectionDrawer.Content.GetComponent<Image>().color = style.UiMedium;
			_clearSelectionButton.StyleButton(style, SelectableStyle.Standard);
			_resetCustomVisibilityButton.StyleButton(style, SelectableStyle.Standard);
			_resetAllActiveFiltersButton.StyleButton(style, SelectableStyle.Standard);
			_visibilityRadioButtons.SetTheme(style);
			_filterInfo.color = style.IconColor;
			
			foreach (DataTypeOptionsDrawer drawer in _activeOptionsDrawers.Values)
			{
				drawer.SetTheme(style);
			}
			
			_text.StyleText(TextType.Regular);
			_borders.StyleBorders(style);
		}

		/// <summary>
		/// Example: selection and filters without custom visibility shows the bar, hides border 0
		/// and shows border 1. Border 0 separates selection from custom visibility, and border 1
		/// shows whenever filters share the bar with either of the others.
		/// </summary>
		private void RefreshTaskbarActive()
		{
			SetActive(_hasSelection || _hasCustomVisibility || _hasActiveFilters);

			_borders[0].gameObject.SetActive(_hasSelection && _hasCustomVisibility);
			_borders[1].gameObject.SetActive((_hasSelection && _hasActiveFilters) || (_hasCustomVisibility && _hasActiveFilters));
		}
		
		private void SetHasSelectionVisuals(bool hasSelection)
		{
			_hasSelection = hasSelection;
			_selectionContainer.gameObject.SetActive(hasSelection);

			RefreshTaskbarActive();
		}
		
		private void UpdateSelectionActions()
		{
			int selectionCount = _selectionMan.SelectionCount;
			
			// At zero the header keeps its previous text; the selection container is hidden
			// through SetHasSelectionVisuals.
			if (selectionCount > 0)
			{
				_selectionDrawer.Header.Label.text = $"Selection ({selectionCount})";
			}
			
			Dictionary<DataType, IMapObjectIdentifier[]> present = _selectionMan.SelectedMapObjects.GetDataTypeSorted();
			// doOnAdd takes a drawer from the pool for a newly present data type; doOnRemove
			// detaches the drawer of a type no longer present and returns it to the pool.
			present.Keys.SyncCollection(_activeOptionsDrawers.Keys,
				doOnAdd: dataType =>
				{
					DataTypeOptionsDrawer drawer = _dataTypeOptionsDrawerPool.Get();
					drawer.gameObject.SetActive(true);
					_activeOptionsDrawers.Add(dataType, drawer);
				},
				doOnRemove: dataType =>
				{
					DataTypeOptionsDrawer drawer = _activeOptionsDrawers[dataType];
					_activeOptionsDrawers.Remove(dataType);
					_dataTypeOptionsDrawerPool.Return(drawer);
					// RemoveAllListeners also removes the RefreshHeight subscription added when
					// the drawer was created, so it is added again for a reused instance.
					drawer.IsExpanded.RemoveAllListeners();
					drawer.IsExpanded.OnValueChanged += _selectionDrawer.RefreshHeight;
					drawer.CloseDrawer();
				});

			foreach (var keyValuePair in _activeOptionsDrawers)
			{
				// Every active drawer, kept ones included, is re-initialized with its type's
				// current objects; the sync above guarantees each key exists in present.
				keyValuePair.Value.Init(keyValuePair.Key, present[keyValuePair.Key].Cast<MapObject>());
			}
			
			// With a single data type, for example three objects of one type, its drawer opens
			// without a click.
			if (_activeOptionsDrawers.Count == 1)
			{
				_activeOptionsDrawers.First().Value.OpenDrawer();
			}
			
			// Production profiles
			bool anyProductionProfilesSupported = present.Keys.HasAny(d => ProductionProfileImportUi.SupportedDataTypes.Contains(d));
			// The button stays visible but cannot be pressed when no selected type supports
			// production profiles.
			_openProductionProfilesButton.interactable = anyProductionProfilesSupported;

			// Ownerships
			bool anyOwnershipSupported = _selectionMan.SelectedMapObjects.Any(identifier => identifier.DataType == DataType.Wellbore ||
																							 identifier.DataType == DataType.Unitization ||
																							 identifier.DataType == DataType.Lease ||
																							 identifier.DataType == DataType.ConcessionArea ||
																							 identifier.DataType == DataType.OilTransportation ||
																							 identifier.DataType == DataType.ProcessingFacility ||
																							 identifier.DataType == DataType.GasTransportation);
			// Unlike the production profile button, the whole ownership button container is hidden
			// when none of these seven types is selected.
			_openOwnershipsButton.transform.parent.gameObject.SetActive(anyOwnershipSupported);
			
			// The Refresh is done automatically on pointer down, but it is before the drawers update,
			// so refresh a little bit later to make sure we take the most recent height into account.
			InputHandler.Instance.CallNextFrame(_selectionDrawer.RefreshHeight);
		}

		/// <summary>
		/// Evaluated lazily; the caller's ToArray performs the filtering and cast.
		/// </summary>
		private IEnumerable<MapObject> GetPortfolioViewFilteredSelection(IEnumerable<IMapObjectIdentifier> fullSelection)
		{
			return fullSelection.Where(m => ProductionProfileImportUi.SupportedDataTypes.Contains(m.DataType)).Cast<MapObject>();
		}
		
		private void SetHasCustomVisibilityVisuals(bool hasCustomVisibility)
		{
			_hasCustomVisibility = hasCustomVisibility;
			_customVisibilityContainer.gameObject.SetActive(hasCustomVisibility);
			
			RefreshTaskbarActive();
		}

		/// <summary>
		/// The manager is only called when the index differs from its current mode. For example,
		/// the None sent on every selection change does nothing when the mode is already None.
		/// </summary>
		private void OnVisibilityRadioButtonsValueChanged(int index)
		{
			if ((int)_selectionMan.VisibilityButtonVal.Value != index)
			{
				_selectionMan.SetSelectionVisibility((TagVisibilityControlType)index);
			}
		}
		
		/// <summary>
		/// Builds one tooltip line per filter, e.g. two filters named A with 5 results and B with 0
		/// give "Active filters:", then "  - A (5)" and "  - B (0)". With no filters the container
		/// is hidden and the old tooltip is left in place.
		/// </summary>
		private void SetFilterAppliedVisuals()
		{
			List<ActiveFilterInfo> activeFilterInfo = FilterManager.Instance.GetActiveFilterInfo();

			_hasActiveFilters = activeFilterInfo.Count > 0;
			
			_activeFilterIndicatorContainer.gameObject.SetActive(_hasActiveFilters);
			
			if (_hasActiveFilters)
			{
				string tooltip = "Active filters:\n";
				foreach (ActiveFilterInfo info in activeFilterInfo)
				{
					tooltip += "  - " + info.Name + $" ({info.ResultCount})\n";
				}
				_filterInfo.rectTransform.SetTooltip(TooltipState.PointToRectTransform(tooltip, _filterInfo.rectTransform, Alignment.Right));	
			}

			RefreshTaskbarActive();
		}

		/// <summary>
		/// Wraps the FilterManager call so it can be bound as a click listener.
		/// </summary>
		private void ResetAllFilters()
		{
			FilterManager.Instance.ResetAllFilters();
		}
	}
}
