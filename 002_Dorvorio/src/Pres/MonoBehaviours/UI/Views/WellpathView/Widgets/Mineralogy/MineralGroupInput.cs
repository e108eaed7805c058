/*
 * Drives one mineral group's header button and its row of child items. BaseInit hooks up the
 * button listeners, and Init fills the labels and colours from a MineralGroup. Init also decides
 * how the children are shown when there are more than _maxVisibleChildren of them: an expander
 * chevron if wrapping is allowed, otherwise horizontal scroll buttons. SetTheme re-applies the
 * contrast colours and the current selection state. SetScrollPosition slides the child layout left
 * or right.
 */
using System;
using DG.Tweening;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ListSelectionInput = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.Mineralogy
{
    public class MineralGroupInput : HoverHandler, IMineralInput, Components.ListSelectionInput.IListItemSelectable
    {
        [SerializeField]
        private RectTransform _parentButtonRectTr;
        [SerializeField]
        private TMP_Text _label;
        [SerializeField]
        private Button _selectButton;
        [SerializeField]
        private Button _expandButton;
        [SerializeField]
        private Image _expandSeparator;
        [SerializeField]
        private TMP_Text _expandCountText;
        [SerializeField]
        private Image _expandArrow;
        [SerializeField]
        [Space]
        private Image _bg;

        /// <summary>
        /// Public so that other code can observe expand and collapse changes; SetExpanded is the
        /// only writer here.
        /// </summary>
        public readonly BoolWatchable IsExpanded = new BoolWatchable();

        [SerializeField]
        private Image _selectedBorder;
        [SerializeField]
        private Image _childrenBg;
        [SerializeField]
        [Space]
        private RectTransform _layout;
        [SerializeField]
        private GridLayoutGroup _gridLayout;
        [SerializeField]
        [Space]
        private RectTransform _layoutOuter;
        [SerializeField]
        private RectTransform _scrollControllers;
        [SerializeField]
        private Button _scrollLeftButton;
        [SerializeField]
        private Image _scrollLeftIndicator;
        [SerializeField]
        private Button _scrollRightButton;
        [SerializeField]
        private Image _scrollRightIndicator;
        /// <summary>
        /// Set by Init and read by SetScrollPosition, so scrolling needs Init to have run first.
        /// </summary>
        private MineralGroup _mineralGroup;
        private Color _contrastTextColor;

        /// <summary>
        /// Tracks the last shown selection so SetSelectedVisuals only plays the pop tween when the
        /// state actually changes.
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// Horizontal step for each scroll index; SetScrollPosition moves the layout this far, plus
        /// a 5 unit margin.
        /// </summary>
        public const float MineralItemWidth = 80f;

        /// <summary>
        /// Groups with more children than this get an expander or scroll controls, and their header
        /// keeps the full name instead of the short one.
        /// </summary>
        private int _maxVisibleChildren = 4;
        private int _scrollIndex;

        public RectTransform ChildLayout => _layout;

        public Action OnClicked { get; set; }

        /// <summary>
        /// Each call adds the listeners again, so this is meant to run once per instance. It
        /// returns this so it can be chained with Init.
        /// </summary>
        public MineralGroupInput BaseInit()
        {
            var flexComponent = gameObject.EnsureComponent<FlexVerticalLayoutItem>();
            flexComponent.FillWholeRow = true;
            flexComponent.CustomHeight = true;
            _expandButton.onClick.AddListener(ToggleExanded);
            if (_scrollControllers) {
                _scrollLeftButton.onClick.AddListener(ScrollLeft);
                _scrollRightButton.onClick.AddListener(ScrollRight);
            }
            // The lambda reads OnClicked at click time, so a handler assigned after BaseInit still
            // gets the click.
            _selectButton.onClick.AddListener(() => OnClicked?.Invoke());

            return this;
        }

        public MineralGroupInput Init(MineralGroup mineralGroup, string displayName, bool allowWrap)
        {
            gameObject.name = $"Group_{mineralGroup.Name}";
            _mineralGroup = mineralGroup;

            // With 4 or fewer children the label uses Mineral.GetShortName; with 5 or more it uses
            // the full name after the main prefix is removed.
            var useShort = mineralGroup.Children.Length <= _maxVisibleChildren;
            displayName = CuttingsQemscanLogSet.TryRemoveMainPrefix(displayName);
            _label.text = useShort ? Mineral.GetShortName(displayName) : displayName;
            _expandCountText.text = $"({mineralGroup.Children.Length})";
            _bg.color = mineralGroup.Color;
            _childrenBg.color = mineralGroup.Color.Alpha(0.2f);

            _contrastTextColor = mineralGroup.Color.GetTintedContrastColor();

            // chevron/expander
            var childLength = mineralGroup.Children.Length;
            var showExpander = allowWrap && childLength > _maxVisibleChildren;
            _expandButton.enabled = showExpander;
            _expandArrow.gameObject.SetActive(showExpander);
            
            // When there is no expander, the children are forced open because the user would have
            // no way to open them. When there is one, the group starts collapsed.
            SetExpanded(!showExpander, true);
            if (showExpander) {
                // Sizes the header button to the width the grid layout reports for the children.
                _parentButtonRectTr.SetDeltaWidth(_gridLayout.CalculateLayoutSize());
            }
            if (_scrollControllers) {
                // Scroll buttons appear only in non-wrapping mode when the children overflow. For
                // example, 6 children shows them, and 4 children hides them.
                var scrollContolsActive = allowWrap ? false : childLength > _maxVisibleChildren;
                _scrollControllers.gameObject.SetActive(scrollContolsActive);
                _gridLayout.cellSize = new Vector2(58, 18);
            }

            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            _label.StyleText(TextType.Regular);
            _expandCountText.StyleText(TextType.Regular);
            _label.color = _contrastTextColor;
            _expandSeparator.color = _contrastTextColor.Alpha(0.75f);
            _expandCountText.color = _contrastTextColor.Alpha(0.75f);
            _expandArrow.color = _contrastTextColor;
          

            // The selected border colour is set only on instances that have scroll controllers.
            if (_scrollControllers) {
                _scrollLeftIndicator.color = style.UiDark;
                _scrollRightIndicator.color = style.UiDark;
                _selectedBorder.color = style.IconColor;

                _scrollLeftButton.SetSelectableColors(SelectableStyle.Icon);
                _scrollRightButton.SetSelectableColors(SelectableStyle.Icon);
            }
            // Re-runs the selection visuals so the border and state stay consistent after a theme
            // change.
            SetSelectedVisuals(_isSelected);
        }

        private void ToggleExanded() => SetExpanded(!IsExpanded.Value);

        public void SetExpanded(bool expanded, bool tween = true)
        {
            IsExpanded.Value = expanded;
            _layout.gameObject.SetActive(expanded);
            _expandArrow.rectTransform.RotateArrowIcon(expanded, closedAngle: 90, openAngle: -90, tween: tween);
        }

        public void SetSelectedVisuals(bool isSelected)
        {
            // Avoids replaying the pop animation when the same state is set again.
            if (isSelected != _isSelected)
            {
                _label.rectTransform.parent.RectTr().TweenTogglePop(isSelected);
            }

            _isSelected = isSelected;
            _selectedBorder.gameObject.SetActive(isSelected);
        }

        private void ScrollLeft()
        {
            SetScrollPosition(_scrollIndex - 1);
        }

        private void ScrollRight()
        {
            SetScrollPosition(_scrollIndex + 1);
        }

        private void SetScrollPosition(int childIndex)
        {
            // For 6 children the maximum offset is 6 - 4 = 2, so the index is clamped to the range
            // 0 to 2.
            var maxOffset = _mineralGroup.Children.Length - _maxVisibleChildren;
            _scrollIndex = Mathf.Clamp(childIndex, 0, maxOffset);
            // The left indicator and button show when content is hidden on the left (index greater
            // than 0). The right ones show while the index is below the maximum offset.
            var isScrolledRight = _scrollIndex > 0;
            var isScrolledLeft = _scrollIndex < maxOffset;
            
            _scrollLeftIndicator.DOFade(isScrolledRight ? 1 : 0, 0.2f);
            _scrollRightIndicator.DOFade(isScrolledLeft ? 1 : 0, 0.2f);
            _scrollLeftButton.gameObject.SetActive(isScrolledRight);
            _scrollRightButton.gameObject.SetActive(isScrolledLeft);
            
            // The offset is index × 80 + 5 for any positive index. For example, index 2 moves the
            // layout to x = -165, and index 0 moves it back to 0.
            var posY = childIndex > 0 ? childIndex * MineralItemWidth + 5f : 0f;
            _layout.DOAnchorPosX(-posY, 0.2f);
        }

        public void Clear()
        {
            // Collapses instantly, with no arrow tween, so a reused instance starts closed.
            SetExpanded(false, false);
        }
    }
}
