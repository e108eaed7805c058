/*
 * Lays out a row of buttons that collapse to 24-unit-wide squares and widen to their authored
 * width while hovered. Start records each button's width, adds hover triggers and a horizontal
 * layout, then collapses all of them without animation, and OnEnable collapses them again on later
 * enables. Every width tween forces an immediate layout rebuild so the group's content size fitter
 * follows the animation.
 */
using DG.Tweening;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class ButtonGroup : MonoBehaviour
    {
        private RectTransform _rectTr = default!;
        private Image _image = default!;
        private const float GroupHeight = 24;

        [SerializeField] private Button[] _buttons = default!;
        [SerializeField] private Image[] _separators = default!;

        private float[] _widths = default!;

        public RectTransform RectTr => _rectTr
            ?? (_rectTr = GetComponent<RectTransform>());

        public Image Image => _image
            ?? (_image = GetComponent<Image>());

        [UsedImplicitly]
        private void Start()
        {
            // The group's image serves as the mask graphic that clips the buttons as they resize,
            // and it takes no raycasts itself.
            Image.raycastTarget = false;
            gameObject.EnsureComponent<Mask>();

            RectTr.SetContentSizeFitter(ContentSizeFitter.FitMode.PreferredSize,
                ContentSizeFitter.FitMode.Unconstrained);

            // The layout stretches the heights but leaves widths to the size-delta tweens.
            var layout = gameObject.EnsureComponent<HorizontalLayoutGroup>();
            layout.childControlWidth = false;
            layout.childForceExpandWidth = false;
            layout.childControlHeight = true;
            layout.childForceExpandHeight = true;

            _widths = new float[_buttons.Length];

            for (var i = 0; i < _buttons.Length; i++)
            {
                var button = _buttons[i];
                var rectTr = button.RectTr();
                // Widths are read before the first collapse, because afterwards every button would
                // measure 24.
                var expandedWidth = rectTr.Width();
                _widths[i] = expandedWidth;

                button.EnsureComponent<EventTrigger>().SetHoverEvents(hovered =>
                    SetButtonExpanded(button, hovered, expandedWidth, true), 0.2f);
            }

            SetAllButtonsExpanded(false, false);
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            // On the first enable this returns early, because OnEnable runs before Start has
            // filled _widths.
            SetAllButtonsExpanded(false, false);
        }

        public void SetTheme(IUiStyle style)
        {
            Image.sprite = style.UiElements.ButtonFill;

            foreach (var button in _buttons)
            {
                button.StyleSelectable(style, DropdownStyle.Regular);
                button.GetComponent<Image>().sprite = null;
            }

            foreach (var image in _separators)
            {
                image.color = style.IconColor;
            }
        }


        [SerializeField] private bool _expandOnHover = true;

        private void SetAllButtonsExpanded(bool expanded, bool tween)
        {
            if (_widths == null) return;

            for (var i = 0; i < _buttons.Length; i++)
            {
                var button = _buttons[i];
                SetButtonExpanded(button, expanded, _widths[i], tween);
            }
        }

        private void SetButtonExpanded(Button button, bool expanded, float expandedWidth, bool tween)
        {
            // Example: a button authored 120 wide tweens to (120, 0) over 0.2 seconds on hover and
            // back to (24, 0) on exit; without a tween the duration is zero.
            var time = tween ? 0.2f : 0;

            button
                .RectTr()
                .DOSizeDelta(Vector2.right * (expanded ? expandedWidth : GroupHeight), time)
                .OnUpdate(() => LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr));
        }
    }
}
