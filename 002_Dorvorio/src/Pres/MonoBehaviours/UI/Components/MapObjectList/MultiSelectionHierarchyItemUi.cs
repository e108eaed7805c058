/*
 * A row widget with a button, a label and a left-side icon, used in two ways. Init(Column) makes
 * it a toggle for a GridModel column's hidden flag. Init(ItemModel) makes it a table row that is
 * either a collapsible group with a rotating arrow or a selectable item with a toggle sprite. Rows
 * get reused, so each Init(ItemModel) call first drops the watchable handlers of the previous
 * binding. The click handler is replaced each time, while the button listener is added only once.
 */
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MultiSelectLayout;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList
{
    public class MultiSelectionHierarchyItemUi : TableViewRow<ItemModel>, IListItemSelectable
    {
        // Local
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        [SerializeField] private Button _button;
        [SerializeField] private RectTransform _indentationContent;
        [SerializeField] private Text _text;
        [SerializeField] private Image _leftSideVisuals;
        [SerializeField] private RectTransform _leftSideVisualsRectTr;

        [Header("Sprites")]
        [SerializeField] private Sprite _toggleOnSprite;
        [SerializeField] private Sprite _toggleOffSprite;
        [SerializeField] private Sprite _groupArrowSprite;

        // Other
        private bool _inited;

        private BoolWatchable _subscribedGroupIsOpen, _subscribedIsSelected;

        public Action OnClicked { get; set; }

        /// <summary>
        /// Runs its setup only once per instance, so pooled or reused rows never stack button
        /// listeners. The single listener calls whatever OnClicked holds at that moment.
        /// </summary>
        public MultiSelectionHierarchyItemUi InitBase()
        {
            if (_inited) return this;

            _button.onClick.AddListener(() => OnClicked?.Invoke());
            SetTheme(ApplicationSettings.Theme.UiStyle);

            _inited = true;
            return this;
        }

        public MultiSelectionHierarchyItemUi Init(GridModel.Group.Column attribute)
        {
            InitBase();

            _text.text = attribute.Attribute;
            // The toggle shows on when the column is not hidden, and a click flips IsHidden.
            SetSelectedVisuals(!attribute.IsHidden);
            OnClicked = () => attribute.IsHidden.Value = !attribute.IsHidden.Value;
            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        public override void Init(ItemModel data)
        {
            InitBase();

            // Moves the open-state handler from the previous group watchable to the new one,
            // applies the current state, and makes a click toggle it.
            void SubscribeGroup(BoolWatchable isOpen)
            {
                if (_subscribedGroupIsOpen != null)
                    _subscribedGroupIsOpen.OnChanged -= SetGroupIsOpenVisuals;

                if (isOpen != null)
                {
                    isOpen.OnChanged += SetGroupIsOpenVisuals;
                    SetGroupIsOpenVisuals(isOpen);

                    OnClicked = isOpen.Toggle;
                }

                _subscribedGroupIsOpen = isOpen;
            }

            void SubscribeItem(BoolWatchable isSelected)
            {
                if (_subscribedIsSelected != null)
                    _subscribedIsSelected.OnChanged -= SetSelectedVisuals;

                if (isSelected != null)
                {
                    isSelected.OnChanged += SetSelectedVisuals;
                    SetSelectedVisuals(isSelected);

                    OnClicked = isSelected.Toggle;
                }

                _subscribedIsSelected = isSelected;
            }

            _text.text = data.Text;
            // The icon is 15 units for groups and 28 for items.
            _leftSideVisualsRectTr.sizeDelta = Vector2.one * (data.IsGroup ? 15 : 28);
            // Each indentation level adds 20 units of left offset, so two levels give 40.
            _indentationContent.offsetMin = Vector2.right * (data.Indentations * 20);
            // Cleared first, so a row bound to neither watchable does nothing when clicked.
            OnClicked = null;

            // Exactly one of the two calls gets a watchable. The other gets null, which only
            // removes the previous handler.
            SubscribeGroup(data.IsGroup ? data.GroupIsOpen : null);
            SubscribeItem(data.IsGroup ? null : data.ItemIsSelected);
        }

        public override void SetTheme(IUiStyle style)
        {
            _text.StyleTextKeepSize();
            _leftSideVisuals.color = style.IconColor;
        }

        public void SetSelectedVisuals(bool isSelected)
        {
            _leftSideVisuals.sprite = isSelected ? _toggleOnSprite : _toggleOffSprite;
            // The rotation is reset because the same image may have been turned as a closed group
            // arrow.
            _leftSideVisualsRectTr.localEulerAngles = Vector3.zero;
        }

        public void SetGroupIsOpenVisuals(bool isOpen)
        {
            _leftSideVisuals.sprite = _groupArrowSprite;
            // A closed group's arrow is turned 90 degrees about z, and an open one is not turned.
            _leftSideVisualsRectTr.localEulerAngles = Vector3.forward * (isOpen ? 0 : 90);
        }
    }
}
