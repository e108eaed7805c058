/*
 * A list row for one color mapping, showing its name, a selection toggle, drag handles and an
 * options menu built from the mapping's content permissions. SetSubOption wraps the mapping in a
 * PermissionColorMapping and rewires all listeners. Permissions are applied at once if the loader
 * already has them, otherwise through the loader's OnGotPermissions event. Static fields are
 * shared by every row: the clicked row, the last dragged row, the popups container and the
 * menu-row cache, so highlighting one row clears the previous one. SetSubOption must run before
 * other members, since ColorMap is null until then.
 */
using System;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils;
using Dorvorio.Models.Colors;
using Dorvorio.Models.Permissions;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.Legend;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataSources;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.ColorScheme
{
    public class ColorSectionSubOption : MonoBehaviour, IRearrangableItem, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Toggle _itemSelectedToggle;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private PermissionVisualizer _permissionVisualizer;
        [SerializeField] private Button _optionsButton;
        [SerializeField] private EventTrigger _optionsTrigger;
        [SerializeField] private Sprite _renameSprite;
        [SerializeField] private FadeableElement _grabArea;
        [SerializeField] private DragHandler _dragHandler;
        [SerializeField] private Button _subOptionButton;
        [SerializeField] private Image _grabIndicator;
        
        [Space()]
        [SerializeField] private Sprite[] _optionPermissionIconSet;

        public DragHandler DragHandler => _dragHandler;

        /// <summary>
        /// Replaced on every Init; it stays null until the first SetSubOption call.
        /// </summary>
        public PermissionColorMapping ColorMap;
        /// <summary>
        /// Set by the drag start and end callbacks; while it is true, SubOptionSelected ignores
        /// clicks.
        /// </summary>
        private bool _isBeingDragged = false;

        /// <summary>
        /// Static, so at most one row across all instances is highlighted as clicked at a time.
        /// </summary>
        private static ColorSectionSubOption _activeSubOptionOnClick;
        /// <summary>
        /// Written on both drag start and drag end, so it keeps the row that was dragged most
        /// recently.
        /// </summary>
        private static ColorSectionSubOption _activeSubOptionOnDrag;

        private bool _hasBaseInitialized;

        private static PopupsContainer _popups;

        public Action <ColorMapping> OnSubOptionClicked;
        public Action <bool, ColorMapping> OnSubOptionToggleSelected;
        public Action <ColorMapping> OnEditSubOptionClicked;
        public Action<ColorSectionSubOption> OnDeleteButton;

        /// <summary>
        /// One list reused by every row: it is cleared, filled, then copied into each row's own
        /// _optionsMenuContent array.
        /// </summary>
        private static readonly System.Collections.Generic.List<IMenuRow> _optionsCache = new System.Collections.Generic.List<IMenuRow>();
        private IMenuRow[] _optionsMenuContent;
        private RectTransform _rectTr;

        /// <summary>
        /// Resolved on first access and cached in the static field for all rows.
        /// </summary>
        private static PopupsContainer Popups => _popups ?? (_popups = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer);
        private static OptionsPopup OptionsPopup => Popups.GetPopup<OptionsPopup>();
        
        /// <summary>
        /// Detaching from the old loader before ColorMap is replaced stops a previous mapping's
        /// permission event from reaching this row. Each listener is removed before it is re-added,
        /// so a re-initialized row does not end up with duplicate handlers.
        /// </summary>
        private void Init(ColorMapping colorMap)
        {
            if (ColorMap?.PermissionLoader != null)
            {
                ColorMap.PermissionLoader.OnGotPermissions -= SetOptions;
            }
            ColorMap = new PermissionColorMapping(colorMap);
            
            var trigger = _dragHandler.EnsureComponent<EventTrigger>();
            // Clears the click and drag handlers left by an earlier Init.
            trigger.RemoveAllTriggerEvents();
            _subOptionButton.onClick.RemoveListener(SubOptionSelected);
            _itemSelectedToggle.onValueChanged.RemoveListener(ToggleValueChanged);
            OptionsPopup.RemoveTrigger(_optionsTrigger);

            trigger.SetClickEvent(SubOptionSelected);
            _label.text = colorMap.Name;
            // The toggle listener was removed above, so this reset does not raise
            // OnSubOptionToggleSelected.
            _itemSelectedToggle.isOn = false;
            
            CheckPermission();
            
            _subOptionButton.onClick.AddListener(SubOptionSelected);
            _itemSelectedToggle.onValueChanged.AddListener(ToggleValueChanged);
            OptionsPopup.AddTrigger(_optionsTrigger, SetOptionsPopup);
            // The first callback runs on drag start and the second on drag end; both keep the
            // clicked row in its active color.
            trigger.SetDragEvents(() =>
            {
                _activeSubOptionOnDrag = this;
                _isBeingDragged = true;

                if (_activeSubOptionOnClick != null)
                {
                    _activeSubOptionOnClick.transform.GetChild(0).GetComponent<Image>().color =  ApplicationSettings.Theme.UiStyle.UiActivePrimary;
                }
            }, () =>
            {
                _activeSubOptionOnDrag = this;
                _isBeingDragged = false;

                if (_activeSubOptionOnClick != null)
                {
                _activeSubOptionOnClick.transform.GetChild(0).GetComponent<Image>().color =  ApplicationSettings.Theme.UiStyle.UiActivePrimary;
                }
            });
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// The "Default" mapping gets no visualizer and its options button is left as it is. With
        /// no loader the button is hidden, with loaded permissions they are applied at once, and
        /// otherwise the row waits for OnGotPermissions.
        /// </summary>
        private void CheckPermission()
        {
            if (ColorMap.Mapping.Name == "Default")
            {
                return;
            }
            if (ColorMap.PermissionLoader == null)
            {
                SetOptions(null);
                return;
            }
            _permissionVisualizer.Init(ColorMap);

            if (ColorMap.PermissionLoader != null && ColorMap.PermissionLoader.Permissions != null)
            {
                SetOptions(ColorMap.PermissionLoader.Permissions);
                return;
            }
            // The handler is added on every Init and removed from the previous mapping's loader
            // at the start of Init.
            ColorMap.PermissionLoader.OnGotPermissions += SetOptions;
            // Permissions is null here, so this hides the options button until the event delivers
            // them.
            SetOptions(ColorMap.PermissionLoader.Permissions);
        }

        /// <summary>
        /// Returns true only for a non-"Default" mapping whose permissions are not loaded yet,
        /// either because there is no loader or because Permissions is null. When they are loaded,
        /// it refreshes the visualizer and returns false.
        /// </summary>
        public bool CheckPermissionForMappingAttribute()
        {
            if (ColorMap.Mapping.Name == "Default")
            {
                return false;
            }

            if (ColorMap.PermissionLoader != null && ColorMap.PermissionLoader.Permissions != null)
            {

                if (_permissionVisualizer != null)
                {
                    _permissionVisualizer.Init(ColorMap);
                }
                return false;
                
            }

            return true;
        }
        
        private void SubOptionSelected()
        {
            if (_isBeingDragged)
            {
                return;
            }

            // Listeners are told first; after that the previous row loses its highlight and this
            // row takes it, which also works when the same row is clicked again.
            OnSubOptionClicked?.Invoke(ColorMap.Mapping);

            DeactivateSubOption();
            ActivateSubOption();
        }

        public void DeactivateSubOption()
        {
            if (_activeSubOptionOnClick != null)
            {
                // Depends on the prefab layout: child 0 holds the background Image, and its child
                // 1 holds the label text.
                _activeSubOptionOnClick.transform.GetChild(0).GetComponent<Image>().color = ApplicationSettings.Theme.UiStyle.Button;
                _activeSubOptionOnClick._grabIndicator.color = new Color(0,0,0,0);
                _activeSubOptionOnClick.transform.GetChild(0).transform.GetChild(1).GetComponent<TMP_Text>().color = Color.white;
                _activeSubOptionOnClick = null;
            }
        }

        private void ActivateSubOption()
        {
            _activeSubOptionOnClick = this;

            if (_activeSubOptionOnClick != null)
            {
                Transform activeOption = _activeSubOptionOnClick.transform.GetChild(0);
                activeOption.GetComponent<Image>().color = ApplicationSettings.Theme.UiStyle.UiActivePrimary;
                activeOption.transform.GetChild(1).GetComponent<TMP_Text>().color = ApplicationSettings.Theme.UiStyle.UiDark;
            }
        }

        public ColorSectionSubOption GetActiveSubOption()
        {
            return _activeSubOptionOnClick;
        }

        public ColorSectionSubOption GetDraggedSubOption()
        {
            return _activeSubOptionOnDrag;
        }

        /// <summary>
        /// Only the visible text changes; ColorMap.Mapping.Name stays the same, and the menu header
        /// keeps the old text until the options are rebuilt.
        /// </summary>
        public void UpdateSubOptionLabel(string labelName)
        {
            _label.text = labelName;
        }

        /// <summary>
        /// Entry point used by SubOptionLayout; it returns this so InitUi can return the row
        /// directly.
        /// </summary>
        public ColorSectionSubOption SetSubOption(ColorMapping colorMapping)
        {
            Init(colorMapping);
            gameObject.SetActive(true);
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _optionsButton.SetSelectableColors(SelectableStyle.Icon);
            _label.StyleText(TextType.Regular);
            _subOptionButton.StyleButton(style, SelectableStyle.Standard, true);
            _permissionVisualizer?.SetTheme(style);
        }

        //Use this if suboptionToggle is disabled and we want to manually toggle it.
        public bool GetToggleValue()
        {
            return _itemSelectedToggle.isOn;
        }

        //Use this to manually set a suboption toggle
        public void SetToggleValueOn(bool isOn)
        {
            _itemSelectedToggle.isOn = isOn;
        }

        /// <summary>
        /// Passes the new toggle state together with the mapping, so a parent can keep track of a
        /// multi-selection.
        /// </summary>
        private void ToggleValueChanged(bool isSelected)
        {
            OnSubOptionToggleSelected?.Invoke(isSelected, ColorMap.Mapping);
        }

        public void SetToggleVisibleState(bool isVisible)
        {
            _itemSelectedToggle.gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// Does nothing when there is no options button or the color modal is in Legend state. Null
        /// permissions give the locked icon, make the button ignore raycasts and leave it hidden.
        /// Otherwise the button is shown before SetOptionItem runs, because that method needs the
        /// button to be active.
        /// </summary>
        private void SetOptions(IContentPermissions permissions)
        {

            if (_optionsButton == null)
            {
                return;
            }

            if(AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState == ColorDataModalStates.Legend)
            {
                return;
            }

            _optionsButton.gameObject.SetActive(false);

            if (permissions == null)
            {
                _optionsButton.image.sprite = _optionPermissionIconSet[0];
                _optionsButton.image.raycastTarget = false;
                _optionsButton.gameObject.SetActive(false);
                SetOptionItem(null);
                return;
            }

            _optionsButton.gameObject.SetActive(true);
            SetOptionItem(permissions);
        }

        private void SetOptionItem(IContentPermissions permission)
        {
            if (_optionsButton == null || permission == null)
            {
                return;
            }
            
            // SetOptionItem builds the menu only while the button is active, so a hidden button
            // leaves the previous menu content untouched.
            if (!_optionsButton.gameObject.activeSelf)
            {
                return;
            }

            var iconSet = ApplicationSettings.Theme.UiStyle.UiIcons;
            _optionsButton.image.sprite = _optionPermissionIconSet[1];
            _optionsButton.image.raycastTarget = true;
            
            _optionsCache.Clear();
            // Header, separator and Share are always present; for example, a user with write
            // access but no admin rights gets Rename and Edit as well, but not Delete.
            _optionsCache.Add(new MenuRowText(_label.text ?? "", MenuRowTextType.Header));
            _optionsCache.Add(new MenuRowSpacing(SpacingType.SeparatorLine));
            _optionsCache.Add(new SubMenu(SharePopup.GetShareOptionName(permission.ShareLevel), iconSet.Share,
                _popups.GetPopup<SharePopup>, SetShareDialog));

            if (permission.CanWrite)
            {
                _optionsCache.Add(new SubMenu("Rename", _renameSprite, Popups.GetPopup<RenameContentPopup>,
                    SetRenameDialog));
                _optionsCache.Add(new LabeledAction("Edit", iconSet.Edit, 
                    () =>
                    {
                        OnEditSubOptionClicked.Invoke(ColorMap.Mapping);
                    }));
            }

            if (permission.IsAdmin)
            {
                // Delete only opens a confirmation anchored at the options popup; OnDeleteButton
                // fires only after the user confirms.
                _optionsCache.Add(new LabeledAction("Delete", iconSet.Delete, 
                    () =>
                    {
                        AppManagers.UiManager.Instance.Canvases.MainCanvas.DeleteWarning
                            .SetWarning(OptionsPopup.RectTr, () =>
                            {
                                OnDeleteButton.Invoke(this);
                            }, "Delete", "Cancel", "", 125);
                    }));
            }

            // Copied out because _optionsCache is shared and is overwritten by the next row that
            // builds its menu.
            _optionsMenuContent = _optionsCache.ToArray();
            // The shared OptionsPopup is also re-initialized through the trigger registered in
            // Init, so it always shows the menu of the row that opened it.
            SetOptionsPopup();
        }

        /// <summary>
        /// Other content popups are hidden first so that only one dialog is open at a time. Without
        /// loaded permissions the share level falls back to 0.
        /// </summary>
        private void SetShareDialog(PopupPanel popup)
        {
            _popups.GetPopupNullable<DeleteContentPopup>()?.Hide();
            _popups.GetPopupNullable<RenameContentPopup>()?.Hide();
            _popups.GetPopupNullable<ReParentLayerPopup>()?.Hide();
            _popups.GetPopupNullable<DataSourcePartsPopup>()?.Hide();
            (popup as SharePopup).InitPermissions(ColorMap.PermissionLoader, ColorMap.Mapping.Name, ColorMap.Mapping.ContentId,
                (ShareLevel) (ColorMap.PermissionLoader.Permissions?.ShareLevel ?? 0));
        }
        
        private void SetOptionsPopup()
        {
            OptionsPopup.Init(_optionsMenuContent, Alignment.Right, 130);
        }

        public Button MoveUpButton { get; }
        public Button MoveDownButton { get; }
        /// <summary>
        /// Looked up once and then cached in _rectTr.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        
        public Action<ColorSectionSubOption> IsGrabbed;
        internal static ColorSectionSubOption _grabbedController;
        private void UpdateGrabAreaVisible()
        {
        }

        public void SetIsGrabbedVisuals(bool isGrabbed)
        {
        }
        
        public void OnReturnedToPool()
        {
        }

        /// <summary>
        /// Updated only when the pointer enters or leaves a row that is not the clicked one.
        /// </summary>
        private bool _isHovered;

        /// <summary>
        /// In Legend state the row is recolored on every hover, including the clicked row. In other
        /// states, rows that are not clicked show the grab indicator at 40% alpha.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState == ColorDataModalStates.Legend)
            {
                _subOptionButton.GetComponent<Image>().color = ApplicationSettings.Theme.UiStyle.UiActivePrimary;
                _subOptionButton.transform.GetChild(1).GetComponent<TMP_Text>().color = ApplicationSettings.Theme.UiStyle.UiDark;
            }

            if (_activeSubOptionOnClick == this)
            {
                return;
            }

            _grabIndicator.color = ColorTools.Alpha(ApplicationSettings.Theme.UiStyle.UiActivePrimary, 0.4f);

            _isHovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // The clicked row keeps its highlight; this early return also skips the Legend color
            // reset below.
            if (_activeSubOptionOnClick == this)
            {
                return;
            }

            if (AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState == ColorDataModalStates.Legend)
            {
                _subOptionButton.GetComponent<Image>().color = ApplicationSettings.Theme.UiStyle.Button;
                _subOptionButton.transform.GetChild(1).GetComponent<TMP_Text>().color = Color.white;
            }

            _grabIndicator.color = new Color(0,0,0,0);

            _isHovered = false;
        }

        /// <summary>
        /// The options button is shown only when the mapping has a permission loader. For example,
        /// isVisible true narrows the row to 80×20, while false widens it to 200×20.
        /// </summary>
        public void SetButtonsVisibility(bool isVisible)
        {
            _itemSelectedToggle.gameObject.SetActive(isVisible);
            _grabIndicator.gameObject.SetActive(isVisible);
            _grabArea.gameObject.SetActive(isVisible);

            if (ColorMap.PermissionLoader != null)
            {
                _optionsButton.gameObject.SetActive(isVisible);
            } else
            {
                _optionsButton.gameObject.SetActive(false);
            }


            _rectTr.sizeDelta = isVisible ? new Vector2(80f, 20f) : new Vector2(200f, 20f);
        }
        
        /// <summary>
        /// Hides the delete and re-parent popups, then passes this row to the rename popup.
        /// </summary>
        private void SetRenameDialog(PopupPanel popup)
        {
            _popups.GetPopupNullable<DeleteContentPopup>()?.Hide();
            _popups.GetPopupNullable<ReParentLayerPopup>()?.Hide();
            (popup as RenameContentPopup).InitColorSubOptionRenamePopup(this);
        }

        /// <summary>
        /// A grabbed row always counts as active. While some other row is grabbed, every row
        /// reports false, and only when nothing is grabbed does hover decide.
        /// </summary>
        private bool IsGrabbedOrHovered()
        {
            if (_grabbedController == this)
            {
                return true;
            }

            if (_grabbedController != null)
            {
                return false;
            }

            return _isHovered;
        }
    }
}
