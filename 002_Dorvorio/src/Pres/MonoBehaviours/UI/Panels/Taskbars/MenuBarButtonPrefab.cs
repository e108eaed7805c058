/*
 * Drives one menu-bar button whose dropdown of option rows opens and closes by tweening the
 * dropdown's size between zero height and a height computed from its rows. Init must run first: it
 * wires the click toggle, builds the rows, decides whether actions close the menu and measures the
 * open size. Open state is kept twice: _queuedOpen flips at once, while GroupIsOpen, which shows
 * or hides the dropdown, turns false only when the closing tween ends. The static LastOpen lets
 * hovering another button carry an open menu over to it.
 */
using System;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components.OptionsLayout;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars
{
    public class MenuBarButtonPrefab : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private RectTransform _rectTr;
        /// <summary>
        /// Looked up once on first access and cached afterwards.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        [SerializeField] private TMP_Text     _label;
        [SerializeField] private Image        _background;
        [SerializeField] private Button       _button;
        [SerializeField] private OptionsLayout         _optionsLayout;

        internal static MenuBarButtonPrefab LastOpen;
        private        bool                 _closeOnAction;
        private        Vector2              _optionsSize;
        private        IUiStyle             _style;
        private        Tweener              _tweener;
        private        bool                 _queuedOpen;

        public readonly BoolWatchable GroupIsOpen = new BoolWatchable();
        private bool IsLastOpen => LastOpen == this;

        public void Init(string label, IMenuRow[] options)
        {
            SetGroupOpen(false);
            _button.onClick.AddListener(ToggleGroupOpen);
            _label.text     = label;
            gameObject.name = label;

            // Any toggle row keeps the menu open after actions; an empty option array makes All
            // return true, so actions close it.
            _closeOnAction = options.All(o => o.RowType != MenuRowType.ToggleAction);

            _optionsLayout.RowHeight = 20;
            _optionsLayout.InitOptions(options);
            _optionsLayout.OnAnyAction += TryCloseByAction;

            GroupIsOpen.OnChanged += _optionsLayout.gameObject.SetActive;
            SetTheme(ApplicationSettings.Theme.UiStyle);

            TextSizeMeasurer.MeasureWidths(_optionsLayout.GetComponentInChildren<TMP_Text>(), options.Select(o => o.Label).ToArray());

            var vlg = _optionsLayout.GetComponent<VerticalLayoutGroup>();
            // Width is horizontal padding plus the widest label, e.g. padding 8 + 8 and a 120 px
            // label give 136.
            _optionsSize.x = vlg.padding.left + vlg.padding.right + options.GetMaxWidth(_optionsLayout.GetComponentInChildren<TMP_Text>());
            // Spacer rows take 4 px and the rest RowHeight each: 5 options with 1 spacer give 4 +
            // 4 × 20 = 84, plus vertical padding.
            int spacerCount      = options.Count(o => o.RowType == MenuRowType.Spacing);
            var spacerHeight     = spacerCount * 4;
            var normalRowsHeight = (options.Length - spacerCount) * _optionsLayout.RowHeight;
            var sumHeight        = spacerHeight + normalRowsHeight;
            _optionsSize.y = vlg.GetPadding(AlignmentAxis.Vertical) + sumHeight;
        }

        public void SetTheme(IUiStyle style)
        {
            _style = style;
            _label.StyleText(TextType.Menu);
            _optionsLayout.GetComponent<Image>().color = _style.UiDark;
            _optionsLayout.SetTheme(style);
            _background.color = _style.UiDark;
        }

        private void TryCloseByAction()
        {
            if (!_closeOnAction)
                return;
            SetGroupOpen(false);
        }

        /// <summary>
        /// only non static in order to be available over inspector
        /// </summary>
        internal void ToggleGroupOpen()
        {
            // Toggles from the queued flag, so a click during the closing tween reopens the menu.
            SetGroupOpen(!_queuedOpen);
        }

        internal void SetGroupOpen(bool open)
        {
            // Compared with _queuedOpen rather than GroupIsOpen, so repeated requests during a
            // tween are ignored.
            if (_queuedOpen == open)
                return;

            _queuedOpen = open;

            // Kill(false) stops without completing, so a pending close callback cannot hide the
            // dropdown after a reopen.
            _tweener?.Kill(false);
            _tweener = _optionsLayout.RectTr.DOSizeDelta(new Vector2(_optionsSize.x, open ? _optionsSize.y : 0), .2f);
            
            if (open)
            {
                GroupIsOpen.Value = true;
                // CloseAllTabs is registered as the click-outside handler, with the dropdown and
                // this button as the regions passed in.
                InputHandler.Instance.SetClickOutside(CloseAllTabs, _optionsLayout.RectTr, RectTr);
                LastOpen         = this;
                _label.color     = _style.UiActiveFontColor;
                _background.color = _style.UiActivePrimary;
            }
            else
            {
                InputHandler.Instance.DeactivateClickOutside(_optionsLayout.RectTr, false);
                // GroupIsOpen stays true until the shrink finishes, keeping the dropdown visible
                // while it collapses.
                _tweener.OnComplete(() => GroupIsOpen.Value = false);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _label.color     = _style.UiActiveFontColor;
            _background.color = _style.UiActivePrimary;
            // Switching happens only while another button's group is open; otherwise hovering just
            // highlights.
            if (!IsLastOpen && LastOpen != null && LastOpen.GroupIsOpen)
            {
                LastOpen.SetGroupOpen(false);
                SetGroupOpen(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Restores idle colours even while this button's menu is open.
            _label.color     = _style.UiMainFontColor;
            _background.color = _style.UiDark;
        }

        private void CloseAllTabs()
        {
            // Each sibling under the parent must carry this component, as the lookup result is
            // used directly.
            foreach (Transform item in transform.parent)
            {
                item.GetComponent<MenuBarButtonPrefab>().SetGroupOpen(false);
            }

            LastOpen = null;
        }
    }
}
