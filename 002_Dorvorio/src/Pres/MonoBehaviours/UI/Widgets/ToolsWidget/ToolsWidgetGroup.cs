/*
 * Runs a collapsible tool group: a main button shows the current action, and a fadeable single row
 * or column holds one cloned button per action. Picking a clone makes its action current on the
 * main button and runs it. Every show or hide re-reads the static Widget's stick alignment and
 * re-lays out the group through SetAlignment, so Widget must be assigned before Init. A visible
 * group registers a click-outside hide and announces itself through OnSetVisible. Hiding
 * force-hides an optional child popup.
 */
using System;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets.ToolsWidget
{
    public class ToolsWidgetGroup : MonoBehaviour
    {
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        [SerializeField] private Button _activeActionButton;

        [SerializeField] private GridLayoutGroup _layoutGroup;
        [SerializeField] public RectTransform _layoutRectTr;
        [SerializeField] private RoundedRect _background;
        [SerializeField] private FadeableElement _layoutFader;


        private static int Padding => 5;

        [NonSerialized] public Button[] Buttons = Array.Empty<Button>();

        public RectTransform ButtonsLayout => _layoutGroup.RectTr();

        private HoverActionController _hoverController;

        private TooltipState _mainButtonTooltipState;
        private TooltipState[] _groupTooltipStates;

        /// <summary>
        /// Static, so every group shares it; SetVisible reads its StickAlignment on each show or
        /// hide.
        /// </summary>
        public static ToolsWidget Widget;
        /// <summary>
        /// Static event, raised with the group that has just become visible.
        /// </summary>
        public static Action<ToolsWidgetGroup> OnSetVisible;

        private PopupPanel _childPopup;

        public void Init(Utils.LabeledAction[] actions, PopupPanel childPopup = null)
        {
            _hoverController = gameObject.EnsureComponent<HoverActionController>();
            // Show is paired with 0.0 and TryHide with 1.0, so hover-driven hiding goes through
            // TryHide and is held off while the child popup is hovered.
            _hoverController.Init(Show, 0.0f, TryHide, 1.0f);

            RectTransform activeRect = _activeActionButton.RectTr();

            // Created before SetCurrent runs, because AssignAction writes the current label into
            // this shared state.
            _mainButtonTooltipState = TooltipState.PointToRectTransform(string.Empty, activeRect, Alignment.Left);

            Buttons = new Button[actions.Length];
            _groupTooltipStates = new TooltipState[actions.Length];

            for (int i = 0; i < actions.Length; i++)
            {
                // Declared inside the loop, so each listener captures its own action.
                Utils.LabeledAction action = actions[i];
                // Each tool button is a clone of the main button placed in the layout. Its
                // listeners are cleared so that a click only selects and runs this action.
                Button button = Instantiate(_activeActionButton, _layoutGroup.transform);
                button.transform.GetChild(0).GetComponent<Image>().sprite = action.Icon;
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() =>
                {
                    SetCurrent(action, true);
                });

                Buttons[i] = button;

                RectTransform rect = button.RectTr();
                _groupTooltipStates[i] = TooltipState.PointToRectTransform(action.Label, rect, Alignment.Top);
                rect.SetTooltip(_groupTooltipStates[i]);
            }

            // The first action becomes current without being run.
            SetCurrent(actions.FirstOrDefault(), false);

            // Hide runs SetAlignment, which needs _groupTooltipStates filled above and the static
            // Widget set. HideImmediate then hides the fader at once.
            Hide();
            _layoutFader.HideImmediate();

            // Combined with the fixed row or column constraint chosen in SetAlignment, a count of
            // 1 keeps the tools in a single row or column.
            _layoutGroup.constraintCount = 1;

            _childPopup = childPopup;
            
            // The callback receives the theme and styles the group with its UiStyle.
            ApplicationSettings.CallOnThemeInitialized(theme => SetTheme(theme.UiStyle));
        }

        private void SetCurrent(Utils.LabeledAction action, bool callAction)
        {
            AssignAction(_activeActionButton, action);

            if (callAction)
                action.CallAction();
        }

        private void AssignAction(Button button, Utils.LabeledAction action)
        {
            // Replaces the previous action's listener, so the main button reruns only the current
            // action and leaves the selection unchanged.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                action.CallAction();
            });

            button.transform.GetChild(0).GetComponent<Image>().sprite = action.Icon;

            _mainButtonTooltipState.Text = action.Label;

            button.RectTr().SetTooltip(_mainButtonTooltipState);
        }

        public void SetTheme(IUiStyle style)
        {
            _background.fillColor = style.UiDark;

            StyleButton(_activeActionButton);
            foreach (Button button in Buttons)
            {
                StyleButton(button);
            }

            void StyleButton(Button button)
            {
                // With no sprite, the button image draws as a plain rectangle; the icon on its
                // first child takes the theme's icon color.
                button.GetComponent<Image>().sprite = null;
                button.transform.GetChild(0).GetComponent<Image>().color = style.IconColor;
                button.SetSelectableColors(SelectableStyle.Dark);
            }
        }

        public void SetAlignment(Alignment alignment, Sprite backgroundShape)
        {
            // A radius of 8 is applied to the corners that GetCornerAlignment picks for this
            // alignment.
            _background.CornerBoxRadius = UiWidget.GetBoxRadius(alignment.GetCornerAlignment(), 8f);

            // The layout is anchored on the side opposite the alignment; None leaves the anchors
            // as they are.
            if (alignment != Alignment.None) _layoutRectTr.SetAnchorAlignment(alignment.Opposite(), false, false);

            var toolAlignment = Alignment.Top;
            var popupAlignment = Alignment.Right;

            switch (alignment)
            {
                // None returns early: only the main tooltip changes, while group tooltips, offset,
                // popup alignment and per-button tooltip alignment stay unchanged.
                case Alignment.None:
                    _mainButtonTooltipState.Alignment = Alignment.Left;
                    toolAlignment = Alignment.Top;
                    return;

                case Alignment.Top:
                    // Top and Bottom give a single row, Left and Right a single column. The pivot
                    // pins the layout's edge at its anchor: Top's pivot (0.5, 1) holds the top
                    // edge, so the layout grows downward with Padding (5) on its bottom.
                    _layoutGroup.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                    _layoutGroup.startAxis = GridLayoutGroup.Axis.Vertical;
                    _layoutGroup.startCorner = GridLayoutGroup.Corner.UpperLeft;
                    _layoutRectTr.pivot = new Vector2(0.5f, 1.0f);
                    _layoutGroup.padding = new RectOffset(0, 0, 0, Padding);
                    _mainButtonTooltipState.Alignment = Alignment.Top;
                    toolAlignment = Alignment.Left;
                    popupAlignment = Alignment.Right;
                    break;

                case Alignment.Bottom:
                    _layoutGroup.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                    _layoutGroup.startAxis = GridLayoutGroup.Axis.Vertical;
                    _layoutGroup.startCorner = GridLayoutGroup.Corner.LowerLeft;
                    _layoutRectTr.pivot = new Vector2(0.5f, 0.0f);
                    _layoutGroup.padding = new RectOffset(0, 0, Padding, 0);
                    _mainButtonTooltipState.Alignment = Alignment.Top;
                    toolAlignment = Alignment.Left;
                    popupAlignment = Alignment.Right;
                    break;

                case Alignment.Left:
                    _layoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                    _layoutGroup.startAxis = GridLayoutGroup.Axis.Horizontal;
                    _layoutGroup.startCorner = GridLayoutGroup.Corner.UpperLeft;
                    _layoutRectTr.pivot = new Vector2(0.0f, 0.5f);
                    _layoutGroup.padding = new RectOffset(0, Padding, 0, 0);
                    _mainButtonTooltipState.Alignment = Alignment.Left;
                    toolAlignment = Alignment.Top;
                    popupAlignment = Alignment.Right;
                    break;

                case Alignment.Right:
                    _layoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                    _layoutGroup.startAxis = GridLayoutGroup.Axis.Horizontal;
                    _layoutGroup.startCorner = GridLayoutGroup.Corner.UpperRight;
                    _layoutRectTr.pivot = new Vector2(1.0f, 0.5f);
                    _layoutGroup.padding = new RectOffset(Padding, 0, 0, 0);
                    _mainButtonTooltipState.Alignment = Alignment.Right;
                    toolAlignment = Alignment.Top;
                    popupAlignment = Alignment.Left;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null);
            }

            foreach (TooltipState state in _groupTooltipStates)
            {
                state.Alignment = toolAlignment;
            }

            _layoutRectTr.ResetOffset();

            // The child popup opens to the right, or to the left when the group sticks to the
            // right.
            if(_childPopup != null) _childPopup.PreferredAlignment = popupAlignment;

            Alignment GetItemTooltipAlignment()
            {
                switch (alignment)
                {
                    case Alignment.None:
                        return Alignment.None;
                    case Alignment.Top:
                    case Alignment.Bottom:
                        return Alignment.Left;
                    case Alignment.Left:
                    case Alignment.Right:
                        return Alignment.Top;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null);
                }
            }

            // Each clone's TooltipHoverElement, added if missing, gets Left for Top or Bottom and
            // Top for Left or Right.
            Alignment itemTooltipAlignment = GetItemTooltipAlignment();
            foreach (Button button in Buttons)
            {
                button.EnsureComponent<TooltipHoverElement>().State.Alignment = itemTooltipAlignment;
            }
        }

        private void Show()
        {
            SetVisible(true);
        }

        public void Hide()
        {
            SetVisible(false);
        }

        private void TryHide()
        {
            // Keeps the group open while the pointer is on the child popup.
            if (_childPopup != null && _childPopup.IsHovered)
                return;
            
            Hide();
        }

        private void SetVisible(bool visible)
        {
            // The layout is recomputed from the widget's current stick alignment on every show or
            // hide, so a moved widget re-lays out the group the next time it opens.
            SetAlignment(AlignmentUtils.GetAlignment(Widget.StickAlignment), null);

            _layoutFader.SetVisible(visible);
            
            if (visible)
            {
                // A click outside the layout, and outside the child popup when there is one, hides
                // the group.
                InputHandler.Instance.SetClickOutside(Hide, _layoutRectTr, _childPopup?.RectTr());
                OnSetVisible?.Invoke(this);
            }
            else
            {
                // The child popup is closed together with the group through
                // SetVisibleForced(false, true).
                if (_childPopup != null)
                    _childPopup.SetVisibleForced(false, true);
            }
        }
    }
}
