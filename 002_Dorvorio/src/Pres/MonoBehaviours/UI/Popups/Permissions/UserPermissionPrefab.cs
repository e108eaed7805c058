/*
 * Table row for one user's permission, showing the user info, a share-level dropdown, add and
 * remove buttons and a loading bar. BaseInit adds the button and dropdown listeners once, and
 * those listeners call replaceable delegate fields, so binding a new model only swaps the
 * delegates. Init drops old callbacks and unhooks the previous model and permission before hooking
 * the new ones, because rows are reused. It also subscribes to the model's added state, dropdown
 * visibility and share level, and to the permission's loading flag. Which of add or remove is
 * shown depends on both the interactable flag and the added state, through RefreshActiveInput.
 */
using System;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.UsersPanel;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions
{
    public class UserPermissionPrefab : TableViewRow<PermissionItemUiModel>
    {
        [SerializeField] private UserItemPrefab _userUi;
        [Space, SerializeField] private FadeableElement _fader;
        [SerializeField] private TMP_Dropdown _shareDropdown;
        [SerializeField] private Button _removeButton;
        [SerializeField] private Button _addButton;
        [SerializeField] private UIManagerProgressBarLoop _loadingBar;
        
        /// <summary>
        /// Dropdown indices are cast to ShareLevel and back, so this order must match ShareLevel's
        /// values: index 2 means (ShareLevel)2.
        /// </summary>
        private readonly string[] _permissionLevels = {"View", "Edit", "Admin"};
        
        /// <summary>
        /// Starts true, so the buttons can show before the first Init sets the real value.
        /// </summary>
        private bool _isInteractable = true;
        
        private PermissionItemUiModel _dataModel;
        private IPermission _subscribedPermission;
        
        private Action _onDataUpdated;
        private Action<ShareLevel> _onShareLevelChanged;
        private Action _onAdd;
        private Action _onRemove;
        
        private bool _baseInitialized;
        
        private AddedState _addedState;

        private void BaseInit()
        {
            if (_baseInitialized)
                return;
            _baseInitialized = true;
            
            _shareDropdown.SetOptions(_permissionLevels);
            // Picking an entry casts its index to ShareLevel and hands it to the bound model's
            // ShareLevel.Set; after Clear this does nothing until a model is bound.
            _shareDropdown.onValueChanged.AddListener(index => _onShareLevelChanged?.Invoke((ShareLevel)index));
            _addButton.onClick.AddListener(() => _onAdd?.Invoke());
            _removeButton.onClick.AddListener(() => _onRemove?.Invoke());

            // Rows pending removal stay at half alpha and keep receiving raycasts, so the add
            // button can still be clicked.
            _fader.HiddenAlpha = 0.5f;
            _fader.RaycastSettings = FadeableElement.RaycastSetting.AlwaysOn;
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        public override void Init(PermissionItemUiModel data)
        {
            BaseInit();
            
            // Drops the previous model's callbacks before any setup, so nothing fired during
            // rebinding reaches the old model.
            Clear();
            // Both this call and the added-state update run RefreshActiveInput, so once both have
            // run the buttons reflect the new interactable flag and the new state.
            SetIsInteractable(data.AllowInteraction);
            
            SubscribeModel(data);
            SubscribePermission(data.Permission);

            // Must run before SetDisplayShareLevel, which writes the dropdown value only while the
            // dropdown is active.
            _shareDropdown.gameObject.SetActive(data.ShowShareDropdown);
            
            _userUi.Init(data.PermissionTemplate.Image, data.PermissionTemplate.Name,
                data.PermissionTemplate.SecondaryInfo);
            
            
            // Applies the added state's visibility at once, so a reused row does not fade from its
            // old state; a row pending removal stays faded.
            _fader.SetActiveImmediate(_addedState != AddedState.PendingRemoved);
            SetDisplayShareLevel((ShareLevel)data.ShareLevel);
        }

        private void SubscribeModel(PermissionItemUiModel dataModel)
        {
            // Detaches the previous model's handlers so its later changes do not update this row.
            if (_dataModel != null)
            {
                _dataModel.AddedState.OnChanged -= SetIsAddedState;
                _dataModel.ShowShareDropdown.OnChanged -= _shareDropdown.gameObject.SetActive;
                _dataModel.ShareLevel.OnChanged -= SetDisplayShareLevel;
                Clear();
            }
            if (dataModel != null)
            {
                dataModel.AddedState.OnChanged += SetIsAddedState;
                dataModel.ShowShareDropdown.OnChanged += _shareDropdown.gameObject.SetActive;
                dataModel.ShareLevel.OnChanged += SetDisplayShareLevel;
                // The lambdas read the model's events when clicked, so handlers attached to the
                // model after binding are still used.
                _onAdd = () => dataModel.OnAdd?.Invoke();
                _onRemove = () => dataModel.OnRemove?.Invoke();
                _onShareLevelChanged = dataModel.ShareLevel.Set;
                _onDataUpdated = () => dataModel.OnDataUpdated?.Invoke();

                // Applies the model's current added state at once instead of waiting for its next
                // change.
                SetIsAddedState(dataModel.AddedState);
            }

            _dataModel = dataModel;
            SubscribePermission(dataModel?.Permission);
        }

        /// <summary>
        /// Moves the loading handler from the old permission to the new one and shows the current
        /// loading flag straight away; a null permission only detaches.
        /// </summary>
        private void SubscribePermission(IPermission permission)
        {
            if (_subscribedPermission != null)
            {
                (_subscribedPermission as Permission).IsLoading.OnChanged -= SetIsLoading;
            }

            if (permission != null)
            {
                (permission as Permission).IsLoading.OnChanged += SetIsLoading;
                SetIsLoading((permission as Permission).IsLoading);
            }
            
            _subscribedPermission = permission;
        }

        public override void SetTheme(IUiStyle style)
        {
            _shareDropdown.StyleDropdown(style, DropdownStyle.Regular);
            _addButton.StyleSelectable(style, DropdownStyle.Regular);
            
            _removeButton.StyleSelectable(style, DropdownStyle.Secondary);
            _loadingBar.StyleProgressBarSubtile(style);
        }

        /// <summary>
        /// While the dropdown is inactive its value is left unchanged, so a hidden dropdown keeps
        /// its previous index until it is shown and set again.
        /// </summary>
        private void SetDisplayShareLevel(ShareLevel level)
        {
            if (_shareDropdown.gameObject.activeSelf)
                _shareDropdown.value = (int)level;
        }

        private void SetIsLoading(bool isLoading)
        {
            _loadingBar.gameObject.SetActive(isLoading);
        }

        /// <summary>
        /// Stores the state for RefreshActiveInput and Init, and fades the row only when the state
        /// is PendingRemoved.
        /// </summary>
        private void SetIsAddedState(AddedState state)
        {
            _addedState = state;
         
            _fader.SetVisible(state != AddedState.PendingRemoved);
            
            // These two lines are overridden by RefreshActiveInput straight after, which also
            // takes the interactable flag into account.
            _addButton.gameObject.SetActive(state != AddedState.Added);
            _removeButton.gameObject.SetActive(!_addButton.gameObject.activeSelf);
            
            RefreshActiveInput();
        }

        private void SetIsInteractable(bool interactable)
        {
            this._isInteractable = interactable;
            _shareDropdown.interactable = interactable;

            // The interactable dropdown is shifted 26 units left, and a read-only dropdown sits at
            // offset 0.
            _shareDropdown.RectTr().anchoredPosition = Vector2.left * (interactable ? 26 : 0);
            
            RefreshActiveInput();
        }

        private void RefreshActiveInput()
        {
            // Interactable and Added shows only remove, interactable and not Added shows only add,
            // and a non-interactable row hides both.
            _addButton.gameObject.SetActive(_isInteractable && _addedState != AddedState.Added);
            _removeButton.gameObject.SetActive(_isInteractable && !_addButton.gameObject.activeSelf);
        }

        /// <summary>
        /// With all delegates null, clicks and dropdown changes do nothing until SubscribeModel
        /// binds a model again.
        /// </summary>
        private void Clear()
        {
            _onDataUpdated = null;
            _onShareLevelChanged = null;
            _onAdd = null;
            _onRemove = null;
        }
    }
}
