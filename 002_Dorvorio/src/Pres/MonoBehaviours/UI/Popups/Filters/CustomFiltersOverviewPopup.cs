/*
 * Popup that lists saved custom filters and lets the user create new ones. Init runs once and
 * wires the create button to open the advanced filter modal in create mode. It also subscribes to
 * FilterManager events for the filter list, single filter updates and loading state, then draws
 * the current list. Each show redraws from the manager's current specs and then asks for a reload,
 * whose result arrives through OnAvailableNewFiltersUpdated. Each spec is wrapped in a
 * FilterOverviewItemModel, which fills missing query values and switches the filter's activation
 * in FilterManager.
 */
using System.Linq;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.FilterEditor;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups.Filters
{
    public class CustomFiltersOverviewPopup : PopupPanel
    {
        [Space] [SerializeField] private CustomFiltersOverviewLayout _layout;
        [SerializeField] private Button _createFilterButton;

        [Space] [SerializeField] private UIManagerProgressBarLoop _loadingBar;
        [SerializeField] private TMP_Text _noFiltersText;

        /// <summary>
        /// The specs drawn last. They are compared against incoming lists so an identical list does
        /// not rebuild the layout.
        /// </summary>
        private FilterSpecs[] _allFilters;
        /// <summary>
        /// Guards Init against repeated calls that would add every listener and event handler a
        /// second time.
        /// </summary>
        private bool _baseInitialized;

        /// <summary>
        /// One model per entry of _allFilters. OnFilterUpdated looks these up to apply
        /// single-filter changes.
        /// </summary>
        private FilterOverviewItemModel[] _models;

        public override void Init()
        {
            if (_baseInitialized) return;
            _baseInitialized = true;

            _createFilterButton.onClick.AddListener(() =>
            {
                // The callback sets IsInEditMode to false, so the modal opens for a new filter
                // rather than editing one.
                UiManager.Instance.Canvases.MainCanvas.ModalsContainer.Open<AdvancedFilterModal>(m =>
                {
                    (m as AdvancedFilterModal).IsInEditMode = false;
                });
            });

            OnShow += ReloadLayout;
            // The search is cleared on each hide and once at init, so the popup always opens with
            // an empty search.
            OnHide += _layout.ClearSearch;
            _layout.ClearSearch();

            var filterManager = FilterManager.Instance;

            _loadingBar.gameObject.SetActive(false);

            filterManager.OnAvailableNewFiltersUpdated += SetLayout;
            filterManager.OnSingleFiltersUpdated += OnFilterUpdated;
            filterManager.IsLoadingCustomFilters.OnChanged += SetIsLoading;
            // Applies the current loading state now rather than waiting for the next change.
            SetIsLoading(filterManager.IsLoadingCustomFilters);

            SetLayout(filterManager.CurrentAvailableFiltersSpec);
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _layout.SetTheme(style);
            _createFilterButton.StyleSelectable(style, DropdownStyle.Regular);

            _loadingBar.StyleProgressBarSubtile(style);

            _noFiltersText.StyleText(TextType.Regular);
        }

        private void ReloadLayout()
        {
            // Draws the specs already known before requesting a reload, so the list is not empty
            // while the request runs.
            SetLayout(FilterManager.Instance.CurrentAvailableFiltersSpec);
            FilterManager.Instance.LoadCustomFilters();
        }

        private void SetLayout(System.Collections.Generic.IEnumerable<FilterSpecs> filters)
        {
            // Materialises the sequence so the array overload can compare and store it.
            SetLayout(filters.ToArray());
        }

        private void SetLayout(FilterSpecs[] filters)
        {
            // Skips the rebuild when the list equals the one drawn last, which also keeps the
            // existing models.
            if (_allFilters.EqualsCollection(filters)) return;
            _allFilters = filters;
            // Every rebuild makes new models, and each one runs CheckForContentType on its spec.
            _models = _allFilters.Select(f => new FilterOverviewItemModel(f)).ToArray();
            bool showLayout = filters.HasContent();
            _layout.gameObject.SetActive(showLayout);
            _noFiltersText.gameObject.SetActive(!showLayout);
            // The layout is initialised only when there is content. Otherwise only the no-filters
            // text is shown.
            if (showLayout) _layout.Init(_models);
        }

        private void OnFilterUpdated(FilterSpecs filterSpecs)
        {
            if (_models == null) return;
            // Matches by ContentId. An update for a filter not in the list is ignored.
            var model = _models.FirstOrDefault(m => m.Filter.ContentId == filterSpecs.ContentId);
            if (model == null) return;
            model.Filter = filterSpecs;
            // After the spec is replaced, the filter is activated if its data is loaded and
            // deactivated otherwise.
            model.SetFilterVisibleInPanel(true);
        }

        private void SetIsLoading(bool isLoading)
        {
            _loadingBar.gameObject.SetActive(isLoading);
        }
    }

    public class FilterOverviewItemModel
    {
        public FilterSpecs Filter;

        public FilterOverviewItemModel(FilterSpecs filter)
        {
            var checkedFilter = CheckForContentType(filter);
            Filter = checkedFilter;
        }

        /// <summary>
        /// Read live from FilterManager each time, not stored on the model.
        /// </summary>
        public bool IsVisibleInPanel => FilterManager.Instance.IsActive(Filter);

        /// <summary>
        /// True when the content manager holds content for the filter's data type.
        /// </summary>
        private bool DataIsLoaded => Singleton<ContentManager>.Instance.TryGetDataTypeContent(Filter.DataType, out _);

        private FilterSpecs CheckForContentType(FilterSpecs filter)
        {
            var newFilterQueries = new System.Collections.Generic.List<FilterQuery>();
            // Every query is kept in its original order. Only the value of a qualifying query is
            // filled in.
            foreach (var filterQuery in filter.FilterQueries)
            {
                // A query with no value that is not the "INITIAL" one gets the content type of the
                // filter's data type, if an attribute has that data type.
                if (filterQuery.Query.LogicalOperator != "INITIAL" && filterQuery.Query.Value == null &&
                    FilterManager.Instance.AdvancedFilterAttributes.Any(x => x.FilterDataType == filter.DataType.ToString()))
                {
                    // With several attributes sharing the data type, the first match supplies the
                    // content type.
                    var contentTypeForFilter = FilterManager.Instance.AdvancedFilterAttributes
                        .First(x => x.FilterDataType == filter.DataType.ToString()).FilterContentType;
                    filterQuery.Query.Value = contentTypeForFilter;
                    newFilterQueries.Add(filterQuery);
                }
                else
                {
                    newFilterQueries.Add(filterQuery);
                }
            }

            // The same spec object is changed and returned, so the caller's FilterSpecs gets the
            // new query list too.
            filter.FilterQueries = newFilterQueries;
            return filter;
        }

        public void SetFilterVisibleInPanel(bool visible)
        {
            // Asking for visibility while the data type's content is not loaded deactivates the
            // filter instead.
            if (visible && DataIsLoaded)
            {
                FilterManager.Instance.ActivateFilter(Filter);
            }
            else
            {
                FilterManager.Instance.DeactivateFilter(Filter);
            }
        }
    }
}
