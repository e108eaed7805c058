/*
 * Drives the action bar shown for one map object in the list, with buttons to focus the camera on
 * it, open its info panel, enter its inspect view, toggle its override state and open an options
 * popup. InitBase wires the button listeners, and InitMapObject then binds the layout to an
 * object, moving event subscriptions from the previous object and rebuilding the options menu. The
 * menu rows are assembled in a static scratch list and copied into this layout's own array, and
 * they are shown through a shared OptionsPopup that this layout counts as its own only while the
 * popup's current user is its trigger. Hiding the fader also closes that popup when this layout
 * owns it.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList
{
    public class MapObjectActionLayout : MonoBehaviour
    {
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();
        
        [SerializeField] 
        private Image _bg;
        
        [SerializeField]
        private FadeableElement _fader;
        
        [Space]
        [SerializeField]
        private Button _customOverrideButton;
        [SerializeField]
        private Button _3dViewButton;
        [SerializeField]
        private Button _positionButton;
        [SerializeField]
        private Button _infopanelButton;
        
        
        [SerializeField]
        private Button _optionsButton;
        [SerializeField]
        private EventTrigger _optionsTrigger;
        
        private MapObject _mapObject;
        private IMenuRow[] _optionsMenuContent;

        /// <summary>
        /// Scratch list shared by every layout; its contents are copied out with ToArray, so each
        /// layout keeps its own menu array.
        /// </summary>
        private static readonly List<IMenuRow> _optionsCache = new List<IMenuRow>();
        
        private static OptionsPopup OptionsPopup => UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<OptionsPopup>();
        /// <summary>
        /// Several layouts share one popup, and this layout counts it as its own only while the
        /// popup's current user is this trigger's object.
        /// </summary>
        public bool IsUsingOptionsPopup => OptionsPopup.CurrentUser == _optionsTrigger.gameObject;

        public Action OnIsUsingOptionsPopup;
        
        /// <summary>
        /// Each call adds another set of button listeners, so calling it more than once makes a
        /// single click run the handlers repeatedly.
        /// </summary>
        public void InitBase()
        {
            OptionsPopup.AddTrigger(_optionsTrigger, SetOptionsPopup);
        
            _fader.OnHide += TryHidePopups;
            
            _positionButton.onClick.AddListener(TryFocusMapObject);
            _infopanelButton.onClick.AddListener(TryOpenInfoPanel);
            _3dViewButton.onClick.AddListener(TryOpen3dView);
            _customOverrideButton.onClick.AddListener(SetCustomOverrideIndicator);
        }

        public void InitMapObject(MapObject mapObject)
        {
            // The layout starts hidden for every newly bound object.
            _fader.HideImmediate();
            
            // Handlers move from the previous object to the new one so that only the bound
            // object's changes update this layout.
            if (_mapObject != null)
            {
                _mapObject.IsInInspectView.OnChanged -=  SetIsIn3dView;
                _mapObject.OnOptionsRefreshed -= RefreshOptions;
            }
            
            if (mapObject != null)
            {
                mapObject.IsInInspectView.OnChanged +=  SetIsIn3dView;
                mapObject.OnOptionsRefreshed += RefreshOptions;
                
                _positionButton.interactable = mapObject.HasValidGeometry;
                
                _3dViewButton.gameObject.SetActive(mapObject.HasInspectView);
                _3dViewButton.targetGraphic.GetComponent<Image>().sprite = mapObject.DataType.Sprite();
                // The override button's second child is shown only while the object is not active.
                _customOverrideButton.transform.GetChild(1).gameObject.SetActive(!mapObject.IsActive);
            }
            
            _mapObject = mapObject;

            // Builds the menu from the object's current options, then asks the object to refresh;
            // later OnOptionsRefreshed events arrive at RefreshOptions through the subscription
            // above.
            RefreshOptions();
            MapObjectRefreshOptions();
        }

        public void SetTheme(IUiStyle style)
        {
            _bg.color = style.Button;

            _customOverrideButton?.SetSelectableColors(SelectableStyle.Icon);
            _3dViewButton?.SetSelectableColors(SelectableStyle.Icon);
            _positionButton?.SetSelectableColors(SelectableStyle.Icon);
            _infopanelButton?.SetSelectableColors(SelectableStyle.Icon);
            _optionsButton?.SetSelectableColors(SelectableStyle.Icon);
        }

        private void MapObjectRefreshOptions()
        {
            if (_mapObject == null)
            {
                return;
            }

            _mapObject.RefreshOptions();
            _mapObject.RefreshPermissionDependentOptions();
        }
        private void RefreshOptions()
        {
            // With no bound object, null goes to SetOptions, which decides from HasContent whether
            // the options button shows.
            SetOptions(_mapObject?.GetOptions(false, OptionsPopup.RectTr()));
        }
        
        private void SetOptions(IMenuRow[] options)
        {
            bool showOptions = options.HasContent();
            
            // The button's visibility is set before the early return, so it is hidden whenever
            // there are no options.
            _optionsButton.gameObject.SetActive(showOptions);

            if (!showOptions || _mapObject == null)
            {
                return;
            }

            _optionsCache.Clear();

            // The menu is a header with the object's name, a separator line and then the options,
            // so three options give five rows.
            _optionsCache.Add(new MenuRowText($"{_mapObject.Name}", 
                MenuRowTextType.Header));
            
            _optionsCache.Add(new MenuRowSpacing(SpacingType.SeparatorLine));
            
            _optionsCache.AddRange(options);
            
            _optionsMenuContent = _optionsCache.ToArray();

            // If the popup is already open for this layout, it is rebuilt at once with the new
            // rows.
            if (IsUsingOptionsPopup)
            {
                SetOptionsPopup();
            }
        }

        private void SetOptionsPopup()
        {
            OptionsPopup.Init(_optionsMenuContent, Alignment.Right, 130f);
            // Tells listeners that this layout has just filled and now uses the shared popup.
            OnIsUsingOptionsPopup?.Invoke();
        }
        
        /// <summary>
        /// Called when the fader hides; it leaves the popup alone when another user owns it.
        /// </summary>
        private void TryHidePopups()
        {
            if (IsUsingOptionsPopup)
            {
                OptionsPopup.Hide();
            }
        }
        
        public void SetVisible(bool visible)
        {
            _fader.SetVisible(visible);
        }
        private void SetIsIn3dView(bool isIn3dView)
        {
            // The 3D button is disabled while the object is already in its inspect view.
            _3dViewButton.interactable = !isIn3dView;
        }
        private void TryFocusMapObject()
        {
            if (_mapObject == null)
            {
                return;
            }
            
            CameraManager.Instance.FocusMapObject(_mapObject);
        }

        private void TryOpenInfoPanel()
        {
            if (_mapObject == null)
            {
                return;
            }
            
            InfoPanel.OpenInfoPanel(_mapObject, false);
        }
        
        private void TryOpen3dView()
        {
            if (_mapObject == null)
            {
                return;
            }

            // Objects without an inspect view are ignored here as well as having the button
            // hidden.
            if (_mapObject.HasInspectView)
            {
                _mapObject.EnterInspectView();
            }
        }
        
        private void SetCustomOverrideIndicator()
        {
            _mapObject.ToggleOverrideState();
        }

        private void OnEnable()
        {
            // Fix first button dead click after load
            
            foreach (var selectable in GetComponentsInChildren<Selectable>())
            {
                // Selectables that are already non-interactable are skipped, so they stay
                // disabled.
                if (!selectable.interactable)
                {
                    continue;
                }
                
                selectable.interactable = false;
                // Each lambda captures its own loop variable, so every selectable turned off here
                // is turned back on one frame later.
                InputHandler.Instance.CallNextFrame(() => selectable.interactable = true);
            }
        }
    }
}
