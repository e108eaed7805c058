/*
 * Shows one collapsible drawer for each data type whose content has map objects. InitPanel
 * instantiates the content prefab, then UpdateDrawers syncs _filterDrawers against the content
 * manager's collections. AddDrawer gives each drawer a header counter and reset button and
 * attaches a FilterCollectionController to its content. RefreshPanelOptions rebuilds the menu with
 * a show/hide toggle per drawer plus a reset-all entry. Handlers attached to the content manager
 * in InitPanel are removed when the panel is destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel
{
	public class FilterPanel : UiPanel
	{
		public const  string     PanelName          = "Quick filters";
		public static readonly Vector2 FilterPanelMinSize = new Vector2(160f, 160f);
		private       FilterPanelContent _content;
		private readonly Dictionary<FilterCollection, FilterDrawer> _filterDrawers = new();
		private readonly List<IMenuRow> _optionsCache = new ();
		/// <summary>
		/// InitPanel replaces this through RefreshPanelOptions.
		/// </summary>
		public override IMenuRow[] Options                   { get; protected set; } = { new LabeledAction("Reset all filters", () => { }), };
		public override UiManager.UiSectionRef SectionRef    => UiManager.UiSectionRef.Filters;
		protected override string    InitialPanelName        => PanelName;
		public override bool         DestroyOnClose          => false;
		protected override RectTransform ClosingTarget         => MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Windows");
		public override    Vector2       MinimumSize           => FilterPanelMinSize;
		protected override Vector2       PreferredSize         => FilterPanelMinSize;
		public override IndividualLayoutSetting SavedIndividualOpenSetting => ApplicationSettings.UserPreferences.MainPanelsIndividualLayoutSettings.Filters;
		protected override void SaveMainPanelOpenSetting () => ApplicationSettings.UserPreferences.MainPanelsIndividualLayoutSettings.Filters = GetIndividualLayoutSetting();

		/// <summary>
		/// DataType reads through Collection, so Collection must be set before DataType is read.
		/// </summary>
		internal struct FilterDrawer
		{
			public DrawerRect          Drawer;
			public FilterCollectionController Controller;
			public FilterCollection    Collection;
			public DataType            DataType => Collection.DataType;
		}

		public override UiPanel InitPanel()
		{
			_content = Instantiate(UiManager.Instance.UiContainer.Panels.FilterPanelContentPrefab);
			InitUiPanel(_content.RectTr());

			// build drawers
			var contMan = Singleton<ContentManager>.Instance;
			// Both events resync drawers, covering newly loaded data types and content gaining or
			// losing map objects.
			contMan.OnLoadedDataTypesUpdated                     += UpdateDrawers;
			contMan.OnAnyDataTypeContentHasMapObjectsChanged     += UpdateDrawers;
			UpdateDrawers();

			contMan.OnLoadedDataSourcesUpdated += RefreshPanelOptions;
			RefreshPanelOptions();

			OnDestroying += () => {
				print($"Destroying {nameof(FilterPanel)}. should not happen, and will cause bugs");
				contMan.OnLoadedDataTypesUpdated                     -= UpdateDrawers;
				contMan.OnAnyDataTypeContentHasMapObjectsChanged     -= UpdateDrawers;
				contMan.OnLoadedDataSourcesUpdated                   -= RefreshPanelOptions;
			};
			OnSetTheme += SetTheme;

			SetTheme(ApplicationSettings.Theme.UiStyle);

			return this;
		}

		private void SetTheme(IUiStyle style)
		{
			_content.SetTheme(style);
			foreach (var filterDrawer in _filterDrawers.Values) {
				filterDrawer.Drawer.SetTheme(style);
				filterDrawer.Controller.SetTheme(style);
			}
		}

		private void UpdateDrawers()
		{
			// Only data types with map objects get drawers; AddDrawer and RemoveDrawer are the add
			// and remove callbacks checked against the current keys.
			Singleton<ContentManager>.Instance.AllDataTypeContents
			                         .Where(dt => dt.HasMapObjects)
			                         .Select(d => d.Filters)
			                         .SyncCollection(
			                              _filterDrawers.Keys,
			                              AddDrawer, RemoveDrawer, null, null);
		}

		private void AddDrawer(FilterCollection filters)
		{
			// Collections that will have no filters get no drawer and are not put in
			// _filterDrawers.
			if (!filters.WillHaveFilters)
				return;
			var drawer = DrawerConstructor(filters.Content);

			// quick filters
			var scoController = drawer.Content.gameObject.AddComponent<FilterCollectionController>();

			// add count to header
			var count = UiSetupProvider.NewTextObjectTMP("CounterText", drawer.Header.RectTr, string.Empty, false);
			count.alignment = TMPro.TextAlignmentOptions.MidlineRight;
			count.fontSize  = 8f;

			var countRect = count.rectTransform;
			countRect.pivot     = new Vector2(0.5f, 0.5f);
			countRect.anchorMin = new Vector2(0f,   0.5f);
			countRect.anchorMax = new Vector2(1f,  0.5f);
			// Stretched across the header, inset 69 from the left and 39 from the right, which
			// leaves room for the reset button placed 32 units in from the right edge.
			countRect.offsetMax = new Vector2(-39f, 0f);
			countRect.offsetMin = new Vector2(69f, 0f);
			countRect.sizeDelta = new Vector2(countRect.sizeDelta.x, 20f);

			var resetButton  = UiSetupProvider.NewButtonObject("ResetButton", drawer.Header.RectTr, ApplicationSettings.Theme.UiStyle.UiIcons.Reset);
			resetButton.SetSelectableColors(SelectableStyle.Icon);
			var btnRectTr = resetButton.RectTr();
			btnRectTr.pivot = new Vector2(0.5f, 0.5f);
			btnRectTr.ApplyAnchoredAlignment(Alignment.Right);
			btnRectTr.anchoredPosition = Vector2.left * 32f;
			btnRectTr.sizeDelta        = new Vector2(12f, 0f);
			resetButton.onClick.AddListener(() => {
				// A click opens a confirmation anchored at the button and passes filters.Reset as
				// its action.
				UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(btnRectTr, filters.Reset, "Reset", "Cancel");
			});

			// The count text and button are created before Init, as Init requires.
			scoController.Init(filters, count, resetButton);
			scoController.transform.localScale = Vector3.one;

			var filterDrawer = new FilterDrawer { Collection = filters, Controller = scoController, Drawer = drawer };
			// Dictionary.Add throws if this collection already has a drawer.
			_filterDrawers.Add(filters, filterDrawer);

			// assign ui behaviours
			filterDrawer.Drawer.Header.Label.rectTransform.offsetMax = Vector2.left * 50f;
			
			// remove from list if all filters removed
			void OnAllFiltersRemoved() {
				Destroy(drawer.gameObject);
				_filterDrawers.Remove(filters);
			}
			filters.OnAllFiltersRemovedLegacy += OnAllFiltersRemoved;
			drawer.OnDestroying += () => {
				filters.OnAllFiltersRemovedLegacy -= OnAllFiltersRemoved;
			};
		}

		private void RemoveDrawer(FilterCollection filter)
		{
			Destroy(_filterDrawers[filter].Drawer.gameObject);
			_filterDrawers.Remove(filter);
			// Rebuilds the options so the removed drawer's toggle disappears.
			RefreshPanelOptions();
		}

		private void RefreshPanelOptions()
		{
			_optionsCache.Clear();
			foreach (var drawer in _filterDrawers.Values) {
				// Hiding a drawer also resets its collection; the getter reads the drawer's
				// activeSelf so the toggle shows its current state.
				_optionsCache.Add(new LabeledToggleAction(drawer.DataType.Name(true) + " filters", show => {
					if (!show)
						drawer.Collection.Reset();

					drawer.Drawer.gameObject.SetActive(show);
				}, () => drawer.Drawer.gameObject.activeSelf));
			}

			_optionsCache.Add(new LabeledAction("Reset all filters", FilterManager.Instance.ResetAllLegacyFilters));
			// Options is replaced with a new array on each call rather than changed in place.
			Options = _optionsCache.ToArray();
		}

		private DrawerRect DrawerConstructor(DataTypeContent content)
		{
			var dataType = content.DataType;
			var layout = UiSetupProvider.NewVerticalLayout(
			                                               "Layout",
			                                               layoutSettings: new LayoutSettings
			                                               (
			                                                new RectOffset(5, 5, 5, 5),
			                                                8));

			layout.SetContentSizeFitter(ContentSizeFitter.FitMode.Unconstrained, ContentSizeFitter.FitMode.PreferredSize);

			// The drawer is created under the quick filters transform, then parented to the same
			// transform again.
			var drawerRect = UiSetupProvider.CreateUiElement<DrawerRect>(dataType + " Drawer", _content.QuickFiltersTransform.RectTr());
			drawerRect.transform.SetParent(_content.QuickFiltersTransform);
			drawerRect.Padding = new RectOffset(5, 5, 5, 5);
			drawerRect.Init(dataType.ToString(), layout, dataType.Sprite());
			var filterCol = content.Filters;
			// The header toggle switches the collection on or off; the IsActive subscription keeps
			// the toggle in step when the value changes elsewhere and is removed on destroy.
			drawerRect.SetToggle(isOn => filterCol.SetActive(isOn), filterCol.IsActive);
			filterCol.IsActive.OnChanged += drawerRect.Header.SetToggleValue;
			drawerRect.OnDestroying += () => {
				filterCol.IsActive.OnChanged -= drawerRect.Header.SetToggleValue;
			};

			return drawerRect;
		}
	}
}
