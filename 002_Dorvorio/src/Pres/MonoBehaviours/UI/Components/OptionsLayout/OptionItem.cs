/*
 * Configures one row of an options or popup menu from an IMenuRow, choosing which child graphics
 * show, the row height, the text style and the click behaviour from the row type. Init must run
 * before SetTheme, which reads the stored row data and applies colours on top of the layout Init
 * built. Init can be called again on the same item: Clear first detaches the trigger from any
 * sub-menu popup bound on an earlier call. Sub-menu rows register the item's EventTrigger with the
 * sub-menu's PopupPanel and pass the shown popup outward through OnShowSubMenu. OnDisable hides
 * that popup only while this row's trigger still owns it.
 */
using System;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Pres.Utils.WebGlUtils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.OptionsLayout
{
    public class OptionItem : MonoBehaviour
    {
        private RectTransform _rectTr;


        /// <summary>
        /// Looks up the RectTransform on first access and reuses it afterwards.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        [SerializeField] private Image _icon;
        [SerializeField] private Toggle _toggle;
        [SerializeField] private TMP_Text _text;
        [SerializeField] private Image _separatorLine;
        [SerializeField] private Image _subMenuIndicator;
        [SerializeField] private Image _externalLinkIndicator;
        [SerializeField] private Button _button;
        [SerializeField] private EventTrigger _trigger;
        /// <summary>
        /// StandardHeight is the default row height, SpacingHeight the height of spacer rows, and
        /// IconSpace the left text margin kept free for an icon or toggle.
        /// </summary>
        public const float StandardHeight = 16;
        public const float SpacingHeight = 4;
        public const float IconSpace = 18;

        private IMenuRow _rowData;
        private bool _isSubMenu;
        /// <summary>
        /// Set from a LabeledAction in Init. When it has a value, SetTheme uses it for the icon
        /// instead of the theme's icon colour.
        /// </summary>
        private Color? _overrideIconColor;

        /// <summary>
        /// The popup most recently shown through this row, kept so OnDisable can hide it.
        /// </summary>
        private PopupPanel _assignedPopup;
        public Action<PopupPanel> OnShowSubMenu;
        public Action OnAction;

        public OptionItem Init(IMenuRow rowData, Alignment align, float baseRowHeight = StandardHeight)
        {
            Clear();
            _rowData = rowData;
            // Blank or whitespace labels give the GameObject the name "--".
            name = rowData.Label.IsNullOrWhitespace() ? "--" : rowData.Label;
            var hasToggle = rowData.RowType == MenuRowType.ToggleAction;
            // Toggle rows count as having an icon, so their text gets the same left margin as rows
            // with an icon.
            var hasIcon = rowData.Icon != null || hasToggle;
            var isUrl = rowData.RowType == MenuRowType.OpenUrlAction;
            _isSubMenu = rowData.RowType == MenuRowType.SubMenu;
            // The non-short-circuit | operators evaluate every comparison. The result is the same
            // as with ||, and it is true for every row type except Spacing and Text.
            var showButton = rowData.RowType == MenuRowType.Action | hasToggle |
                             rowData.RowType == MenuRowType.OpenUrlAction | rowData.RowType == MenuRowType.SubMenu;
            _button.enabled = showButton;
            _button.interactable = rowData.IsInteractable;
            _trigger.enabled = false;
            // Null when the row is not a LabeledAction or has no override.
            _overrideIconColor = (rowData as LabeledAction)?.OverrideIconColor; 

            _icon.gameObject.SetActive(rowData.Icon != null);
            _text.gameObject.SetActive(rowData.RowType != MenuRowType.Spacing);
            _separatorLine.gameObject.SetActive(rowData.RowType == MenuRowType.Spacing);
            _toggle.gameObject.SetActive(hasToggle);
            _externalLinkIndicator.gameObject.SetActive(isUrl);
            _subMenuIndicator.gameObject.SetActive(_isSubMenu);
            // The left margin is 18 with an icon or toggle, otherwise 2. Sub-menu and URL rows
            // keep a right margin of baseRowHeight, with a default of 16, so the text does not run
            // under the indicator.
            _text.margin = new Vector4(hasIcon ? IconSpace : 2, 0, _isSubMenu | isUrl ? baseRowHeight : 0,0);
            _text.rectTransform.Stretch();
            
            // Only the height is set here, so the width stays under the parent's control. Text
            // rows are measured with the current width, which is before the label is assigned to
            // _text.
            RectTr.sizeDelta =  Vector2.up * GetRowHeight();


            _icon.sprite = rowData.Icon;
            _text.text = rowData.Label;
            // Text rows use a fixed size of 12, in bold, with word wrapping. All other rows take
            // the theme's Regular text size.
            _text.fontSize = rowData.RowType == MenuRowType.Text
                ? 12
                : ApplicationSettings.Theme.UiStyle.TextStyling.Styles[TextType.Regular]
                    .FontSize;
            _text.fontWeight = (rowData.RowType == MenuRowType.Text) ? FontWeight.Bold : FontWeight.Regular;
            _text.enableWordWrapping = rowData.RowType == MenuRowType.Text;

            // Listeners are removed because pooled or reused items would otherwise stack the
            // handlers from earlier Init calls.
            _button.onClick.RemoveAllListeners();
            _toggle.onValueChanged.RemoveAllListeners();

            // An icon whose row label is exactly "Well logs" is flipped horizontally and turned by
            // 90 degrees. All other icons get the identity scale and rotation.
            var mirror = rowData.Label == "Well logs";
            _icon.rectTransform.localScale = new Vector3(mirror ? -1 : 1, 1, 1);
            _icon.rectTransform.localEulerAngles = Vector3.back * (mirror ? 90 : 0);
            
            switch (rowData.RowType)
            {
                case MenuRowType.Spacing:
                    var spacing = rowData as MenuRowSpacing;
                    // A spacing row shows the separator line only for the SeparatorLine spacing
                    // type. Otherwise it is blank space of SpacingHeight.
                    _separatorLine.gameObject.SetActive(spacing.SpacingType == SpacingType.SeparatorLine);
                    break;
                case MenuRowType.Action:
                {
                    var option = rowData as LabeledAction;
                    _button.targetGraphic = _text;
                    _button.onClick.AddListener(() =>
                    {
                        // OnAction fires before the row's own action, so a listener such as the
                        // owning menu reacts first.
                        OnAction?.Invoke();
                        option.CallAction();
                    });
                    break;
                }
                case MenuRowType.ToggleAction:
                {
                    var toggleAction = rowData as LabeledToggleAction;
                    // Shows the current value when the row is built.
                    SyncToggle();
                    _button.onClick.AddListener(() =>
                    {
                        OnAction?.Invoke();
                        // Writes the inverse of the displayed state and then reads the real value
                        // back through SyncToggle. If SetValue rejects the change, the toggle
                        // still shows the actual value.
                        toggleAction.SetValue(!_toggle.isOn);
                        SyncToggle();
                    });
                    break;
                }
                case MenuRowType.OpenUrlAction:
                {
                    var option = rowData as UrlAction;
                    // The trigger is enabled for URL rows as well. The link itself is opened
                    // through the OpenURLOnClick extension on the button.
                    _trigger.enabled = true;
                    _button.OpenURLOnClick(option.Url);
                    _button.onClick.AddListener(() => OnAction?.Invoke());
                    break;
                }
                case MenuRowType.SubMenu:
                {
                    var subMenu = rowData as SubMenu;
                    _button.targetGraphic = _subMenuIndicator;
                    _trigger.enabled = true;
                    PopupPanel subMenuPopupPanel = subMenu.GetSubMenuPopupPanel();
                    // Removes any earlier registration of this trigger before adding it again, so
                    // the same trigger is not registered twice.
                    subMenuPopupPanel.RemoveTrigger(_trigger, true);
                    subMenuPopupPanel.AddTrigger(_trigger, () =>
                    {
                        var shownPopup = subMenuPopupPanel;
                        // Bottom keeps the popup's own preferred alignment. Any other alignment
                        // replaces it.
                        if (align != Alignment.Bottom)
                            shownPopup.PreferredAlignment = align;
                        OnAssignedPopup(shownPopup);
                        subMenu.OnShowSubMenu.Invoke(shownPopup);
                    });
                    // Remembered so that the next Clear can detach the trigger from this popup.
                    _subscribedPopup = subMenuPopupPanel;
                    break;
                }
                case MenuRowType.Text:
                    break;
                default:
                    throw new NotImplementedException(rowData.RowType.ToString());
            }

            return this;


            // Row heights: Spacing gives 4, and interactive rows give baseRowHeight. Text rows
            // give their measured height, clamped to between 16 and 50, so a measured height of 70
            // becomes 50 and one of 10 becomes 16.
            float GetRowHeight()
            {
                switch (rowData.RowType)
                {
                    case MenuRowType.Spacing:
                        return SpacingHeight;
                    case MenuRowType.Text:
                        return Mathf.Clamp(TextSizeMeasurer.MeasureHeight(_text, rowData.Label, RectTr.Width()),
                            StandardHeight, 50);
                    case MenuRowType.Action:
                    case MenuRowType.ToggleAction:
                    case MenuRowType.OpenUrlAction:
                    case MenuRowType.SubMenu:
                        return baseRowHeight;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }


        /// <summary>
        /// Relies on Init having run, because it switches on _rowData. It throws for Text rows
        /// whose text type is neither Header nor Note.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            _icon.preserveAspect = true;
            // An override colour from the row wins over the theme's icon colour.
            _icon.color = _overrideIconColor ?? style.IconColor;
            _toggle.StyleToggle(style);
            _text.StyleText();
            _button.StyleLink(_text, style);
            _subMenuIndicator.color = style.IconColor;
            _separatorLine.color = style.IconColor.Alpha(0.5f);
            // Resets italics first, so a reused item that was a Note row before does not stay
            // italic.
            _text.fontStyle = FontStyles.Normal;
            switch (_rowData.RowType)
            {
                case MenuRowType.Spacing:
                    break;
                case MenuRowType.Text:
                    switch ((_rowData as MenuRowText).TextType)
                    {
                        case MenuRowTextType.Header:
                            _text.color = style.UiBlue;
                            break;
                        case MenuRowTextType.Note:
                            _text.fontStyle = FontStyles.Italic;
                            // Notes are italic and drawn at 0.8 alpha. Headers keep full alpha and
                            // use the theme's UiBlue colour.
                            _text.SetAlpha(0.8f);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    break;
                case MenuRowType.Action:
                    break;
                case MenuRowType.ToggleAction:
                    break;
                case MenuRowType.OpenUrlAction:
                    break;
                case MenuRowType.SubMenu:
                    break;
                default:
                    break;
            }
        }


        private PopupPanel _subscribedPopup;

        private void OnAssignedPopup(PopupPanel popup)
        {
            _assignedPopup = popup;
            OnShowSubMenu?.Invoke(popup);
        }

        [UsedImplicitly]
        private void OnEnable() => SyncToggle();

        [UsedImplicitly]
        private void OnDisable()
        {
            // Hides the popup only while its current user is this row's trigger object, so a popup
            // that another row has taken over stays open.
            if (_assignedPopup != null && _assignedPopup.CurrentUser == _trigger.gameObject) _assignedPopup.Hide();
        }

        private void SyncToggle()
        {
            if (_rowData is not LabeledToggleAction asToggle) return;
            // Sets the value without notification so onValueChanged listeners do not run, then
            // refreshes the swapped sprites to match.
            _toggle.SetIsOnWithoutNotify(asToggle.GetCurrentValue());
            _toggle.GetComponent<ToggleButtonSpriteSwap>().RefreshSprites();
        }

        private void Clear()
        {
            if (_subscribedPopup != null)
            {
                _subscribedPopup.RemoveTrigger(_trigger, true);
                _subscribedPopup = null;
            }
        }
    }
}
