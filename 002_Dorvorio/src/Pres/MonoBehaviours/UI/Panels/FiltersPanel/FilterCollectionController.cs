/*
 * Builds and maintains the per-filter controls inside one data type's drawer. Init stores the
 * counter text and reset button, then Subscribe hooks the collection's events, creates a
 * controller prefab for each legacy filter model, and groups controllers under sub-section drawers
 * kept in _categories. Counter refreshes are queued for the next frame under a key built from the
 * data type. OnDestroy calls Subscribe(null) to detach the collection handlers, then removes the
 * content manager handler separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Filters;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.CustomFilterPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel.FilterControllers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel
{
	public class FilterCollectionController : MonoBehaviour
	{
		/// <summary>
		/// Null when the two-argument Init is used; SetTheme and RefreshCounter both check for
		/// that.
		/// </summary>
		private TMP_Text _countText;
		private FilterCollection _filterCollection;
		private Button _resetButton;
		private RectTransform _rectTr;
		private readonly Dictionary<FilterSubSection, PlainDrawerRect> _categories = new();
		private readonly List<IFilterController> _filters = new();
		public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();
		/// <summary>
		/// Falls back to the enum's zero value until a collection is subscribed; DirtyCounters
		/// builds its queue key from it.
		/// </summary>
		public DataType DataType => _filterCollection?.DataType ?? 0;

		private void UpdateCanReset()
		{
			// The button is enabled whenever the collection is inactive, or when any legacy filter
			// reports it can reset; a null AllLegacy counts as nothing to reset.
			_resetButton.interactable = !_filterCollection.IsActive || (_filterCollection.AllLegacy?.Any(f => f.CanReset) ?? false);
		}

		/// <summary>
		/// Must be called once right after AddComponent; the reset button and count text are set
		/// before Subscribe because Subscribe runs UpdateCanReset and the counter refresh straight
		/// away.
		/// </summary>
		/// <summary>
		/// Init for a layout without a counter text.
		/// </summary>
		public FilterCollectionController Init(FilterCollection filters, Button resetButton) => Init(filters, null, resetButton);

		public FilterCollectionController Init(FilterCollection filters, TMP_Text counterText, Button resetButton)
		{
			_countText   = counterText;
			_resetButton = resetButton;

			Subscribe(filters);
			// This handler sits on the content manager singleton rather than on the collection, so
			// Subscribe does not manage it and OnDestroy removes it on its own.
			Singleton<ContentManager>.Instance.ActiveMapObjectCount.OnValueChanged += DirtyCounters;
			// Expects a VerticalLayoutGroup already on this GameObject.
			var vertGrid = GetComponent<VerticalLayoutGroup>();
			vertGrid.padding = new RectOffset(4, 4, 4, 4);
			vertGrid.spacing = 8f;
			SetTheme(ApplicationSettings.Theme.UiStyle);
			return this;
		}

		/// <summary>
		/// Swaps the observed collection. It first detaches every handler from the previous one so
		/// a resubscribe or destroy leaves no callbacks behind, then attaches to the new one and
		/// builds its initial state. Passing null only detaches.
		/// </summary>
		private void Subscribe(FilterCollection filters)
		{
			if (_filterCollection is not null) {
				_filterCollection.Content.OnMapObjectCollectionChanged -= DirtyCounters;
				_filterCollection.Content.OnActiveMapObjectsChanged    -= DirtyCounters;
				_filterCollection.OnFilterAddedLegacy           -= AddFilter;
				_filterCollection.OnRefreshSubSection           -= RefreshSubDrawer;
				_filterCollection.OnValidFilterSubSectionsChanged              -= SyncSubDrawers;
				_filterCollection.IsActive.OnValueChanged                      -= UpdateCanReset;
				_filterCollection.OnAnyLegacyFilterCanResetChanged             -= UpdateCanReset;
			}

			_filterCollection = filters;

			if (filters != null) {
				filters.Content.OnMapObjectCollectionChanged += DirtyCounters;
				filters.Content.OnActiveMapObjectsChanged    += DirtyCounters;
				filters.OnFilterAddedLegacy           += AddFilter;
				filters.OnRefreshSubSection           += RefreshSubDrawer;
				filters.OnValidFilterSubSectionsChanged              += SyncSubDrawers;
				filters.IsActive.OnValueChanged                      += UpdateCanReset;
				filters.OnAnyLegacyFilterCanResetChanged             += UpdateCanReset;

				// Controllers for filters already present are built directly; AddFilter is also
				// the handler for OnFilterAddedLegacy.
				foreach (var filter in filters.AllLegacy)
					AddFilter(filter);
				DirtyCounters();
				this.UpdateCanReset();
				// Runs last because SyncSubDrawers returns early while _filters is empty, and it
				// places drawers relative to the controllers created above.
				this.SyncSubDrawers(filters.ValidFilterSubSections);
			}
		}

		public void SetTheme(IUiStyle style)
		{
			_countText?.StyleText(TextType.SmallLabel);
			_countText?.SetAlpha(0.5f);
			// _resetButton is used without a check, so both Init overloads need a real button.
			_resetButton.SetSelectableColors(SelectableStyle.Icon);
			foreach (var filter in _filters)
				filter.SetTheme(style);
			foreach (var category in _categories.Values)
				category.SetTheme(style);
		}

		private void AddFilter(IFilterModel filter)
		{
			// Picks the prefab by filter type and casts the model with "as", so a mismatched model
			// reaches Init as null; any other FilterType throws.
			IFilterController controller = filter.Type switch
			{
				FilterType.Standard => Instantiate(UiManager.Instance.UiContainer.Panels.CustomFilterPrefab,
				                                   RectTr)
				                          .Init(filter as PermissionFilterModel<bool, bool>),
				FilterType.Boolean => Instantiate(UiManager.Instance.UiContainer.Panels
				                                                             .BooleanFilterControllerPrefab,
				                                  RectTr)
				                     .Init(filter as BooleanFilterModel),
				_ => throw new ArgumentOutOfRangeException()
			};
			_filters.Add(controller);
			// Drops the controller from _filters when its model announces deletion, so later
			// counter and sub-section lookups no longer see it.
			filter.OnDeleting += () => { _filters.Remove(controller); };
			DirtyCounters();
			RefreshDrawerLayout();
		}

		private void RefreshDrawerLayout()
		{
			// The rebuild is deferred one frame so newly instantiated children are in the
			// hierarchy before sizes are recalculated.
			InputHandler.Instance.CallNextFrame(() => { LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr); });
		}

		private void RemoveCustomFilter(IFilterModel filter)
		{
			// Matches by model equality; only a controller that is a CustomFilterPrefab has its
			// GameObject destroyed.
			var controller = _filters.FirstOrDefault(f => f.Model.Equals(filter));
			if (controller is not null) {
				_filters.Remove(controller);
				if (controller is CustomFilterPrefab prefab)
					Destroy(prefab.gameObject);
				else
					Debug.LogError("Custom filter prefab not found in filter collection controller!");
			}

			DirtyCounters();
			RefreshDrawerLayout();
		}

		/// <summary>
		/// Brings _categories in line with sections, then reorders: all controllers return to this
		/// transform in list order, each section's drawer is placed after the controller whose
		/// filter group id matches the section id, and RefreshSubDrawer moves the section's filters
		/// into that drawer.
		/// </summary>
		private void SyncSubDrawers(IEnumerable<FilterSubSection> sections)
		{
			if (_filters.Count == 0)
				return;

			// Materialises the sequence once because it is walked twice below.
			var sectionsArray = sections as FilterSubSection[] ?? sections.ToArray();
			// InstantiateFilterSubSection and CleanUpSubDrawer are the add and remove callbacks;
			// both keep _categories updated.
			sectionsArray.SyncCollection(
			                             _categories.Keys.ToArray(_categories.Count),
			                             InstantiateFilterSubSection,
			                             CleanUpSubDrawer);

			// sync sco filters with ordering in categories
			foreach (var controller in _filters) {
				// Moving every controller back under this transform undoes earlier nesting in
				// drawers, so the sibling indices below count only direct children.
				controller.RectTr.SetParent(RectTr);
				controller.RectTr.SetAsLastSibling();
				controller.UpdateNameLabel();
			}

			foreach (var subSection in sectionsArray) {
				var controller = FindController(subSection.Id);
				if (controller is null) {
					Debug.LogError($"controller does not exist in {nameof(SyncSubDrawers)} method for " + subSection.Name);
					continue;
				}

				var controllerIndex = _filters.IndexOf(controller);
				if (controllerIndex == -1) {
					Debug.LogError($"controller index not found in {nameof(SyncSubDrawers)} method for " + subSection.Name);
					continue;
				}

				// Example: with five controllers and the match at index 2, the drawer gets sibling
				// index 3; a match on the last controller (4) gives 5, which the clamp lowers to
				// 4.
				var catIndex = controllerIndex + 1;
				_categories[subSection].RectTr.SetSiblingIndex(Mathf.Clamp(catIndex, 0, _filters.Count - 1));
				RefreshSubDrawer(subSection);
			}

			// Returns the first controller whose model's filter group ContentId equals the key,
			// skipping models with no group; null when none match.
			IFilterController FindController(Guid filterGroupKey)
			{
				IFilterController output = null;
				foreach (var controller in _filters) {
					try {
						if (controller.Model.FilterGroup == null)
							continue;
						if (!controller.Model.FilterGroup.ContentId.Equals(filterGroupKey))
							continue;
						output = controller;
						break;
					}
					catch (Exception e) {
						// Logs, then rethrows, so the exception still propagates to the caller.
						Console.WriteLine(e);
						throw;
					}
				}

				return output;
			}
		}

		private void RefreshSubDrawer(FilterSubSection subSection)
		{
			// Sections that have no drawer yet are ignored.
			if (_categories is null || !_categories.ContainsKey(subSection))
				return;

			var drawer = _categories[subSection];
			foreach (var filter in subSection.Filters) {
				// Filters with no controller are skipped; found ones move into the drawer's
				// layout.
				var foundController = _filters.FirstOrDefault(f => f.Model.Equals(filter));
				if (foundController != null) {
					foundController.RectTr.SetParent(drawer.Layout);
					foundController.UpdateNameLabel();
				}
			}
		}

		private void InstantiateFilterSubSection(FilterSubSection section)
		{
			var drawer = Instantiate(
			                         UiManager.Instance.PrefabContainer.UiContainer.PlainDrawerRect, RectTr);
			drawer.Init(section.Name, false);
			// Seeds the loading state, then follows changes; CleanUpSubDrawer removes this same
			// handler.
			drawer.SetIsLoading(section.IsLoading);
			section.IsLoading.OnChanged += drawer.SetIsLoading;
			// Dictionary.Add throws if the section already has a drawer.
			_categories.Add(section, drawer);
		}

		private void CleanUpSubDrawer(FilterSubSection section)
		{
			var drawer = _categories[section];
			section.IsLoading.OnChanged -= drawer.SetIsLoading;
			// Unity's bool check skips an already-destroyed drawer, but the dictionary entry is
			// removed either way.
			if (drawer)
				Destroy(drawer.gameObject);
			_categories.Remove(section);
		}

		private void DirtyCounters()
		{
			// The key includes the data type, so each collection's controller queues under its own
			// id.
			InputHandler.Instance.CallNextFrameId($"filtercollectoncontroller_{DataType}", RefreshCounter);
		}

		private void RefreshCounter()
		{
			// Unity's bool conversion also treats a destroyed text component as missing.
			if (!_countText)
				return;
			var filtered = _filterCollection.Content.MapObjectCount;
			var total    = _filterCollection.Content.ActiveMapObjectCount;
			// Example: total 120 and filtered 45 shows "120/45"; equal counts show one number.
			_countText.text = total == filtered ? total.ToString() : $"{total}/{filtered}";
		}

		[UsedImplicitly]
		private void OnEnable()
		{
			// Same deferred rebuild as RefreshDrawerLayout, run each time the object is enabled.
			InputHandler.Instance.CallNextFrame(() => { LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr); });
		}

		[UsedImplicitly]
		private void OnDestroy()
		{
			Subscribe(null);
			Singleton<ContentManager>.Instance.ActiveMapObjectCount.OnValueChanged -= DirtyCounters;
		}
	}
}
