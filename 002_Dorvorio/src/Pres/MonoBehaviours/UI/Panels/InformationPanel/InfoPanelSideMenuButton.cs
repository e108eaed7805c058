/*
 * Renders one row of a side menu from an IMenuRow and wires its behaviour by row type. Action and
 * URL rows call their action or open the URL on click. Submenu rows open a popup through the event
 * trigger. Spacing rows become a 1-unit row with an optional separator line, and text rows only
 * show icon and label. Init only adds listeners, so Clear must run before the button is reused for
 * another row, or the earlier click actions and popup trigger stay attached.
 */
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel
{
    public class InfoPanelSideMenuButton : MonoBehaviour
    {
        private RectTransform _rectTr;
        [SerializeField] private Button _button;
        [SerializeField] private EventTrigger _eventTrigger;
        [SerializeField] private Image _icon;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private Image _separatorLine;
        private PopupPanel _subscribedPopup;
        
        /// <summary>
        /// Fetched on first access and cached after that.
        /// </summary>
        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();
        
        /// <summary>
        /// Applies the current application theme and returns this, so creation and setup can be
        /// chained.
        /// </summary>
        public InfoPanelSideMenuButton InitBase()
        {
            SetTheme(Startup.ApplicationSettings.Theme.UiStyle);
            return this;
        }

        public void Init(IMenuRow option)
        {
            _icon.sprite = option.Icon;
            _label.text = option.Label;

            // Only rows that do something are interactable. Text and spacing rows are shown but
            // cannot be clicked.
            var isEnabled = option.RowType is MenuRowType.Action or MenuRowType.OpenUrlAction or MenuRowType.SubMenu;
            _button.interactable = isEnabled;
            _icon.gameObject.SetActive(option.RowType != MenuRowType.Spacing);
            RectTr.SetDeltaHeight(option.RowType == MenuRowType.Spacing ? 1 : 16);
            _separatorLine.gameObject.SetActive(false);
            switch (option.RowType)
            {
                case MenuRowType.Action:
                    var action = option as LabeledAction;
                    // The event trigger is reserved for submenu popups, so it is off for click
                    // rows.
                    _eventTrigger.enabled = false;
                    _button.onClick.AddListener(() => action.CallAction());
                    break;
                case MenuRowType.OpenUrlAction:
                    var urlAction = option as UrlAction;
                    _eventTrigger.enabled = false;
                    _button.onClick.AddListener(() => Application.OpenURL(urlAction.Url));
                    break;
                case MenuRowType.SubMenu:
                    var subMenu = option as SubMenu;
                    var subPopup = subMenu.GetSubMenuPopupPanel();
                    // The submenu popup repositions itself each update and prefers opening to the
                    // left. It is remembered so Clear can remove the trigger.
                    subPopup.SmartPositionOnUpdate = true;
                    subPopup.PreferredAlignment = Alignment.Left;
                    _eventTrigger.enabled = true;
                    subPopup.AddTrigger(_eventTrigger, () => subMenu.OnShowSubMenu(subPopup));
                    _subscribedPopup = subPopup;
                    break;
                case MenuRowType.Spacing:
                    var spacing = option as MenuRowSpacing;
                    _separatorLine.gameObject.SetActive(spacing.SpacingType == SpacingType.SeparatorLine);
                    break;
                case MenuRowType.Text:
                    break;
                default:
                    Debug.LogError("Not supported: " + option.RowType);
                    break;
            }
        }
        
        public void SetTheme(IUiStyle style)
        {
            _button.StyleSubElements(style);
            _button.SetSelectableColors(SelectableStyle.Icon);
            _separatorLine.StyleBorder(style, style.UiMedium);
        }
        
        public void Clear()
        {
            if (_subscribedPopup != null)
            {
                _subscribedPopup.RemoveTrigger(_eventTrigger);
                _subscribedPopup = null;
            }
            _button.onClick.RemoveAllListeners();
        }
    }
}
