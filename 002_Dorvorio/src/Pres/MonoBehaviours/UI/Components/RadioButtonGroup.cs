/*
 * Segmented selector that lays buttons side by side in a masked, rounded strip and slides a
 * highlight behind the selected one. Init, or InspectorInit from Start for serialized buttons,
 * builds the indicator through BaseInit, places the buttons left to right with margins and
 * spacing, and resizes the group and a LabeledElement parent to fit. It then wires each click to
 * the watched index. After Init, each change of that index animates the indicator, restyles the
 * buttons and invokes OnValueChanged.
 */
using System;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    [RequireComponent(typeof(RoundedRect), typeof(Mask))]
    public class RadioButtonGroup : MonoBehaviour
    {
        private readonly IntWatchable _wValue = new IntWatchable();
        /// <summary>
        /// Images that SetTheme makes fully transparent.
        /// </summary>
        [SerializeField] private Image[] _pointerTargets;

        [Header("Inspector intialization")]
        [SerializeField] Button[] _buttons;

        /// <summary>
        /// Optional graphics per button to recolour; when an entry is empty, the button's own
        /// sub-graphics are used.
        /// </summary>
        private Graphic[][] _childGraphics;
        private RectTransform _rectTr;

        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

        public int Value {
            get => _wValue;
            set => _wValue.Value = value;
        }


        /// <summary>
        /// Called only when the Value is changed from an input in the UI element (Not by setting the value)
        /// </summary>
        public Action<int> OnValueChanged;

        private RectTransform _activeIndicator;
        /// <summary>
        /// Margin at both ends of the strip and spacing between buttons.
        /// </summary>
        float _margin = 4f, _spacing = 2f;
        public bool AutoApplyRadius = true;

        private RoundedRect _background;

        private bool _baseInited;

        [UsedImplicitlyAttribute]
        private void Start() {
            // Init from code runs BaseInit first, so Start only builds from serialized buttons
            // when nothing initialised the group.
            if (!_baseInited && _buttons != null && _buttons.Length > 0) {
                InspectorInit();
            }
        }

        private void BaseInit() {
            if (_baseInited)
                return;

            gameObject.EnsureComponent<Mask>();
            _background = gameObject.EnsureComponent<RoundedRect>();

            if (AutoApplyRadius) {

                // Half the height gives pill-shaped ends; a height of 30 gives a radius of 15.
                var radius = RectTr.Height()/2;

                _background.CornerBoxRadius = new RoundedRect.BoxRadius(radius);
            }

            var activeIndic = UiSetupProvider.CreateUiElement<Image>("ActiveIndicator", RectTr);
            activeIndic.raycastTarget = false;
            _activeIndicator = activeIndic.rectTransform;

            // Anchored left so its anchoredPosition.x matches the buttons' x positions.
            _activeIndicator.SetAnchorAlignment(Alignment.Left, true);

            _baseInited = true;
        }


        public void InspectorInit() {
            Init(_buttons, defaultValue: 0);
        }

        public RadioButtonGroup Init(Button[] buttons, [CanBeNull] Graphic[][] childGraphics = null, int defaultValue = 0) {
            BaseInit();
            // Drops every listener on the index, including outside ones, so repeated Init calls
            // don't stack visual handlers.
            _wValue.RemoveAllListeners();

            // Starting width is an equal share; SetValueVisuals then sizes it to the active
            // button.
            _activeIndicator.sizeDelta = Vector2.right * (RectTr.Width() / buttons.Length);
            _buttons = buttons;
            _childGraphics = childGraphics;
            float width = _margin;
            for (int i = 0; i < buttons.Length; i++) {
                var button = buttons[i];
                var i_ = i;
                // Clears any other onClick listeners on each button.
                buttons[i].onClick.RemoveAllListeners();
                buttons[i].onClick.AddListener(() => {
                    _wValue.Value = i_;
                });
                var rTr = button.RectTr();
                // Bottom-left pivot with anchors stretched vertically, so each button fills the
                // group's height.
                rTr.SetPivot(Vector2.zero);
                rTr.SetAnchors(Vector2.zero, Vector2.up);
                rTr.SetOffsetMinY(0);
                rTr.SetOffsetMaxY(0);

                // With margin 4, spacing 2 and buttons 40 and 60 wide, x positions are 4 and 46
                // and the total width is 110.
                rTr.anchoredPosition = Vector2.right * width;
                width += rTr.sizeDelta.x;
                if (i < buttons.Length - 1)
                    width += _spacing;
            }
            width += _margin;
            RectTr.SetDeltaWidth(width);

            var labeledComp = RectTr.parent?.GetComponent<LabeledElement>();
            if (labeledComp != null) {
                labeledComp.RectTr().SetDeltaWidth(width);
            }

            _activeIndicator.SetAsFirstSibling();

            // The default is set before the listener is attached, so it is shown without animation
            // and raises no OnValueChanged.
            _wValue.Value = defaultValue;
            SetValueVisuals(defaultValue, false);
            _wValue.OnChanged += index => { SetValueVisuals(index, true); };

            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        public void SetTheme(IUiStyle style) {
            if (!IsInited)
                return;

            _activeIndicator.GetComponent<Image>().color = style.UiActivePrimary;
            _background.color = style.Button;
            RefreshButtonStyle();
            foreach (var image in _pointerTargets) {
                image.color = Color.clear;
            }
        }

        private bool IsInited => _baseInited && (_buttons != null);

        /// <summary>
        /// The indicator covers the button plus surrounding gap. A middle button gets x = -1 and 2
        /// extra width, one unit each side. The first button gets x = -4 and 5 extra width,
        /// covering the left margin and half a gap.
        /// </summary>
        private void SetValueVisuals(int activeIndex, bool triggerValueChange) {
            if (!IsInited)
                return;

            bool first = activeIndex == 0;
            bool last = activeIndex == _buttons.Length - 1;

            float x = -_spacing / 2;
            float width = _spacing;
            if (first) {
                x = -_margin;
                width += _margin - _spacing + _spacing / 2f;
            }
            else if (last) {
                x = -_spacing / 2;
                width += _margin;
            }

            // Uses an out-of-range index logged and replaced by 0.
            if (activeIndex < 0 || activeIndex >= _buttons.Length) {
                Debug.LogError($"Trying to set to an index out of range ({activeIndex}), max: {_buttons.Length - 1}. Fixing it to 0");
                activeIndex = 0;
            }

            var active = _buttons[activeIndex].RectTr();
            _activeIndicator.DOAnchorPosX(active.anchoredPosition.x + x, .2f);
            _activeIndicator.DOSizeDelta(Vector2.right * (active.sizeDelta.x + width), .2f);
            if (triggerValueChange)
                OnValueChanged?.Invoke(activeIndex);
            RefreshButtonStyle();

            InputHandler.Instance.CallNextFrame(RefreshButtonStyle, 1); // Extra call, to make sure new text that was set is registered
        }

        /// <summary>
        /// The button at the current index gets the Primary style, the rest Secondary;
        /// _childGraphics, when given, must have an entry per button.
        /// </summary>
        private void RefreshButtonStyle() {
            for (int i = 0; i < _buttons.Length; i++) {
                var button = _buttons[i];
                bool isActive = i == _wValue.Value;
                if(_childGraphics != null && _childGraphics[i].HasContent())
                    button.SetSelectableColors(isActive ? SelectableStyle.Primary : SelectableStyle.Secondary, _childGraphics[i]);
                else
                    button.SetSelectableColors(isActive ? SelectableStyle.Primary : SelectableStyle.Secondary, button.GetSubGraphics().ToArray());
            }
        }
    }
}
