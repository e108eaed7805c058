/*
 * Lets the user move or copy a group of map objects, all of one data type, from their current
 * sublayer to another sublayer chosen in a single-selection layer list. InitMultiple, or
 * InitSingle for one object, stores a map from object content id to source sublayer id, along with
 * the data type and the admin flag, then resets the list and labels. Picking a layer refreshes the
 * target label and button visibility on the next frame. The Copy and Move buttons open a confirm
 * overlay that records the chosen action, and its confirm button raises OnMoveLayer or
 * OnCopyToLayer, whose built-in handlers call the DataManager and report the outcome. Clear runs
 * on each init, on completion and on disable, and leaves only the built-in handlers attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Layers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Action = System.Action;
using ListSelectionInput = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
    public class ChangeObjectLayerPopup : PopupPanel
    {
        [SerializeField, Space(8)]
        private TMP_Text _readOnlyLayerText;
        [SerializeField]
        private TMP_Text _moveLayerHeader;
        [SerializeField]
        private TMP_Text _selectedLayerText;
        [SerializeField]
        private Button _deselectLayerButton;
        [SerializeField]
        private Image _dataTypeIcon;
        [SerializeField]
        private TMP_Text _objectsSummaryText;
        [SerializeField]
        private Button _copyButton;
        [SerializeField]
        private Button _moveButton;
        [SerializeField]
        private LayersLayout _layersInput;

        [SerializeField, Space(8)]
        private FadeableElement _confirmOverlayFader;
        [SerializeField]
        private TMP_Text _confirmSummaryText;
        [SerializeField]
        private Button _confirmButton;

        [SerializeField]
        private GameObject _loadingBar;

        /// <summary>
        /// Public so other code can subscribe, but Clear replaces its invocation list with
        /// MoveToLayer alone, so outside handlers last only until the next init, completion or
        /// disable.
        /// </summary>
        public Action<IEditableSublayer> OnMoveLayer;
        private Action<IEditableSublayer> OnCopyToLayer;

        
        private bool _currentLayerIsAdmin;
        private IEditableSublayer _selectedLayer;
        /// <summary>
        /// Keys are map object content ids and values are the content id of the sublayer each
        /// object sits in; InitMultiple replaces this with the caller's own dictionary rather than
        /// a copy.
        /// </summary>
        private Dictionary<Guid, Guid> _dictionaryMapObjectsAndSublayerIds = new Dictionary<Guid, Guid>();
        private DataType _dataType;
        private int _objectCount;
        private bool _baseInitialized;
        /// <summary>
        /// Set by ShowConfirmOverlay and read by ConfirmAction, so the single confirm button runs
        /// whichever action opened the overlay.
        /// </summary>
        private ActionType _currentActionType;

        private enum ActionType
        {
            Move,
            Copy
        }

        /// <summary>
        /// The body runs only on the first call; later calls return at the guard, so listeners and
        /// delegate handlers are not attached twice.
        /// </summary>
        public override void Init()
        {
            if (_baseInitialized)
            {
                return;
            }
            _baseInitialized = true;

            _layersInput.SetSelectionType(Components.ListSelectionInput.SelectionType.Single);
            // Selection changes are not applied at once but deferred to the next frame through
            // DirtySelectedLayer.
            _layersInput.OnSelectionChanged += _ =>
            {
                DirtySelectedLayer();
            };
            _deselectLayerButton.onClick.AddListener(_layersInput.ClearSelection);
            _confirmButton.onClick.AddListener(ConfirmAction);
            _copyButton.onClick.AddListener(() => ShowConfirmOverlay(ActionType.Copy));
            _moveButton.onClick.AddListener(()=> ShowConfirmOverlay(ActionType.Move));

            // Any show or hide of the popup closes the confirm overlay and empties the layer
            // selection, so a reopened popup starts with no target.
            WIsVisible.OnValueChanged += () =>
            {
                _confirmOverlayFader.HideImmediate();
                _layersInput.ClearSelection();
            };

            OnMoveLayer += MoveToLayer;
            OnCopyToLayer += CopyToLayer;
        }

        /// <summary>
        /// Copies every stored object into toLayer through the DataManager. An empty map just
        /// closes the popup, and objects from more than one source sublayer are refused with a
        /// notification, since the call takes a single source layer.
        /// </summary>
        private void CopyToLayer(IEditableSublayer toLayer)
        {
            // Captured before the async call so the callback can report failures as total minus
            // copied; for example, 5 stored and 3 copied gives "Copied 3 object(s). Failed to copy
            // 2."
            var totalOperations = _dictionaryMapObjectsAndSublayerIds.Count;
            if (totalOperations == 0)
            {
                SetVisibleForced(false);
                SelectionManager.Instance.ClearSelection();
                return;
            }

            var firstSublayerId = _dictionaryMapObjectsAndSublayerIds.First().Value;
            // Every value must equal the first one; for {a: L1, b: L1, c: L2}, the check finds L2
            // and stops.
            if (_dictionaryMapObjectsAndSublayerIds.Values.Any(id => id != firstSublayerId))
            {
                UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage("Error: Cannot copy objects from different layers at once.");
                SetVisibleForced(false);
                SelectionManager.Instance.ClearSelection();
                return;
            }

            // While the loading bar is active, OnSetSelectedLayer ignores selection changes, which
            // keeps the target fixed during the operation.
            IsLoading(true);

            _confirmSummaryText.text = "Copying objects...";
            // The confirm button is hidden so the action cannot be started a second time; Clear
            // shows it again.
            _confirmButton.gameObject.SetActive(false);

            // The source layer is looked up from the shared sublayer id, and it also supplies the
            // data type passed to the copy.
            var fromLayer = ContentManager.Instance.ContentFactory.GetSubLayerById(firstSublayerId);

            var itemIds = _dictionaryMapObjectsAndSublayerIds.Keys.ToList();
            DataManager.Instance.CopyItemToNewSubLayer(itemIds, fromLayer.DataTypeInfo.Type, fromLayer, toLayer,
                (success, newGuid) =>
                {
                    // Callback order: stop loading, hide the popup, notify, clear the map
                    // selection, then run Clear to reset the handlers and the confirm button.
                    IsLoading(false);
                    SetVisibleForced(false);
                    if (success)
                    {
                        UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($"Successfully copied {newGuid.Count} object(s) to layer {toLayer.Name}");
                        Debug.Log($"Copied {newGuid.Count} objects to layer {toLayer.Name}");
                    }
                    else
                    {
                        UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($"Copied {newGuid.Count} object(s). Failed to copy {totalOperations - newGuid.Count}.");
                        Debug.LogError($"Failed copying some objects to layer {toLayer.Name}. " +
                                       $"Copied {newGuid.Count}, Failed {totalOperations - newGuid.Count}");
                    }
                    SelectionManager.Instance.ClearSelection();
                    Clear();
                });
        }

        /// <summary>
        /// Same flow as CopyToLayer but calls MoveItemsToNewSublayer, which takes no data type; the
        /// same empty-map and mixed-source checks apply, and failures are counted as stored minus
        /// moved.
        /// </summary>
        private void MoveToLayer(IEditableSublayer toLayer)
        {
            var totalOperations = _dictionaryMapObjectsAndSublayerIds.Count;
            if (totalOperations == 0)
            {
                SetVisibleForced(false);
                SelectionManager.Instance.ClearSelection();
                return;
            }

            var firstSublayerId = _dictionaryMapObjectsAndSublayerIds.First().Value;
            if (_dictionaryMapObjectsAndSublayerIds.Values.Any(id => id != firstSublayerId))
            {
                UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage("Error: Cannot copy objects from different layers at once.");
                SetVisibleForced(false);
                SelectionManager.Instance.ClearSelection();
                return;
            }

            IsLoading(true);
           
            _confirmSummaryText.text = "Moving objects...";
            _confirmButton.gameObject.SetActive(false);

            var fromLayer = ContentManager.Instance.ContentFactory.GetSubLayerById(firstSublayerId);
            
            var itemIds = _dictionaryMapObjectsAndSublayerIds.Keys.ToList();
            DataManager.Instance.MoveItemsToNewSublayer(itemIds, fromLayer, toLayer, (success, movedGuid) =>
            {
                IsLoading(false);
                SetVisibleForced(false);
                if (success)
                {
                    UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($"Successfully moved {movedGuid.Count} object(s) to layer {toLayer.Name}");
                    Debug.Log($"Moved {movedGuid.Count} objects to layer {toLayer.Name}");
                }
                else
                {
                    UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($"Moved {movedGuid.Count} object(s). Failed to move {totalOperations - movedGuid.Count}.");
                    Debug.LogError($"Failed moving some objects to layer {toLayer.Name}. " +
                                   $"Moved {movedGuid.Count}, Failed {totalOperations - movedGuid.Count}");
                }
                SelectionManager.Instance.ClearSelection();
                Clear();
            });
        }

        /// <summary>
        /// Wraps one object in a single-entry map from its content id to its layer's content id,
        /// and passes the admin flag on as the move permission.
        /// </summary>
        public void InitSingle(MapObject mapObject, bool isAdmin)
        {
            var dictionaryMapObjectsAndSublayerIds = new Dictionary<Guid, Guid> { { mapObject.ContentId, mapObject.Layer.ContentId } };
            InitMultiple(mapObject.DataType, dictionaryMapObjectsAndSublayerIds, isAdmin);
        }

        /// <summary>
        /// Clear runs first, so handlers and the confirm button are reset from any earlier use. The
        /// layer list is restricted to the given data type, so only layers of that type can be
        /// targets.
        /// </summary>
        public void InitMultiple(DataType restrictedDataType, Dictionary<Guid, Guid> dictionaryMapObjectsAndSublayerIds, bool currentLayerIsAdmin = false)
        {
            Clear();
            _dictionaryMapObjectsAndSublayerIds = dictionaryMapObjectsAndSublayerIds;
            _currentLayerIsAdmin = currentLayerIsAdmin;
            _dataType = restrictedDataType;
            _objectCount = dictionaryMapObjectsAndSublayerIds.Count;

            _confirmOverlayFader.HideImmediate();
            _readOnlyLayerText.gameObject.SetActive(false);
            _layersInput.Init(new LayersLayout.Settings
            {
                ShowFavourite = true,
                AvailableDataTypes = new[]{ restrictedDataType },
                RestrictDataTypeSelection = true,
                RestrictedDataType = restrictedDataType,
            });
            _moveLayerHeader.text = "Change to layer:";
            _dataTypeIcon.sprite = restrictedDataType.Sprite();
            // The count comes from the map size; for example, 3 entries shows 3 followed by the
            // type's name as returned for a count of 3.
            _objectsSummaryText.text = $"{_objectCount} {restrictedDataType.Name(false, _objectCount)}";
            // Passing null resets the target label and hides every action button and the read-only
            // notice.
            OnSetSelectedLayer(null);
            SetTheme2(ApplicationSettings.Theme.UiStyle);
        }
        
        /// <summary>
        /// OnSetSelectedLayer writes the summary text with the verb Move, and this method swaps the
        /// verb to match the button pressed: Copy turns "Move 3 ..." into "Copy 3 ...", and Move
        /// turns it back.
        /// </summary>
        private void ShowConfirmOverlay(ActionType actionType)
        {
            _currentActionType = actionType;
            switch (actionType)
            {
                case ActionType.Move:
                    _confirmSummaryText.text = _confirmSummaryText.text.Replace("Copy", "Move");
                    _confirmOverlayFader.Show();
                    break;
                case ActionType.Copy:
                    _confirmSummaryText.text = _confirmSummaryText.text.Replace("Move", "Copy");
                    _confirmOverlayFader.Show();
                    break;
            }
        }

        protected override void SetTheme2(global::Dorvorio.Pres.Theme.IUiStyle style)
        {
            ComponentStyling.StyleTextKeepSize(new[] { _moveLayerHeader, _readOnlyLayerText, _selectedLayerText, _objectsSummaryText, _confirmSummaryText });
            _deselectLayerButton.SetSelectableColors(SelectableStyle.Icon);
            _dataTypeIcon.color = style.IconColor;
            _confirmButton.StyleSelectable(style, DropdownStyle.Regular);

            _layersInput.SetTheme(style);
            _copyButton.StyleSelectable(style, DropdownStyle.Regular);
            _moveButton.StyleSelectable(style, DropdownStyle.Regular);
            this._confirmOverlayFader.GetComponent<Image>().color = style.UiDark;
        }

        /// <summary>
        /// Queues RefreshSelectedLayer for the next frame under a fixed id instead of refreshing
        /// inside the selection event.
        /// </summary>
        private void DirtySelectedLayer()
        {
            InputHandler.Instance.CallNextFrameId(nameof(ChangeObjectLayerPopup) + "_selection", RefreshSelectedLayer);
        }
        
        private void RefreshSelectedLayer()
        {
            OnSetSelectedLayer(_layersInput.SelectedSubLayer?.Layer);
        }
        
        /// <summary>
        /// Ignored while loading, so the target and buttons stay as they were during a move or
        /// copy.
        /// </summary>
        private void OnSetSelectedLayer(IEditableSublayer layer)
        {
            if (_loadingBar.activeSelf)
            {
                return;
            }
            var hasLayer = layer != null;
            _selectedLayer = layer;
            _selectedLayerText.text = hasLayer ? layer.Name : "-- select layer --";
            _deselectLayerButton.gameObject.SetActive(hasLayer);
            // Copy needs a writable target and applies only to Feature data; Move needs a writable
            // target and the admin flag given at init.
            _copyButton.gameObject.SetActive(hasLayer && layer.Parent.PermissionLoader.Permissions.CanWrite && (_dataType==DataType.Feature));
            _moveButton.gameObject.SetActive(hasLayer && _currentLayerIsAdmin && layer.Parent.PermissionLoader.Permissions.CanWrite);
            // Shown only when a layer is chosen and its parent grants no write access, which is
            // the case where both action buttons are hidden.
            _readOnlyLayerText.gameObject.SetActive(hasLayer && !layer.Parent.PermissionLoader.Permissions.CanWrite);
            if (hasLayer)
            {
                _readOnlyLayerText.text = "The selected layer is read-only. You cannot move or copy here";
            }
            // The layout is rebuilt immediately because buttons and texts were just shown or
            // hidden.
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);

            if (!hasLayer)
                return;
            // Always worded with Move; ShowConfirmOverlay swaps the verb when Copy is chosen.
            _confirmSummaryText.text = $"Move {_objectCount} {_dataType.Name(false, _objectCount)} to layer:\n{_selectedLayer.Name}?";
        }

        private void ConfirmAction()
        {
            switch (_currentActionType)
            {
                case ActionType.Move:
                    ConfirmMoveLayer();
                    break;
                case ActionType.Copy:
                    ConfirmCopyToLayer();
                    break;
            }
        }

        private void ConfirmMoveLayer()
        {
            OnMoveLayer?.Invoke(_selectedLayer);
        }

        private void ConfirmCopyToLayer()
        {
            OnCopyToLayer?.Invoke(_selectedLayer);
        }
        
        private void IsLoading(bool isLoading)
        {
            _loadingBar.SetActive(isLoading);
        }

        /// <summary>
        /// Sets both delegates to null and re-adds only the built-in handlers, dropping any outside
        /// subscribers, then shows the confirm button that an operation hides. The stored object
        /// map is kept until the next init replaces it.
        /// </summary>
        private void Clear()
        {
            _selectedLayer = null;
            OnMoveLayer = null;
            OnCopyToLayer = null; 
            
            OnMoveLayer += MoveToLayer;
            OnCopyToLayer += CopyToLayer;
            
            _confirmButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Disabling the popup resets the target, the handlers and the confirm button, so a later
        /// opening starts fresh.
        /// </summary>
        [UsedImplicitly]
        private void OnDisable() => Clear();
    }
}
