/*
 * Lets the user move an editable sublayer to another data source chosen from a dropdown. Init
 * stores the layer and fills the dropdown from the data manager's current data sources.
 * SetDataSources keeps only sources whose loaded permissions allow writing or admin. It asks
 * sources without permissions yet to load them, and each arrival re-filters the stored list.
 * Picking an entry stores it as the target, and the Move button is enabled only once both a layer
 * and a target exist. Confirming passes the layer, its current parent and the target to the data
 * manager, then hides the popup.
 */
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Models.Permissions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
    public class ReParentLayerPopup : PopupPanel
    {
        [SerializeField] private UIManagerProgressBarLoop _loadingBar;
        [SerializeField] private SearchableDropdown _dataSourceDropdown;

        [SerializeField] private Button _cancelButton;
        [SerializeField] private Button _moveButton;
        
        private DataSource[] _allDataSources;
        private DataSource[] _renderedDataSources;
        private IEditableSublayer _layer;
        private IEditableDataSource _selectedDataSource;
        private bool _dropdownContentHovered;

        /// <summary>
        /// Guards InitBase, so the button listeners and the loading subscription are attached once
        /// per component however often Init runs.
        /// </summary>
        private bool _baseInitialized;

        private void InitBase()
        {
            if (_baseInitialized)
            {
                return;
            }

            _baseInitialized = true;
            PreferredAlignment = Alignment.Right;

            // Gives the dropdown a single empty entry until SetDataSources supplies the real
            // names.
            _dataSourceDropdown.SetOptions(new[] { string.Empty });

            // Tracks whether the pointer is over the dropdown list; CanHidePanelOverride reads
            // this flag.
            _dataSourceDropdown.DropdownContent.EnsureComponent<EventTrigger>().SetHoverEvents(isHovered => _dropdownContentHovered = isHovered);

            AppManagers.DataManager dataManager = AppManagers.Singleton<AppManagers.DataManager>.Instance;
            // Applies the current loading state at once, then follows its changes: while loading,
            // the dropdown is locked and the loading bar shown.
            SetIsLoading(dataManager.IsLoadingDataSources);
            dataManager.IsLoadingDataSources.OnChanged += SetIsLoading;

            _cancelButton.onClick.AddListener(Hide);
            _moveButton.onClick.AddListener(ConfirmMove);
        }

        public void Init(IEditableSublayer moveLayer, bool reloadDataSources = false)
        {
            InitBase();
            _layer = moveLayer;
            // A previous run's target is cleared, so the Move button starts disabled until an
            // entry is chosen.
            _selectedDataSource = null;
            RefreshCanMove();

            AppManagers.DataManager dataManager = AppManagers.Singleton<AppManagers.DataManager>.Instance;
            SetDataSources(dataManager.DataSources);
            // Subscribed after the direct call because SetDataSources removes this subscription;
            // the handler therefore runs for the next update only and then detaches itself.
            dataManager.OnDataSourcesUpdated += SetDataSources;
            if (reloadDataSources)
            {
                dataManager.GetDataSources();
            }
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _loadingBar.StyleProgressBarSubtile(style);
            _cancelButton.StyleSelectable(style, DropdownStyle.Secondary);
            _moveButton.StyleSelectable(style, DropdownStyle.Regular);

            _dataSourceDropdown.SetTheme(style, DropdownStyle.Regular);
        }

        /// <summary>
        /// Sources still waiting for permissions: FilterDataSources adds a source when it
        /// subscribes to that source's loader, and removes it once its permissions are present.
        /// </summary>
        private readonly List<IEditableDataSource> _pendingPermissionSources = new List<IEditableDataSource>();

        /// <summary>
        /// Any permission arrival re-runs the filter over the whole stored list, so the dropdown
        /// grows as sources turn out to be writable.
        /// </summary>
        private void OnPermissionLoaded(IContentPermissions permissions)
        {
            SetDataSources(_allDataSources);
        }

        private void SetDataSources(IEnumerable<DataSource> dataSources)
        {
            _allDataSources = dataSources.ToArray();
            AppManagers.Singleton<AppManagers.DataManager>.Instance.OnDataSourcesUpdated -= SetDataSources;

            bool FilterDataSources(IEditableDataSource dataSource)
            {
                if (dataSource.PermissionLoader.Permissions != null)
                {
                    _pendingPermissionSources.Remove(dataSource);
                    dataSource.PermissionLoader.OnGotPermissions -= OnPermissionLoaded;
                    return dataSource.PermissionLoader.Permissions.CanWrite || dataSource.PermissionLoader.Permissions.IsAdmin;;
                }

                // A source without permissions is hidden for now and asked to refresh; when its
                // loader raises OnGotPermissions, OnPermissionLoaded re-filters and the check
                // above then decides.
                _pendingPermissionSources.Add(dataSource);
                dataSource.PermissionLoader.OnGotPermissions += OnPermissionLoaded;
                dataSource.PermissionLoader.Refresh();
                return false;
            }
            _renderedDataSources = _allDataSources.Where(FilterDataSources).ToArray();

            // The index refers to _renderedDataSources. The options below are built from the same
            // array, so the two stay aligned; their first value is raised through this handler.
            _dataSourceDropdown.OnValueChanged = index =>
            {
                _selectedDataSource = _renderedDataSources[index];
                RefreshCanMove();
            };
            _dataSourceDropdown.SetOptions(_renderedDataSources.Select(d => d.Name).ToArray());
        }

        private void ConfirmMove()
        {
            // The target comes from the dropdown; the button that calls this is interactable only
            // when both the layer and the target are set.
            AppManagers.Singleton<AppManagers.DataManager>.Instance.MoveSubLayerToNewDataSource(_layer, _layer.Parent, _selectedDataSource);
            Hide();
        }

        private void RefreshCanMove()
        {
            bool canMove = _layer != null && _selectedDataSource != null;
            _moveButton.interactable = canMove;
        }

        private void SetIsLoading(bool isLoading)
        {
            _dataSourceDropdown.IsInteractable = !isLoading;
            _loadingBar.gameObject.SetActive(isLoading);
        }
        
        /// <summary>
        /// Hiding is refused only while the dropdown list is active and hovered; with the list
        /// closed or the pointer elsewhere, the popup may hide.
        /// </summary>
        protected override bool CanHidePanelOverride()
        {
            return !_dataSourceDropdown.DropdownContent.gameObject.activeSelf || !_dropdownContentHovered;
        }
    }
}
